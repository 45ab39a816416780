using System.Windows.Controls;

namespace SelviTix.Studio.Views.Setup
{
    /// <summary>
    /// Which modules the main window shows.
    /// </summary>
    public partial class ShownModulesSetupView : UserControl
    {
        public ShownModulesSetupView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
