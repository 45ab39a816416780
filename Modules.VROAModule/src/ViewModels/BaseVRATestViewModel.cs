using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Data.Tinnitus;
using Common.Data.VROA;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SuiteTools;
using Modules.AudBaseModule.ViewModels;
using Modules.VROAModule.Base;
using Modules.VROAModule.Base.Remote;
using Modules.VROAModule.ViewModels.Setup;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;

namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// What the two VRA tests share: their audiogram data, the reward presentation (windows on the
    /// screens of this computer, or the VRA client over the network), and the VRA settings.
    /// </summary>
    public abstract class BaseVRATestViewModel : BaseToneTestViewModel, IAudiometryTestViewModel, IAudiometryDataViewModel
    {
        /// <summary>
        /// Left, right and both ears, as <see cref="EarsideExtensions.ToEarside(int)"/> numbers them.
        /// </summary>
        protected readonly AudiogramGraphViewModel[] m_audiogram = new AudiogramGraphViewModel[3];
        protected readonly ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel> m_audiogramCurveViewModels;
        protected readonly ObservableCollection<AudiogramCurveViewModel> m_overlayAudiogramCurveViewModels = new ObservableCollection<AudiogramCurveViewModel>();
        protected readonly ObservableCollection<VRASessionViewModel> m_sessions = new ObservableCollection<VRASessionViewModel>();
        protected VROADataSet m_dataSet;
        protected VuMeterViewModel m_vuMeterViewModel;
        protected IPatientResponse m_patientResponse;

        /// <summary>
        /// The reward windows of this computer's screens while the VRA runs locally.
        /// </summary>
        protected List<RewardVideoViewModel> m_rewardVideoViewModels = new List<RewardVideoViewModel>();

        /// <summary>
        /// The screens of the VRA client, as it answered the start.
        /// </summary>
        protected ScreenSide[] m_remoteScreens;

        private bool m_isVRAStarted;
        private bool m_isVideoPlaying;

        protected BaseVRATestViewModel(TestId testId, IModuleController moduleController, VROAViewModel vroaViewModel)
            : base(testId, moduleController, vroaViewModel)
        {
            m_audiogramCurveViewModels = new ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel>(m_dataSet,
                curve => new AudiogramCurveViewModel(curve, AudSettings));
            for (var i = 0; i < m_audiogram.Length; i++)
            {
                m_audiogram[i] = new AudiogramGraphViewModel(i.ToEarside(), this, this);
            }

            StartStopVRACommand = new ManualCommand(StartStop);
            PlayVideoCommand = new ManualCommand(PlayVideo, () => IsVRAStarted);
        }

        #region Settings and the module

        protected VROAViewModel VROAViewModel => (VROAViewModel)m_audViewModel;

        public VROASettings VROASettings => VROAViewModel.VROASettings;

        public VRACommonSettings VRACommonSettings => VROAViewModel.VRACommonSettings;

        public VRAScreenSettings ScreenSettings => VRACommonSettings.ScreenSettings;

        public VRAPlaylistManager VRAPlaylistManager => VROAViewModel.VraPlaylistManager;

        public VRARemoteServer RemoteServer => VROAViewModel.RemoteServer;

        /// <summary>
        /// True in the traditional test, where the tester presents the tones and rewards.
        /// </summary>
        public virtual bool TraditionalVRA => false;

        /// <summary>
        /// The traditional test on a device that plays no tones presents the rewards alone.
        /// </summary>
        public bool TraditionalRewardsOnlyVRA => TraditionalVRA && VROAViewModel.Hardware?.Device?.IsSimulated == true;

        /// <summary>
        /// Stores a point each time a tone is presented.
        /// </summary>
        public virtual bool IsAutoRecordEnabled => false;

        public new IPatientResponse PatientResponse
        {
            get => m_patientResponse ?? base.PatientResponse;
            protected set => SetProperty(value, ref m_patientResponse);
        }

        public VuMeterViewModel VuMeterViewModel => m_vuMeterViewModel;

        /// <summary>
        /// The microphone that live speech comes from.
        /// </summary>
        public int MicrophoneIndex
        {
            get => m_audSettings.GeneralSpeechSettings.MicrophoneIndex;
            set
            {
                if (MicrophoneIndex == value)
                {
                    return;
                }
                m_audSettings.GeneralSpeechSettings.MicrophoneIndex = value;
            }
        }

        /// <summary>
        /// The input the signal is played from: both when the masking plays the same recording.
        /// </summary>
        protected Earside EffectiveSignalChannelSide =>
            SignalChannel.SignalType.IsMedia() && SignalChannel.SignalType == MaskingChannel.SignalType && IsMaskingPresented
                ? Earside.Both
                : m_signalChannelSide;

        /// <summary>
        /// The log of the test run; the VROA test keeps one.
        /// </summary>
        public virtual IObservableCollection<string> TestLog { get; set; }

        #endregion

        #region Data

        protected override IDataSet IDataSet => m_dataSet;

        protected override ModuleId[] SessionModuleIds => new[] { ModuleId.VROA };

        public VROADataSet DataSet
        {
            get => m_dataSet;
            set
            {
                if (ReferenceEquals(m_dataSet, value))
                {
                    return;
                }
                m_dataSet = value;
                // The run's log is kept with the test's data, where the session list's log command reads it.
                if (m_dataSet?.TestLogData != null)
                {
                    TestLog = m_dataSet.TestLogData;
                }
                m_audiogramCurveViewModels.BaseCollection = m_dataSet;
                OnPropertyChanged();
                UpdateSessionList();
            }
        }

        public AudiogramGraphViewModel LeftAudiogram => m_audiogram[0];

        public AudiogramGraphViewModel RightAudiogram => m_audiogram[1];

        public AudiogramGraphViewModel BothAudiogram => m_audiogram[2];

        public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels => m_audiogramCurveViewModels;

        public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels => m_overlayAudiogramCurveViewModels;

        public IObservableCollection<TinnitusPoint> TinnitusPoints => null;

        /// <summary>
        /// The earlier VRA sessions, which can be laid over the audiograms.
        /// </summary>
        public IObservableCollection<VRASessionViewModel> Sessions => m_sessions;

        /// <summary>
        /// The test's data set of the session (the first VRA session when none is given), made
        /// when the session has none.
        /// </summary>
        public override void UpdateDataSet(ISession session = null)
        {
            session = session ?? m_moduleController.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.VROA);
            if (session == null)
            {
                return;
            }

            var dataSet = session.FirstOrDefault(d => d.TestId == TestId) as VROADataSet;
            if (dataSet == null)
            {
                dataSet = new VROADataSet(TestId);
                session.Add(dataSet);
            }
            DataSet = dataSet;
        }

        protected override void UpdateSessionList()
        {
            foreach (var session in m_sessions)
            {
                session.PropertyChanged -= OnSessionPropertyChanged;
            }
            m_sessions.Clear();
            m_overlayAudiogramCurveViewModels.Clear();

            foreach (var session in m_moduleController.Sessions.Where(s => s.ModuleId == ModuleId.VROA && !s.Contains(m_dataSet)))
            {
                var sessionViewModel = new VRASessionViewModel(session, AudSettings, TestId, ViewLog);
                sessionViewModel.PropertyChanged += OnSessionPropertyChanged;
                m_sessions.Add(sessionViewModel);
            }
        }

        private void OnSessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(VRASessionViewModel.IsVisible))
            {
                return;
            }
            m_overlayAudiogramCurveViewModels.Clear();
            foreach (var curve in m_sessions.Where(s => s.IsVisible).SelectMany(s => s.Curves))
            {
                m_overlayAudiogramCurveViewModels.Add(curve.AudiogramCurveViewModel);
            }
        }

        /// <summary>
        /// Shows the log stored with an earlier session.
        /// </summary>
        protected virtual void ViewLog(ISession session)
        {
        }

        protected void OnAudiometryCurveDataCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            DeletePointCommand.Update();
        }

        #endregion

        #region Channels and settings

        /// <summary>
        /// The tests' own handling of the signal channel's changes, beside the audiometry's.
        /// </summary>
        protected virtual void OnMainChannelPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
        }

        protected virtual void OnMaskingChannelPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
        }

        /// <summary>
        /// The tests' handling of changes of the VRA settings.
        /// </summary>
        protected virtual void OnVROASettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Prepares the file or CD player when the signal is a recording.
        /// </summary>
        protected virtual void UpdateMediaPlayer()
        {
        }

        /// <summary>
        /// Opens the link to the VROA program again.
        /// </summary>
        protected virtual void ResetWrapper()
        {
        }

        #endregion

        #region Reward presentation

        public bool IsVRAStarted
        {
            get => m_isVRAStarted;
            set
            {
                if (SetProperty(value, ref m_isVRAStarted))
                {
                    PlayVideoCommand.Update();
                    OnPropertyChanged(nameof(IsTestActionEnabled));
                }
            }
        }

        public bool IsVideoPlaying
        {
            get => m_isVideoPlaying;
            set => SetProperty(value, ref m_isVideoPlaying);
        }

        /// <summary>
        /// The screens the rewards can be shown on.
        /// </summary>
        public virtual IObservableCollection<ScreenInformation> AvailableScreens => null;

        public ManualCommand StartStopVRACommand { get; }

        public ManualCommand PlayVideoCommand { get; }

        public ICommand LogPointCommand { get; protected set; }

        protected void StartStop()
        {
            if (IsVRAStarted)
            {
                StopVRA();
            }
            else
            {
                StartVRA();
            }
        }

        /// <summary>
        /// Opens the reward windows on the assigned screens of this computer, or starts the VRA
        /// client; without screens or a client the VRA does not start.
        /// </summary>
        protected virtual void StartVRA()
        {
            if (IsVRAStarted)
            {
                return;
            }

            if (VRACommonSettings.IsLocalPresentation)
            {
                var screens = ScreenSettings.Screens.Where(s => s.IsAssigned()).ToList();
                if (screens.Count == 0)
                {
                    SuiteProps.WarningMessageBox(VRAResources.VRAScreensNotAssigned);
                    return;
                }

                m_rewardVideoViewModels = new List<RewardVideoViewModel>();
                foreach (var screen in screens)
                {
                    var rewardVideoViewModel = new RewardVideoViewModel(screen, OnRewardVideoClosed, VRAPlaylistManager)
                    {
                        ForceSoftwareRendering = ScreenSettings.ForceSoftwareRendering,
                    };
                    rewardVideoViewModel.VideoStopped += OnRewardVideoStopped;
                    m_rewardVideoViewModels.Add(rewardVideoViewModel);
                    rewardVideoViewModel.RewardVideo.Show();
                }
            }
            else
            {
                m_remoteScreens = RemoteServer?.ClientCount > 0 ? RemoteServer.StartVRA() : null;
                if (m_remoteScreens == null)
                {
                    SuiteProps.WarningMessageBox(VRAResources.RewardScreenNotAvailable);
                    return;
                }
            }

            IsVRAStarted = true;
        }

        /// <summary>
        /// Ends the presentation: the reward windows close, or the VRA client is told to stop.
        /// </summary>
        protected virtual void StopVRA()
        {
            IsVRAStarted = false;
            StopVideo();
            if (VRACommonSettings.IsLocalPresentation)
            {
                foreach (var rewardVideoViewModel in m_rewardVideoViewModels)
                {
                    rewardVideoViewModel.VideoStopped -= OnRewardVideoStopped;
                    rewardVideoViewModel.RewardVideo.CloseVideo();
                }
            }
            else
            {
                RemoteServer?.StopVRA();
                m_remoteScreens = null;
            }
        }

        /// <summary>
        /// A reward window closed by the tester ends the presentation.
        /// </summary>
        private void OnRewardVideoClosed()
        {
            if (IsVRAStarted)
            {
                StopVRA();
            }
        }

        private void OnRewardVideoStopped()
        {
            // Each screen that played reports its end; the first one ends the reward.
            if (IsVideoPlaying)
            {
                OnVideoStopped();
            }
        }

        /// <summary>
        /// A reward has played its full length.
        /// </summary>
        protected virtual void OnVideoStopped()
        {
            StopVideo();
        }

        /// <summary>
        /// Plays the selected reward for the reward length on all screens.
        /// </summary>
        protected void PlayVideo()
        {
            PlayVideo(TimeSpan.FromSeconds(VROASettings.RewardLength));
        }

        protected void PlayVideo(TimeSpan rewardLength)
        {
            PlayVideo(ScreenSide.All, rewardLength);
        }

        /// <summary>
        /// Plays the selected reward on the screens of that side, here or on the VRA client.
        /// </summary>
        protected virtual void PlayVideo(ScreenSide screenSide, TimeSpan rewardLength)
        {
            if (!IsVRAStarted || VRAPlaylistManager.SelectedPath == null)
            {
                return;
            }

            if (VRACommonSettings.IsLocalPresentation)
            {
                foreach (var rewardVideoViewModel in m_rewardVideoViewModels)
                {
                    rewardVideoViewModel.StopVideo();
                    if (rewardVideoViewModel.CanPlay(screenSide))
                    {
                        rewardVideoViewModel.PlayVideo(rewardLength);
                    }
                }
                IsVideoPlaying = true;
            }
            else
            {
                RemoteServer?.ShowReward(screenSide, Path.GetFileName(VRAPlaylistManager.SelectedPath.LocalPath), (int)Math.Round(rewardLength.TotalSeconds));
            }
        }

        protected void StopVideo()
        {
            foreach (var rewardVideoViewModel in m_rewardVideoViewModels)
            {
                rewardVideoViewModel.StopVideo();
            }
            IsVideoPlaying = false;
        }

        #endregion
    }
}
