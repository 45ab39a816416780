/*
 * Keeps the settings of a test signal and forwards each change to the device's output control
 * while one is active. Without a control, the changes are only stored. Activate fetches the
 * control from the hardware's device and pushes every stored setting to it. Deactivate stops
 * playback and drops the control, after which calls through Apply do nothing. Changing Hardware
 * releases the current control and reactivates on the new hardware only if the signal was active.
 * Playlists are kept one per signal type.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// Test signal of a REM/HIT core, played through the output control of the core's device. The
    /// settings are kept while inactive and pushed to the output control on Activate.
    /// </summary>
    public class TestSignal : PropertyChangeHelper, ITestSignal
    {
        /// <summary>Lowest level a test signal is set to [dB].</summary>
        public const double DefaultMinLevel = 0.0;

        protected readonly RemHitCore m_remHitCore;
        protected readonly IPlaylistManager m_playlistManager;
        protected IOutputControl m_outputControl;
        protected ISpeakerCalibration m_speakerCalibration;
        private IHardware m_hardware;
        private OutputType m_outputType;
        private SignalType m_signalType;
        private double m_level;
        private int m_frequency = 1000;
        private int m_subSignalIndex;
        private bool m_isPlaying;
        private bool m_isCalibrating;
        private double m_inputGain;
        private IEqualization m_equalization;
        private int m_suspendDepth;
        /// <summary>
        /// One playlist per signal type. Playlist reads and writes the entry of the current signal
        /// type.
        /// </summary>
        private readonly Dictionary<SignalType, IPlaylist> m_playlists = new Dictionary<SignalType, IPlaylist>();

        public TestSignal(RemHitCore remHitCore, IHardware hardware = null, IPlaylistManager playlistManager = null)
        {
            m_remHitCore = remHitCore;
            m_hardware = hardware;
            m_playlistManager = playlistManager;
        }

        public event Action FileHasEndedEvent;

        public IHardware Hardware
        {
            get => m_hardware;
            set
            {
                // The same hardware is ignored. Otherwise the old control is released first, and
                // null hardware leaves the signal inactive.
                if (ReferenceEquals(m_hardware, value))
                    return;
                var wasActive = IsActive;
                Deactivate();
                m_hardware = value;
                if (wasActive && value != null)
                    Activate();
                OnPropertyChanged(nameof(Hardware));
            }
        }

        public virtual OutputType OutputType
        {
            get => m_outputType;
            set => SetProperty(value, ref m_outputType, () => Apply(c => c.OutputType = value));
        }

        public virtual SignalType SignalType
        {
            get => m_signalType;
            set => SetProperty(value, ref m_signalType, () =>
            {
                Apply(c => c.SignalType = value);
                // Playlist is announced too, because it is looked up by the signal type that has
                // just changed.
                OnPropertyChanged(nameof(Playlist));
            });
        }

        /// <summary>
        /// The level is held within MinLevel and MaxLevel.
        /// </summary>
        public virtual double Level
        {
            get => m_level;
            set
            {
                // The value is clamped before it is stored. For example, with a MaxLevel of 100,
                // 120 becomes 100 and -5 becomes 0. With no control, MaxLevel is double.MaxValue,
                // so only the lower bound applies.
                var level = Math.Max(MinLevel, Math.Min(MaxLevel, value));
                SetProperty(level, ref m_level, () => Apply(c => c.Level = level));
            }
        }

        /// <summary>
        /// The output control's maximum; without one the level is not limited from above.
        /// </summary>
        public double MaxLevel => m_outputControl?.MaxLevel ?? double.MaxValue;

        public double MinLevel => DefaultMinLevel;

        public int Frequency
        {
            get => m_frequency;
            set => SetProperty(value, ref m_frequency, () => Apply(c => c.Frequency = value));
        }

        public IObservableCollection<string> SubSignals { get; } = new ObservableCollection<string>();

        /// <summary>
        /// The index is only stored here and is not sent to the output control.
        /// </summary>
        public int SubSignalIndex { get => m_subSignalIndex; set => SetProperty(value, ref m_subSignalIndex); }

        public IPlaylist Playlist
        {
            // Null when no playlist has been set for the current signal type.
            get => m_playlists.TryGetValue(m_signalType, out var playlist) ? playlist : null;
            set
            {
                m_playlists[m_signalType] = value;
                OnPropertyChanged(nameof(Playlist));
            }
        }

        public IDictionary<SignalType, IPlaylist> Playlists => m_playlists;

        public IMediaPlayer CdPlayer => m_outputControl?.CdPlayer;

        public IMediaPlayer WavePlayer => m_outputControl?.WavePlayer;

        public bool IsPlaying
        {
            get => m_isPlaying;
            set => SetProperty(value, ref m_isPlaying, () => Apply(c => c.IsPlaying = value));
        }

        public void Reset()
        {
            // Playback is stopped and a null equalization is sent to the control before the
            // calibration reference is dropped.
            IsPlaying = false;
            SetEqualizer(null);
            SetSpeakerCalibration(null);
        }

        public bool CanCalibrate => IsActive;

        public bool IsCalibrating { get => m_isCalibrating; set => SetProperty(value, ref m_isCalibrating); }

        public void Activate()
        {
            // Also returns when there is no hardware or device. If the device has no
            // IOutputControl, the signal stays inactive.
            if (IsActive || m_hardware?.Device == null)
                return;
            m_outputControl = m_hardware.Device.GetInterface<IOutputControl>();
            if (m_outputControl == null)
                return;
            m_outputControl.Activate();
            // Every stored setting goes to the freshly activated control inside a SuspendUpdate
            // scope, with IsPlaying set last. A null equalization is not sent.
            using (new SuspendUpdate(m_outputControl))
            {
                m_outputControl.OutputType = m_outputType;
                m_outputControl.SignalType = m_signalType;
                m_outputControl.Frequency = m_frequency;
                m_outputControl.Level = m_level;
                m_outputControl.SetInputGain(m_inputGain);
                if (m_equalization != null)
                    m_outputControl.SetSignalEqualization(m_equalization);
                m_outputControl.IsPlaying = m_isPlaying;
            }
            OnPropertyChanged(nameof(IsActive));
            OnPropertyChanged(nameof(MaxLevel));
        }

        public void Deactivate()
        {
            if (m_outputControl == null)
                return;
            // Playback is stopped before the control is deactivated. The stored settings stay for
            // the next Activate.
            m_outputControl.IsPlaying = false;
            m_outputControl.Deactivate();
            m_outputControl = null;
            OnPropertyChanged(nameof(IsActive));
        }

        public bool IsActive => m_outputControl?.IsActive ?? false;

        public double InputGain
        {
            get => m_inputGain;
            set => SetProperty(value, ref m_inputGain, () => Apply(c => c.SetInputGain(value)));
        }

        public void SetOutputGain(double negativeGain, Earside earside = Earside.Both)
        {
            // The output gain is not stored, so it reaches only a control that is active at the
            // call, and Activate does not send it again.
            Apply(c => c.SetOutputGain(earside, negativeGain));
        }

        public double Latency => m_outputControl?.PlaybackLatency ?? 0.0;

        public void SetEqualizer(IEqualization eq)
        {
            // The equalization is stored so that Activate can send it again. A null value is
            // passed to an active control but is skipped by Activate.
            m_equalization = eq;
            Apply(c => c.SetSignalEqualization(eq));
        }

        public virtual bool SetSpeakerCalibration(ISpeakerCalibration calibration)
        {
            // Returns false for the calibration already held and true when the reference changes.
            // Nothing is sent to the control here.
            if (ReferenceEquals(calibration, m_speakerCalibration))
                return false;
            m_speakerCalibration = calibration;
            return true;
        }

        public void Beep(int frequency, int number = 2, int period = 125, double gain = -12.0)
        {
            // Like the output gain, a beep is not stored and has no effect without an active
            // control.
            Apply(c => c.Beep(frequency, number, period, gain));
        }

        public IInlineSpeakerCalibrator InlineSpeakerCalibrator => null;

        public void SuspendUpdate()
        {
            // The depth counts even without a control. For example, two suspends followed by three
            // resumes take it to 2, 1 and 0, and the third resume is ignored.
            m_suspendDepth++;
            m_outputControl?.SuspendUpdate();
        }

        public void ResumeUpdate(bool doUpdate = true)
        {
            if (m_suspendDepth == 0)
                return;
            m_suspendDepth--;
            m_outputControl?.ResumeUpdate(doUpdate);
        }

        public bool IsUpdateSuspended => m_suspendDepth > 0;

        /// <summary>
        /// Raised by the core when a played file has reached its end.
        /// </summary>
        protected internal void OnFileHasEnded()
        {
            FileHasEndedEvent?.Invoke();
        }

        private void Apply(Action<IOutputControl> action)
        {
            // Every setter and action goes through here, so without a control they change only the
            // stored fields.
            if (m_outputControl != null)
                action(m_outputControl);
        }
    }
}
