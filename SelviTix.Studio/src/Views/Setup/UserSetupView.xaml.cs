/*
 * Code-behind for the user setup view. It can take its data context at construction, and its key
 * handler reloads the user list on F5 when the context is a UserSetupViewModel; other keys and
 * other contexts are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SelviTix.Studio.ViewModels.Setup;

namespace SelviTix.Studio.Views.Setup
{
    /// <summary>
    /// Interaction logic for UserSetupView.xaml
    /// </summary>
    public partial class UserSetupView : UserControl
    {
        public UserSetupView()
        {
            InitializeComponent();
        }

        public UserSetupView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        public void KeyDownEventHandler(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.F5)
                return;

            if (DataContext is UserSetupViewModel vm)
                vm.RefreshUsers();
        } // end public void KeyDownEventHandler()
    } // end public partial class UserSetupView
} // SelviTix.Studio.Views.Setup
