/*
 * Keeps the chosen SignalType in step with the signal list from the settings and with the core's
 * test signal. Choosing a signal forwards it to the test signal when one is set. Setting a test
 * signal repoints any player view model already created at that signal's wave or CD player. Both
 * player view models are built lazily on first read and take the current test signal's players at
 * that time. The visibility of each player follows the chosen signal type.
 */
using System.Linq;
using System.Windows.Input;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Rem;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels.Common;
using Modules.BaseModule.ViewModels.RemHit;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// Signal picker of the REM tests: the signals of the signal settings, the one chosen, the
    /// core's test signal it is handed to, and the file and CD players shown for media signals.
    /// </summary>
    public class RemSignalsViewModel : PropertyChangeHelper, ISignalsViewModel
    {
        private readonly IModuleController m_moduleController;
        private readonly ISignalSettings m_signalSettings;
        private readonly IPlaylistManager m_playlistManager;
        private SignalType m_signalType;
        private ITestSignal m_testSignal;
        private bool m_isActive;
        private MediaPlayerViewModel m_filePlayerViewModel;
        private MediaPlayerViewModel m_cdPlayerViewModel;

        public RemSignalsViewModel(IModuleController moduleController, ISignalSettings signalSettings, IPlaylistManager playlistManager, ICommand signalsSetupCommand = null)
        {
            m_moduleController = moduleController;
            m_signalSettings = signalSettings;
            m_playlistManager = playlistManager;
            SignalsSetupCommand = signalsSetupCommand;

            // The configured default is taken when it is offered, else the first signal offered.
            m_signalType = Signals.Contains(m_signalSettings.DefaultSignal) ? m_signalSettings.DefaultSignal : Signals.FirstOrDefault();
        }

        /// <summary>
        /// Read from the settings on every get rather than kept here.
        /// </summary>
        public IObservableCollection<SignalType> Signals => m_signalSettings.Signals;

        public SignalType SignalType
        {
            get => m_signalType;
            set
            {
                // Only a signal of the list can be chosen.
                if (value == m_signalType || !Signals.Contains(value))
                    return;

                m_signalType = value;
                // With no test signal yet, the choice is only kept in this view model.
                if (m_testSignal != null)
                    m_testSignal.SignalType = m_signalType;
                OnPropertyChanged(nameof(SignalType));
                // A new signal type can change which media player the view shows, so both
                // visibility flags are re-raised.
                OnPropertyChanged(nameof(IsFilePlayerVisible));
                OnPropertyChanged(nameof(IsCdPlayerVisible));
            }
        }

        public ITestSignal TestSignal
        {
            get => m_testSignal;
            set
            {
                // Setting the same test signal instance again does nothing.
                if (value == m_testSignal)
                    return;

                m_testSignal = value;
                // The players play through the signal's own players.
                if (m_filePlayerViewModel != null)
                    m_filePlayerViewModel.MediaPlayer = m_testSignal?.WavePlayer;
                // A player view model not yet created needs no update here, because its getter
                // reads the current test signal's player when it builds it.
                if (m_cdPlayerViewModel != null)
                    m_cdPlayerViewModel.MediaPlayer = m_testSignal?.CdPlayer;
                OnPropertyChanged(nameof(TestSignal));
            }
        }

        public bool IsActive
        {
            get => m_isActive;
            // Only stored and notified; nothing in this class reacts to it.
            set => SetProperty(value, ref m_isActive);
        }

        public bool IsFilePlayerVisible => m_signalType.IsPlayerFile();

        public bool IsCdPlayerVisible => m_signalType.IsCd();

        /// <summary>
        /// Built on first read with the module's dialog helper, the playlist manager and the speech
        /// material settings from the REM settings, for REM audio playlists; with no test signal
        /// yet, it has no media player until TestSignal is set.
        /// </summary>
        public MediaPlayerViewModel FilePlayerViewModel => m_filePlayerViewModel ?? (m_filePlayerViewModel =
            new MediaPlayerViewModel(m_moduleController.DialogHelper, m_playlistManager,
                m_moduleController.SettingsManager.GetSetting<RemSettings>().GeneralRemSettings.SpeechMaterialSettings, PlaylistType.RemAudio)
            {
                MediaPlayer = m_testSignal?.WavePlayer
            });

        /// <summary>
        /// The CD player view model is created lazily in the same way and needs only its playlist
        /// type.
        /// </summary>
        public MediaPlayerViewModel CdPlayerViewModel => m_cdPlayerViewModel ?? (m_cdPlayerViewModel =
            new MediaPlayerViewModel(PlaylistType.Cd) { MediaPlayer = m_testSignal?.CdPlayer });

        public ICommand SignalsSetupCommand { get; }
    }
}
