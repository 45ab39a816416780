using System.Windows.Controls;

namespace SelviTix.Studio.Views
{
    /// <summary>
    /// The text and icon of a message box.
    /// </summary>
    public partial class MessageBoxView : UserControl
    {
        public MessageBoxView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
