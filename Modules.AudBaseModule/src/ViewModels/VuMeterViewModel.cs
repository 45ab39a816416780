/*
 * Drives a VU meter panel and the input gains of the first signal channel of an audiometer reached
 * through IVuMeterHelper. Gains live in a two-slot array, with index 0 for left and 1 for right.
 * Each change goes through ChangeGain, which records it in the input calibration settings under
 * the channel's signal type, side and signal id, then hands it to a per-side IntervalUpdater whose
 * action writes it to the channel. Update reloads gains from calibration or the playlist and
 * pushes them to the channel, and it reruns when the selected side changes.
 */
using System;
using System.Collections.Generic;
using Common.Config.Suite.Aud;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudBaseModule.ViewModels
{
    public interface IVuMeterHelper
    {
        IAudiometer Audiometer { get; }
        InputCalibrationSettings InputCalibrationSettings { get; }
        IPlaylist Playlist { get; }
    }

    public class VuMeterViewModel : PropertyChangeHelper, IDisposable
    {
        private readonly IVuMeterHelper m_vuMeterHelper;
        private bool m_showVuMeter;
        private bool m_showDualMeters;
        private bool m_isCalibrating;
        private Earside m_signalChannelSide;

        /// <summary>
        /// Starts at -120 per side, the same value the level getters report when there is no
        /// audiometer.
        /// </summary>
        protected double[] m_vuMeterLevel = { -120d, -120d };
        protected double[] m_inputGain = new double[2];
        protected readonly IntervalUpdater<double>[] m_inputGainUpdater = new IntervalUpdater<double>[2];

        public VuMeterViewModel(IVuMeterHelper vuMeterHelper)
        {
            m_vuMeterHelper = vuMeterHelper;
            for (var i = 0; i < 2; i++)
            {
                // The loop index is copied so each lambda captures its own side; capturing i
                // directly would leave both lambdas seeing its final value of 2.
                var index = i;
                m_inputGainUpdater[i] = new IntervalUpdater<double>(null, 0, 40)
                {
                    UpdateAction = v => InputGainUpdateAction(index, v)
                };
            }
        }

        public IAudiometer Audiometer => m_vuMeterHelper.Audiometer;

        public InputCalibrationSettings InputCalibrationSettings => m_vuMeterHelper.InputCalibrationSettings;

        public bool ShowVuMeter
        {
            get => m_showVuMeter;
            set => SetProperty(value, ref m_showVuMeter);
        }

        public bool IsCalibrating
        {
            get => m_isCalibrating;
            set => SetProperty(value, ref m_isCalibrating);
        }

        public virtual void Update()
        {
            OnPropertyChanged(nameof(VuMeterSliderMin));
            OnPropertyChanged(nameof(VuMeterSliderMax));

            var pl = m_vuMeterHelper.Playlist;

            if (SignalChannelSide.IsBinaural())
            {
                // Each gain comes from the stored calibration first, then from the playlist's gain
                // for that side, and falls back to 0. With no stored value and no playlist, both
                // sides become 0.
                InputGainLeft = InputCalibrationSettings.TryGetInputGain(SignalChannel.SignalType, Earside.Left, SignalId) ?? pl?.LeftAudGain ?? 0d;
                InputGainRight = InputCalibrationSettings.TryGetInputGain(SignalChannel.SignalType, Earside.Right, SignalId) ?? pl?.RightAudGain ?? 0d;
            }
            else
            {
                InputGainSingle = InputCalibrationSettings.TryGetInputGain(SignalChannel.SignalType, SignalChannelSide, SignalId) ?? (SignalChannelSide.IsLeft() ? pl?.LeftAudGain : pl?.RightAudGain) ?? 0d;
            }

            // Stereo signals take both gains, written together inside a SuspendUpdate scope on the
            // channel that ends once both are set.
            if (SignalChannel.SignalType.IsStereo())
            {
                using (new SuspendUpdate(SignalChannel))
                {
                    SignalChannel.InputGains[0] = m_inputGain[0];
                    SignalChannel.InputGains[1] = m_inputGain[1];
                }
            }
            else
            {
                // Mono signals take the gain of the selected side, the left one unless right is chosen.
                SignalChannel.InputGain = SignalChannelSide == Earside.Right ? m_inputGain[1] : m_inputGain[0];
            }
        }

        public virtual Earside SignalChannelSide
        {
            get => m_signalChannelSide;
            set
            {
                // Dependent properties and Update run only when the side really changes. Update is
                // skipped without an audiometer because it dereferences Channel[0].
                if (SetProperty(value, ref m_signalChannelSide))
                {
                    OnPropertyChanged(nameof(ShowDualVuMeters));

                    OnPropertyChanged(nameof(InputGainSingle));
                    OnPropertyChanged(nameof(InputGainLeft));
                    OnPropertyChanged(nameof(InputGainRight));

                    if (Audiometer != null) Update();
                }
            }
        }

        /// <summary>
        /// Channel is null when there is no audiometer, so SignalChannel, the slider bounds and
        /// Update all need an audiometer before they are read.
        /// </summary>
        protected IList<ISignalChannel> Channel => Audiometer?.Channels;
        protected ISignalChannel SignalChannel => Channel[0];

        public double VuMeterSliderMin => Channel[0].InputGainRange.Item1;
        public double VuMeterSliderMax => Channel[0].InputGainRange.Item2;

        /// <summary>
        /// Reads true when the flag has been set or when the selected side is Both.
        /// </summary>
        public bool ShowDualVuMeters
        {
            get => m_showDualMeters || m_signalChannelSide == Earside.Both || m_signalChannelSide == Earside.Both;
            set => SetProperty(value, ref m_showDualMeters);
        }

        /// <summary>
        /// Forms part of the calibration key: the playlist id for media, the hardware id for
        /// microphones, and otherwise the signal type's name.
        /// </summary>
        private string SignalId
        {
            get
            {
                if (SignalChannel.SignalType.IsMedia())
                {
                    return m_vuMeterHelper.Playlist?.Id;
                }

                if (SignalChannel.SignalType.IsMicrophone())
                {
                    return m_vuMeterHelper.Audiometer?.Hardware.Id;
                }

                return SignalChannel.SignalType.ToString();
            }
        }

        public double InputGainSingle
        {
            // For a binaural side the single gain reads 0. Otherwise it reads the slot for that
            // side.
            get => SignalChannelSide.IsBinaural() ? 0 : m_inputGain[SignalChannelSide.Index()];
            set
            {
                var idx = SignalChannelSide.Index();
                // Side indexes of 2 or more have no gain slot, so those writes are ignored.
                if (idx >= 2) return;
                ChangeGain(idx, value, true);
            }
        }

        private void ChangeGain(int index, double gain, bool isSingle = false)
        {
            // The equality check also ends Ctrl mirroring. Setting left to 5 with Ctrl held stores
            // it and sets right to 5, which then sets left to 5 again; that call finds the value
            // unchanged and returns.
            if (gain == m_inputGain[index]) return;
            InputCalibrationSettings.SetInputGain(SignalChannel.SignalType, index.ToEarside(), SignalId, gain);
            m_inputGain[index] = gain;
            m_inputGainUpdater[index].Value = gain;
            OnPropertyChanged(index == 0 ? nameof(InputGainLeft) : nameof(InputGainRight));
            // InputGainSingle is notified when the change came through it or when the left slot
            // changed.
            if (isSingle || index == 0)
            {
                OnPropertyChanged(nameof(InputGainSingle));
            }
            if (KeyboardHelper.IsCtrlDown)
            {
                if (index == 0)
                {
                    InputGainRight = InputGainLeft;
                }
                else if (index == 1)
                {
                    InputGainLeft = InputGainRight;
                }
            }
        }

        public double InputGainLeft
        {
            get => m_inputGain[0];
            set => ChangeGain(0, value);
        }

        public double InputGainRight
        {
            get => m_inputGain[1];
            set => ChangeGain(1, value);
        }

        /// <summary>
        /// Returns the backing array itself, so writes through this list skip ChangeGain and raise
        /// no notifications.
        /// </summary>
        public IList<double> InputGains => m_inputGain;

        /// <summary>
        /// Invoked by the updater for the given side. It does nothing while there is no audiometer.
        /// </summary>
        private void InputGainUpdateAction(int channel, double gain)
        {
            if (Audiometer == null) return;
            SignalChannel.InputGains[channel] = gain;
        }

        public double VuMeterLevelSingle
        {
            get => VuMeterLevelLeft;
            set => VuMeterLevelLeft = value;
        }

        /// <summary>
        /// The left setter also notifies VuMeterLevelSingle, which mirrors the left level.
        /// </summary>
        public double VuMeterLevelLeft
        {
            get => (Audiometer == null) ? -120d : m_vuMeterLevel[0];
            set
            {
                if (value == m_vuMeterLevel[0]) return;
                m_vuMeterLevel[0] = value;
                OnPropertyChanged(nameof(VuMeterLevelLeft));
                OnPropertyChanged(nameof(VuMeterLevelSingle));
            }
        }

        public double VuMeterLevelRight
        {
            get => (Audiometer == null) ? -120d : m_vuMeterLevel[1];
            set
            {
                if (value == m_vuMeterLevel[1]) return;
                m_vuMeterLevel[1] = value;
                OnPropertyChanged(nameof(VuMeterLevelRight));
            }
        }

        /// <summary>
        /// Each updater is nulled after disposal, so calling Dispose again does nothing further.
        /// </summary>
        public void Dispose()
        {
            for (var i = 0; i < 2; i++)
            {
                if (m_inputGainUpdater[i] != null)
                {
                    m_inputGainUpdater[i].Dispose(); m_inputGainUpdater[i] = null;
                }
            }
        }
    }
}
