using System.Windows.Controls;

namespace SelviTix.Studio.Views
{
    /// <summary>
    /// The text of an input box, with its title.
    /// </summary>
    public partial class InputBoxView : UserControl
    {
        public InputBoxView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
