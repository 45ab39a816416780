/*
 * Plays the reward video in a borderless window that covers the screen its view model names. The
 * window is placed on that screen's bounds, maximized on load, and its player starts or stops as
 * the view model's IsPlaying changes. Closing unhooks the view model and tells it whether the user
 * closed the window, by Escape or otherwise, or the code closed it through CloseVideo.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Modules.VROAModule.Base;

namespace Modules.VROAModule.Views
{
    /// <summary>
    /// Interaction logic for RewardVideoView.xaml: a borderless window filling its screen.
    /// </summary>
    public partial class RewardVideoView : Window
    {
        private readonly RewardVideoViewModel m_viewModel;
        /// <summary>
        /// Set only by CloseVideo, so the Closed handler can tell a close by code from a user's
        /// close.
        /// </summary>
        private bool m_isClosingVideo;

        public RewardVideoView(RewardVideoViewModel viewModel)
        {
            m_viewModel = viewModel;
            DataContext = viewModel;
            InitializeComponent();

            var bounds = viewModel.Screen.Screen?.Bounds;
            if (bounds.HasValue)
            {
                // Screen bounds are in pixels, while WPF positions are in units of 1/96 inch; at
                // 144 DPI the scale is 96/144, so a screen at left 1920 and 1920 wide gives Left
                // 1280 and Width 1280.
                var scale = 96.0 / (System.Drawing.Graphics.FromHwnd(IntPtr.Zero)?.DpiX ?? 96);
                Left = bounds.Value.Left * scale;
                Top = bounds.Value.Top * scale;
                Width = bounds.Value.Width * scale;
                Height = bounds.Value.Height * scale;
            }

            viewModel.PropertyChanged += OnViewModelPropertyChanged;
            Loaded += (s, e) =>
            {
                // Maximizing after the window was placed on the screen's bounds makes it fill that
                // screen.
                WindowState = WindowState.Maximized;
                if (viewModel.ForceSoftwareRendering && PresentationSource.FromVisual(this) is HwndSource hwndSource && hwndSource.CompositionTarget != null)
                {
                    hwndSource.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
                }
            };
            PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    Close();
                }
            };
            Closed += (s, e) =>
            {
                viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                // True for any close except one through CloseVideo, Escape included.
                viewModel.OnClosed(!m_isClosingVideo);
            };
        }

        /// <summary>
        /// Closes the window as the presentation ends, without telling it back as a user's close.
        /// </summary>
        public void CloseVideo()
        {
            m_isClosingVideo = true;
            Close();
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(RewardVideoViewModel.IsPlaying))
            {
                return;
            }
            if (m_viewModel.IsPlaying)
            {
                // Rewinds first, so every start plays from the beginning.
                Player.Position = TimeSpan.Zero;
                Player.Play();
            }
            else
            {
                Player.Stop();
            }
        }
    }
}
