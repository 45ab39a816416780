/*
 * Video window that hands its placeholder host element to the bound video view model once loaded.
 * It also closes popups from their close buttons, using the Popup stored in the clicked element's
 * Tag.
 */
using Common.SelviTixStyle.Controls;
using Modules.VROAModule.ViewModels;
using System.Windows;
using System.Windows.Controls.Primitives;
using Button = System.Windows.Controls.Button;

namespace Modules.VROAModule.Views
{
    /// <summary>
    /// Interaction logic for VRAVideoView.xaml
    /// </summary>
    public partial class VRAVideoView : StyledWindow
    {
        public VRAVideoView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext must be a VRAVideoViewModel by load time; otherwise the cast gives null and
        /// the call throws.
        /// </summary>
        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
            (DataContext as VRAVideoViewModel).OnWindowLoaded( VoHwndHostPlaceholder );
        }

        private void Popup_CloseButtonClick( object sender, RoutedEventArgs e )
        {
            // Senders whose Tag does not hold a Popup are ignored.
            if ( sender is FrameworkElement fe && fe.Tag is Popup popup )
            {
                popup.IsOpen = false;
            }
        }
    }
}
