/*
 * User control for the screen setup view; the constructor that takes a context assigns it as
 * DataContext before loading the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace SelviTix.VRAClient.Views.Setup
{
    /// <summary>
    /// Interaction logic for ScreenSetupView.xaml
    /// </summary>
    public partial class ScreenSetupView : UserControl
    {
        public ScreenSetupView()
        {
            InitializeComponent();
        }

        public ScreenSetupView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
