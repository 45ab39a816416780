using System.Windows.Controls;

namespace SelviTix.Studio.Views.Setup
{
    /// <summary>
    /// The setup pages: their list and the page selected.
    /// </summary>
    public partial class GeneralSetupView : UserControl
    {
        public GeneralSetupView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
