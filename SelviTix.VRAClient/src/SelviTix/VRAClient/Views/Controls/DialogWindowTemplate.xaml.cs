/*
 * Hosts a dialog view model in a styled window. The window's height is capped at the virtual
 * screen height, and focus moves to the next focusable element once the window is loaded. Key
 * presses go to the DialogViewModel, which decides whether they are consumed.
 */
using Common.SelviTixStyle.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;
using System.Windows;
using System.Windows.Input;

namespace SelviTix.VRAClient.Views.Controls
{
    /// <summary>
    /// Interaction logic for DialogWindowTemplate.xaml
    /// </summary>
    public partial class DialogWindowTemplate : StyledWindow
    {
        public DialogWindowTemplate()
        {
            InitializeComponent();
            MaxHeight = SystemParameters.VirtualScreenHeight;
            Loaded += (sender, e) => MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        public DialogWindowTemplate(object context)
        {
            // DataContext is set before InitializeComponent, so the bindings created by the markup
            // see it at once.
            DataContext = context;
            InitializeComponent();
            MaxHeight = SystemParameters.VirtualScreenHeight;
            Loaded += (sender, e) => MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Any other DataContext type, or null, leaves the key unhandled.
            var dialogViewModel = DataContext as DialogViewModel;
            if (dialogViewModel != null && dialogViewModel.HandleKeyDown(e.Key, e.IsRepeat))
            {
                e.Handled = true;
            }
        }
    }
}
