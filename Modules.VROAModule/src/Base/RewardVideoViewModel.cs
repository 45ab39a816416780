using System;
using System.Windows.Threading;
using Common.Interfaces.Enums;
using Modules.VROAModule.Views;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.Base
{
    /// <summary>
    /// The reward window of one screen: it plays the playlist's selected video for the reward's
    /// length when its side is asked for.
    /// </summary>
    public class RewardVideoViewModel : PropertyChangeHelper
    {
        private readonly Action m_onClosed;
        private readonly VRAPlaylistManager m_playlistManager;
        private readonly DispatcherTimer m_timer = new DispatcherTimer();
        private RewardVideoView m_rewardVideo;
        private Uri m_source;
        private bool m_isPlaying;

        /// <param name="onClosed">Called when the window is closed other than by <see cref="RewardVideoView.CloseVideo"/>.</param>
        public RewardVideoViewModel(ScreenInformation screen, Action onClosed, VRAPlaylistManager playlistManager)
        {
            Screen = screen;
            m_onClosed = onClosed;
            m_playlistManager = playlistManager;
            m_timer.Tick += (s, e) =>
            {
                StopVideo();
                VideoStopped?.Invoke();
            };
        }

        public ScreenInformation Screen { get; }

        public bool ForceSoftwareRendering { get; set; }

        public RewardVideoView RewardVideo => m_rewardVideo ?? (m_rewardVideo = new RewardVideoView(this));

        /// <summary>
        /// Raised when a video has played its full length.
        /// </summary>
        public event Action VideoStopped;

        public Uri Source
        {
            get => m_source;
            private set => SetProperty(value, ref m_source);
        }

        public bool IsPlaying
        {
            get => m_isPlaying;
            private set => SetProperty(value, ref m_isPlaying);
        }

        /// <summary>
        /// A screen plays the sides it is assigned to; a request for all screens plays on each.
        /// </summary>
        public bool CanPlay(ScreenSide screenSide) => (Screen.ScreenSide & screenSide) != 0;

        public void PlayVideo(TimeSpan rewardLength)
        {
            m_timer.Stop();
            Source = m_playlistManager.SelectedPath;
            IsPlaying = Source != null;
            if (IsPlaying)
            {
                m_timer.Interval = rewardLength;
                m_timer.Start();
            }
        }

        public void StopVideo()
        {
            m_timer.Stop();
            IsPlaying = false;
        }

        internal void OnClosed(bool closedByUser)
        {
            StopVideo();
            m_rewardVideo = null;
            if (closedByUser)
            {
                m_onClosed?.Invoke();
            }
        }
    }
}
