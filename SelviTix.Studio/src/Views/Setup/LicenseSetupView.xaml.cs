/*
 * License setup user control; the context constructor sets DataContext before InitializeComponent
 * so markup bindings resolve against it from the start.
 */
namespace SelviTix.Studio.Views.Setup
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LicenseSetupView.xaml
    /// </summary>
    public partial class LicenseSetupView : UserControl
    {
        public LicenseSetupView()
        {
            this.InitializeComponent();
        }
        public LicenseSetupView(object context)
        {
            this.DataContext = context;
            this.InitializeComponent();
        }
    }
}
