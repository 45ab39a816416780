/*
 * Code-behind for a user control, which optionally receives its data context through the
 * constructor.
 */
using SelviTix.Studio.Properties;
using SelviTix.Studio.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace SelviTix.Studio.Views
{
	/// <summary>
	/// Interaction logic for InitShownModulesWindow.xaml
	/// </summary>
	public partial class InitShownModulesWindow : UserControl
    {
        public InitShownModulesWindow()
        {
            InitializeComponent();
        }

        public InitShownModulesWindow(object context)
        {
            // Setting DataContext first means the bindings created by InitializeComponent resolve
            // against the given context immediately.
            DataContext = context;
            InitializeComponent();
        }
	}
}
