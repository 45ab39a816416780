/*
 * Logging window for VRA that closes on Escape. Once loaded, it switches its own rendering to
 * software only if the bound logging view model's common settings ask for it. The title bar icon
 * comes from the resolved configuration and falls back to a default logo.
 */
using Common.SelviTixStyle.Controls;
using Common.SuiteTools;
using Modules.VROAModule.ViewModels;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace Modules.VROAModule.Views
{
    /// <summary>
    /// Interaction logic for VRALoggingView.xaml
    /// </summary>
    public partial class VRALoggingView : StyledWindow
    {
        public VRALoggingView()
        {
            InitializeComponent();
            // PreviewKeyDown is a tunneling event, so Escape reaches the window before focused
            // child controls can handle it.
            PreviewKeyDown += (s, e) => HandleEsc(s, e);
        }
        public VRALoggingView(object context) : base()
        {
            DataContext = context;
            InitializeComponent();
            PreviewKeyDown += (s, e) => HandleEsc(s, e);
        }

        private void OnLoaded( object sender, RoutedEventArgs e )
        {
            if ( DataContext is VRALoggingViewModel viewModel )
            {
                // An HwndSource only exists once the window has a native handle, which is why this
                // check runs on load and not in the constructor.
                if ( PresentationSource.FromVisual( this ) is HwndSource hwndSource )
                {
                    if ( viewModel.VRACommonSettings.ForceSoftwareRendering )
                    {
                        var hwndTarget = hwndSource.CompositionTarget;
                        if ( hwndTarget != null )
                        {
                            // This changes only this window's composition target.
                            hwndTarget.RenderMode = RenderMode.SoftwareOnly;
                        }
                    }
                }
            }
        }

        private void HandleEsc( object sender, KeyEventArgs e )
        {
            if ( e.Key == Key.Escape )
            {
                Close();
            }
        }

        /// <summary>
        /// If the configuration cannot be resolved or has no icon, a new logo is created on each
        /// read.
        /// </summary>
        public UIElement TitleBarIcon => SuiteProps.Resolve<Common.Interfaces.Configuration.IConfiguration>()?.TitleBarIcon ?? new Common.Icons.SelviTixLogo();
    }
}
