/*
 * Code-behind for the test view: it opens the picture setup popup on right-click and closes
 * whichever popup a close button names in its Tag.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;

namespace Modules.VoModule.Views
{
    /// <summary>
    /// Interaction logic for VoTestView.xaml
    /// </summary>
    public partial class VoTestView : UserControl
    {
        public VoTestView()
        {
            InitializeComponent();
        }

        public VoTestView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        private void PictureRightClick(object sender, RoutedEventArgs e)
        {
            PictureSetupPopup.IsOpen = true;
        }

        private void Popup_CloseButtonClick(object sender, RoutedEventArgs e)
        {
            // Ignores senders that are not elements or whose Tag is not a Popup, so one handler
            // can serve the close buttons of several popups.
            if(!(sender is FrameworkElement element) ||
                !(element.Tag is Popup popup))
            {
                return;
            }

            popup.IsOpen = false;
        }
    }
}
