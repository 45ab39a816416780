/*
 * Runs the tinnitus test: each signal the operator builds is a tinnitus signal on the audiometer's
 * tinnitus control, wrapped in a TinSignalViewModel, and the selected wrapper drives the test's
 * Level and Level2 for the left and right channels. Activate puts the audiometer in HL mode, sets
 * up both channels, gets the tinnitus control and loads stored points from the session; Deactivate
 * undoes the hardware, monitor and event setup. Stored results are TinnitusPoint objects in the
 * session's TinnitusDataSet, which the legend collection mirrors. Keyboard, jog and mouse-wheel
 * input change the selected signal's frequency, bandwidth, order and presentation, and the graph's
 * stop frequency depends on transducer calibration and the feature control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Data.Helpers.Calc;
using Common.Data.Tinnitus;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.AudBaseModule.ViewModels;
using Modules.AudModule.Tinnitus.Views;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.AudModule.Tinnitus.ViewModels
{
    public class TinnitusTestViewModel : BaseAudiometryTestViewModel
    {
        /// <summary>
        /// One view model per tinnitus signal on the tinnitus control; selection, enabling and
        /// presentation are all applied across this list.
        /// </summary>
        private readonly ObservableCollection<TinSignalViewModel> m_signalVms = new ObservableCollection<TinSignalViewModel>();
        private TinnitusGraphViewModel m_tinGraphViewModel;
        private ITinnitusControl m_tinControl;
        private TinnitusDataSet m_tinDataSet;
        private TinSignalViewModel m_selectedSignal;
        /// <summary>
        /// When true, adding a signal sets its levels from the audiogram threshold at its frequency
        /// plus the configured offset.
        /// </summary>
        private bool m_followAudiogram = true;
        /// <summary>
        /// PlaySolo and PlayAll decide which signals are enabled: solo without all keeps only the
        /// selected one enabled, and all enables every signal.
        /// </summary>
        private bool m_playSolo = true;
        private bool m_playAll;
        /// <summary>
        /// Replaced in the constructor. UpdateDataSet later points its BaseCollection at the
        /// session's data set, so the legend tracks the stored points.
        /// </summary>
        private readonly ConverterObservableCollection<TinnitusPoint, TinLegendViewModel> m_legendViewModels = new ConverterObservableCollection<TinnitusPoint, TinLegendViewModel>(false);
        /// <summary>
        /// Pulse time in seconds; SetPulseTiming turns it into milliseconds for the audiometer.
        /// </summary>
        private double m_pulseTime;
        /// <summary>
        /// Transducer data shared by the next stored result; Store clears it after each result so
        /// every point gets its own.
        /// </summary>
        private TransducerData m_transducerData;
        /// <summary>
        /// Monitor signal level from before Activate changed it to the tinnitus setting; Deactivate
        /// with reset puts it back and then clears it.
        /// </summary>
        private double? m_savedMonitorSignalLevel;
        /// <summary>
        /// Levels and presentation flag saved while talk-forward is active; null when no
        /// talk-forward is in progress.
        /// </summary>
        private (int, int, bool)? m_savedState;

        /// <summary>
        /// Starts binaural with no signal presented. The tinnitus data set is still null here, so
        /// the legend collection only gets its real source in UpdateDataSet.
        /// </summary>
        public TinnitusTestViewModel(IModuleController moduleController, BaseAudViewModel audViewModel) : base(TestId.Tinnitus, moduleController, audViewModel)
        {
            m_signalChannelSide = Earside.Both;
            m_isSignalPresented = false;

            // Setup delete command
            DeleteLegendItemCommand = new GenericManualCommand<object>(o =>
            {
                // The command parameter is a legend item; anything else becomes null, and
                // RemovePoint ignores null.
                RemovePoint((o as TinLegendViewModel)?.TinPoint);
            });

            // Create a collection of legend view models
            m_legendViewModels = new ConverterObservableCollection<TinnitusPoint, TinLegendViewModel>(
                m_tinDataSet, p => new TinLegendViewModel(p, DeleteLegendItemCommand), false);
        }

        /// <summary>
        /// The test is offered only when the device reports the tinnitus audiometer capability.
        /// </summary>
        public override bool IsFeatureAllowed => Hardware.Device.Capabilities.HasFlag(HardwareCaps.AudiometerTinnitus);

        public TinnitusSettings TinSettings => m_audSettings.TinnitusSettings;

        public TinnitusDataSet DataSet
        {
            get => m_tinDataSet;
            set => SetProperty(value, ref m_tinDataSet);
        }

        /// <summary>
        /// Lets the base class reach the stored tinnitus points through the general data set
        /// interface.
        /// </summary>
        protected override IDataSet IDataSet => m_tinDataSet;

        public IList<TinLegendViewModel> LegendViewModels => m_legendViewModels;

        public override bool IsMaskingSupported => false;

        public override bool IsLevel2Supported => true;

        /// <inheritdoc />
        public override bool ShowLevel => Earside.Includes(Earside.Left);

        /// <inheritdoc />
        public override bool ShowLevel2 => Earside.Includes(Earside.Right);

        /// <inheritdoc />
        public override bool IsLevelBinaural => true;

        /// <inheritdoc />
        protected override Earside EffectiveSignalEarside => Earside.Left;

        /// <summary>
        /// Presentation covers all signals at once: both audiometer channels and every signal view
        /// model's playing flag follow one value.
        /// </summary>
        public override bool IsSignalPresented
        {
            get => base.IsSignalPresented;
            set
            {
                // Returns early on an unchanged value so repeated toggles from commands or release
                // events do not touch the hardware again.
                if (value == m_isSignalPresented)
                    return;
                m_isSignalPresented = value;
                // Both channel changes are made inside one SuspendUpdate scope on the audiometer.
                using (new SuspendUpdate(m_audiometer))
                {
                    SignalChannel.IsSignalPresented = value;
                    MaskingChannel.IsSignalPresented = value;
                }
                foreach (var signalVm in m_signalVms)
                    signalVm.IsPlaying = m_isSignalPresented;
            }
        }
        
        public ObservableCollection<TinSignalViewModel> TinnitusSignals => m_signalVms;

        /// <summary>
        /// Lists every tinnitus type except the enum's default value, which stands for no type.
        /// </summary>
        public IList<TinnitusType> TinnitusTypes => Enum.GetValues(typeof(TinnitusType)).Cast<TinnitusType>().Where(t => t != default).ToList();

        /// <summary>
        /// The selected signal is the source for Level, Level2 and their maxima, so changing it
        /// rewires the property-change handler and refreshes all of those.
        /// </summary>
        public TinSignalViewModel SelectedSignal
        {
            get => m_selectedSignal;
            set
            {
                if (value == m_selectedSignal)
                    return;

                // Unhooking the previous signal first stops its level or ear changes from being
                // reported as the test's own.
                if (m_selectedSignal != null)
                    m_selectedSignal.PropertyChanged -= OnTinSignalPropertyChanged;

                foreach (var sig in m_signalVms)
                {
                    sig.IsSelected = false;
                    // In solo-only mode every signal is disabled here, and the new selection is
                    // enabled again below, so at most one stays enabled.
                    if (m_playSolo && !m_playAll)
                        sig.IsEnabled = false;
                }

                m_selectedSignal = value;

                if (m_selectedSignal != null)
                {
                    m_selectedSignal.PropertyChanged += OnTinSignalPropertyChanged;
                    m_selectedSignal.IsSelected = true;
                    if (m_playSolo || m_playAll)
                        m_selectedSignal.IsEnabled = true;

                    // The test ear and the graph ear follow the newly selected signal's ear.
                    Earside = m_selectedSignal.Earside;
                    if (m_tinGraphViewModel != null)
                        m_tinGraphViewModel.Earside = m_selectedSignal.Earside;
                }
                OnPropertyChanged(nameof(SelectedSignal));
                UpdateLevels();
            }
        }

        public bool FollowAudiogram
        {
            get => m_followAudiogram;
            set => SetProperty(value, ref m_followAudiogram);
        }

        /// <summary>
        /// Level locking is offered only while the right channel level is shown.
        /// </summary>
        public bool CanLockLevels => ShowLevel2;

        public bool PlaySolo
        {
            get => m_playSolo;
            set
            {
                // SetProperty returning false means the value did not change, so the enabled
                // states are left alone.
                if (!SetProperty(value, ref m_playSolo))
                    return;

                // Solo without PlayAll leaves enabled only the signal whose IsSelected is true.
                if (m_playSolo && !m_playAll)
                    foreach (var sig in m_signalVms)
                        sig.IsEnabled = sig.IsSelected;
            }
        }

        public bool PlayAll
        {
            get => m_playAll;
            set
            {
                if (!SetProperty(value, ref m_playAll))
                    return;

                // Turning PlayAll on enables every signal. Turning it off while solo is on goes
                // back to only the selected signal, and with solo off the enabled states stay as
                // they were.
                if (m_playAll)
                    foreach (var sig in m_signalVms)
                        sig.IsEnabled = m_playAll;
                else if (m_playSolo)
                    foreach (var sig in m_signalVms)
                        sig.IsEnabled = sig.IsSelected;
            }
        }

        /// <summary>
        /// Keeps solo mode exclusive: when the given signal has just become enabled, every other
        /// signal is disabled. Nothing changes when PlayAll is on or solo is off.
        /// </summary>
        internal void UpdateEnabled(TinSignalViewModel signalVm)
        {
            if (m_playSolo && !m_playAll && signalVm.IsEnabled)
                foreach (var sig in m_signalVms)
                    if (sig != signalVm)
                        sig.IsEnabled = false;
        }

        /// <summary>
        /// Saves the state when talk-forward starts. When it ends, the levels are published again
        /// from the selected signal, the presentation flag comes back from the tuple's third item,
        /// and the tinnitus control is told to update. Always reports the event as handled.
        /// </summary>
        public override bool OnTalkForward(bool isStarted)
        {
            if (isStarted)
            {
                m_savedState = (Level, Level2, IsSignalPresented);
            }
            else if (m_savedState != null)
            {
                UpdateLevels();
                IsSignalPresented = m_savedState.Value.Item3;
                m_savedState = null;
                m_tinControl.Update();
            }
            return true;
        }

        /// <summary>
        /// Order matters: the audio mode and channels are set before base.Activate, and the
        /// tinnitus control must exist before UpdateDataSet creates signals on it. With
        /// loadDefaults false, the second argument to ActivateTinnitusControl is true.
        /// </summary>
        public override void Activate(bool loadDefaults = true)
        {
            if (IsActive)
                return;

            // The audiometer is put in HL audio mode before the channels are set up.
            AudioMode = AudioMode.HL;

            // Setup monitors for tinnitus.
            if (loadDefaults && m_audViewModel.HaveMonitors)
            {
                // The current monitor level is saved before the tinnitus monitor level replaces
                // it, so Deactivate can put it back.
                m_savedMonitorSignalLevel = m_audViewModel.MonitorsViewModel.MonitorSettings.SignalLevel;
                m_audViewModel.MonitorsViewModel.MonitorSettings.SignalLevel = TinSettings.MonitorSignalLevel;
                m_audViewModel.MonitorsViewModel.MonoLevelControl = true;
            }

            // The audiometer interface is fetched again only when none is held or the hardware has
            // changed.
            if (m_audiometer == null || m_audiometer.Hardware != m_audViewModel.Hardware)
            {
                m_audiometer = m_audViewModel.Hardware.Device.GetInterface<IAudiometer>();
                if (m_audiometer != null)
                    PatientResponse = m_audiometer.PatientResponse;

                Level2DownCommand.Update();
                Level2UpCommand.Update();
            }

            if (m_outputsViewModel == null)
                SetOutputsViewModel();

            // Both channels start silent, continuous, at 1000 Hz and level 65 with the tinnitus
            // signal type, Channel1 on the left output and Channel2 on the right.
            using (new SuspendUpdate(m_audiometer))
            {
                m_audiometer.AudioMode = AudioMode;
                Channel1.IsSignalPresented = false;
                Channel1.OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Left);
                Channel1.PulseType = PulseType.Continuous;
                Channel1.Frequency = 1000;
                Channel1.SignalType = SignalType.Tinnitus;
                Channel1.Level = 65;
                Channel2.IsSignalPresented = false;
                Channel2.OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Right);
                Channel2.PulseType = PulseType.Continuous;
                Channel2.Frequency = 1000;
                Channel2.SignalType = SignalType.Tinnitus;
                Channel2.Level = 65;

                base.Activate(loadDefaults);

                m_tinControl = m_audiometer.ActivateTinnitusControl(true, !loadDefaults);
                // Passing null makes UpdateDataSet look up or create the tinnitus session itself.
                UpdateDataSet(null);

                // The channels were set silent above; now they take the test's current
                // presentation state.
                Channel1.IsSignalPresented = IsSignalPresented;
                Channel2.IsSignalPresented = IsSignalPresented;
                SetPulseTiming();
            }

            if (m_patientResponse != null)
                m_patientResponse.IsEnabled = true;

            // This has effect only if a signal is already selected, because the Level setter
            // ignores writes when there is no selection.
            if (loadDefaults)
                Level = AudiometryGeneralSettings.DefaultLevel;

            UpdateHighFrequency();

            // These two subscriptions are removed in Deactivate; both must stay paired to avoid
            // duplicate handlers across activations.
            AudiometryGeneralSettings.PropertyChanged += OnAudiometryGeneralSettingsPropertyChanged;
            TinSettings.PropertyChanged += OnTinSettingsPropertyChanged;

            // On a fresh activation the first signal is restored, or a default binaural signal of
            // the default tinnitus type is added when there are none.
            if (loadDefaults)
            {
                // If signals already exist, restore first one. Otherwise, add one
                if (m_signalVms.Any())
                    m_signalVms.FirstOrDefault().Restore();
                else
                    AddSignal(Earside.Both, DefaultTinnitusType);
            }

            UpdateCommands();
        }

        /// <summary>
        /// Stops presentation before the base teardown. The hardware tinnitus control is released
        /// whether or not the test is reset, and the second argument keeps its state only when not
        /// resetting.
        /// </summary>
        public override void Deactivate(bool resetTest)
        {
            Stop();

            base.Deactivate(resetTest);

            if (m_audiometer != null)
            {
                // Removes any equalizer from both channels before the tinnitus control is turned
                // off.
                Channel1.EqualizerType = null;
                Channel2.EqualizerType = null;
                m_audiometer.ActivateTinnitusControl(false, !resetTest);
            }
            m_tinControl = null;

            if (m_patientResponse != null)
                m_patientResponse.IsEnabled = false;

            // A reset drops all signal view models, detaches the summaries' output view models and
            // gives back the monitor settings.
            if (resetTest)
            {
                m_signalVms.Clear();
                foreach (var summary in BaseAudViewModel.AudSummary)
                    summary.OutputViewModel = null;

                // Restore the monitor setting
                if (m_audViewModel.HaveMonitors)
                {
                    if (m_savedMonitorSignalLevel != null)
                    {
                        // The monitor level in use now is saved as the tinnitus monitor level
                        // before the pre-test level is restored, so the next activation starts
                        // from it.
                        TinSettings.MonitorSignalLevel = m_audViewModel.MonitorsViewModel.MonitorSettings.SignalLevel;
                        m_audViewModel.MonitorsViewModel.MonitorSettings.SignalLevel =
                            m_savedMonitorSignalLevel.Value;
                    }
                    m_audViewModel.MonitorsViewModel.MonoLevelControl = false;
                    m_savedMonitorSignalLevel = null;
                }
            }

            AudiometryGeneralSettings.PropertyChanged -= OnAudiometryGeneralSettingsPropertyChanged;
            TinSettings.PropertyChanged -= OnTinSettingsPropertyChanged;
        }

        #region Telemetry

        /// <summary>
        /// Gives null when there is no data set or no new data. Otherwise one entry per stored
        /// point, keyed TinPoint[0], TinPoint[1] and so on, with the point's text form as value.
        /// </summary>
        protected override IList<(string key, object value)> TelemetryMetrics
        {
            get
            {
                IList<(string key, object value)> list = null;

                if (m_tinDataSet != null && m_tinDataSet.HasNewData)
                {
                    var count = 0;
                    foreach (var point in m_tinDataSet)
                    {
                        if (list == null)
                            list = new List<(string, object)>();
                        list.Add(($"TinPoint[{count++}]", point.ToString()));
                    }
                }

                return list;
            }
        }

        #endregion

        /// <summary>
        /// The on and off times are equal: a pulse time of 0.25 s becomes 250 ms on and 250 ms off.
        /// </summary>
        protected override void SetPulseTiming()
        {
            using (new SuspendUpdate(m_audiometer))
            {
                m_audiometer.PulseOnTime = (int)(m_pulseTime * 1000);
                m_audiometer.PulseOffTime = (int)(m_pulseTime * 1000);
            }
        }

        #region Signals 

        /// <summary>
        /// Copies the selected signal's ear, frequency and band shape into a new signal. TinControls
        /// offers it only with a signal selected.
        /// </summary>
        private void CopySignal()
        {
            var selSignal = SelectedSignal;
            // The copy keeps the separate low and high band values, so an unlinked band shape
            // carries over.
            AddSignal(selSignal.Earside, selSignal.Frequency, selSignal.BandwidthLo, selSignal.OrderLo, selSignal.BandwidthHi, selSignal.OrderHi);
        }

        /// <summary>
        /// Add new signal to controls / signal collection
        /// </summary>
        /// <param name="tinVm">Tinnitus signal to create controls</param>
        private void AddSignal(TinSignalViewModel tinVm)
        {
            // The new signal becomes the selection, which also sets its enabled state and the test
            // ear.
            m_signalVms.Add(tinVm);
            SelectedSignal = m_signalVms.LastOrDefault();

            if (FollowAudiogram)
            {
                // The threshold for each ear at the signal's frequency plus ThresholdOffset,
                // capped by FixLevel. For example, a left threshold of 40 and an offset of 10 give
                // 50. With no audiogram point around the frequency the sum is null and 70 is used.
                Level = (int)FixLevel((FindThreshold(Earside.Left, tinVm.Frequency) + TinSettings.ThresholdOffset) ?? 70, 0);
                Level2 = (int)FixLevel((FindThreshold(Earside.Right, tinVm.Frequency) + TinSettings.ThresholdOffset) ?? 70, 1);
            }
        }

        /// <summary>
        /// A settings value equal to the enum default counts as unset, and Analysis is used
        /// instead.
        /// </summary>
        public TinnitusType DefaultTinnitusType
        {
            get
            {
                const TinnitusType DEFAULT_SETTING = TinnitusType.Analysis;
                return TinSettings.DefaultTinnitusType == default ? DEFAULT_SETTING : TinSettings.DefaultTinnitusType;
            }
        }

        /// <summary>
        /// Create tinnitus signal and set attributes based on configurations
        /// </summary>
        /// <returns>Tinnitus Signal</returns>
        private ITinnitusSignal CreateSignal()
        {
            // Returns null when the test is not active (no tinnitus control) or when the control
            // creates no signal; every caller then adds nothing.
            if (m_tinControl == null)
                return null;

            var signal = m_tinControl.CreateSignal();
            if (signal != null)
            {
                // Every new signal takes the carrier types and tone-to-noise ratio from the
                // tinnitus settings. OnTinSettingsPropertyChanged keeps the carrier types current
                // later on.
                signal.NoiseSignalType = TinSettings.NoiseCarrierSignalType;
                signal.MaskingSignalType = TinSettings.MmlCarrierSignalType;
                signal.ToneToNoiseRatio = TinSettings.ToneToNoiseRatio;
            }
            return signal;
        }

        private void AddSignal()
        {
            // The new signal goes to the selected signal's ear, or both ears when nothing is
            // selected.
            AddSignal(m_selectedSignal?.Earside ?? Earside.Both, DefaultTinnitusType);
        }

        /// <summary>
        /// Rebuilds a signal for a stored point. It neither selects the signal nor applies
        /// FollowAudiogram; UpdateDataSet selects afterwards.
        /// </summary>
        private void AddSignal(TinnitusPoint tinPoint)
        {
            var signal = CreateSignal();

            if (signal != null)
            {
                m_tinControl.Signals.Add(signal);
                m_signalVms.Add(new TinSignalViewModel(this, signal, tinPoint));
            }
        }

        /// <summary>
        /// Creates a presented signal of the given type on the given ear, then selects it and
        /// applies the audiogram levels through AddSignal(tinVm).
        /// </summary>
        private void AddSignal(Earside earside, TinnitusType type)
        {
            var signal = CreateSignal();
            if (signal == null)
                return;

            signal.Earside = earside;
            m_tinControl.Signals.Add(signal);
            var tinVm = new TinSignalViewModel(this, signal, null);
            tinVm.SetTinnitusType(type);

            signal.IsPresented = true;
            AddSignal(tinVm);
        }

        /// <summary>
        /// Builds a presented signal with both ear levels at zero. If either high-band value is
        /// given, the low and high bands are set separately, each missing high value falling back
        /// to its low one; otherwise one shape is applied to both bands.
        /// </summary>
        private void AddSignal(Earside earside, double frequency, double bandwidth, int order, double? bandwidthHi = null, int? orderHi = null)
        {
            var signal = CreateSignal();

            // Error creating signal. Device must not allow for it
            if (signal == null)
                return;

            signal.Earside = earside;
            signal.Frequency = frequency;
            signal.SetLevel(Earside.Left, 0);
            signal.SetLevel(Earside.Right, 0);

            if (bandwidthHi != null || orderHi != null)
            {
                signal.SetNoise(new ITinnitusSignal.NoiseShape
                {
                    Bandwidth = bandwidth,
                    Slope = signal.OrderToAttenuation(order)
                }, ITinnitusControl.BandIndex.LoFrequency);
                signal.SetNoise(new ITinnitusSignal.NoiseShape
                {
                    Bandwidth = bandwidthHi ?? bandwidth,
                    Slope = signal.OrderToAttenuation(orderHi ?? order)
                }, ITinnitusControl.BandIndex.HiFrequency);
            }
            else
            {
                signal.SetNoise(new ITinnitusSignal.NoiseShape
                {
                    Bandwidth = bandwidth,
                    Slope = signal.OrderToAttenuation(order)
                }, ITinnitusControl.BandIndex.Both);
            }

            signal.IsPresented = true;
            m_tinControl.Signals.Add(signal);
            AddSignal(new TinSignalViewModel(this, signal, null));
        }

        /// <summary>
        /// Remove signal from list, set next selected element
        /// </summary>
        public void RemoveSignal(TinSignalViewModel signalVm)
        {
            if (signalVm == null)
                return;

            // The old index is kept only when the removed signal was selected, so the signal that
            // moves into its place can be selected.
            var index = SelectedSignal == signalVm
                        ? m_signalVms.IndexOf(signalVm)
                        : -1;

            // Removes the signal from the hardware control and its stored result from the data
            // set, so the legend drops it too.
            m_tinControl.Signals.Remove(signalVm.Signal);
            if (signalVm.Result != null)
                m_tinDataSet.Remove(signalVm.Result);
            m_signalVms.Remove(signalVm);

            // With A, B, C and B selected, removing B selects C. Removing a selected C selects B,
            // the last one. Removing a signal that was not selected moves the selection to the
            // last signal.
            if (index != -1 && index < m_signalVms.Count)
                SelectedSignal = m_signalVms[index];
            else
                SelectedSignal = m_signalVms.LastOrDefault();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Passes a test-level ear change to the selected signal and refreshes which level controls
        /// are shown, since ShowLevel and ShowLevel2 depend on the ear.
        /// </summary>
        protected override void OnEarsideChanged()
        {
            if (!IsActive)
                return;

            using (new SuspendUpdate(m_audiometer))
            {
                if (SelectedSignal != null)
                    SelectedSignal.Earside = Earside;

                OnPropertyChanged(nameof(ShowLevel));
                OnPropertyChanged(nameof(ShowLevel2));
            }
        }

        protected override void SetOutputsViewModel()
        {
            if (OutputsViewModel != null)
                return;

            // Only the two air-conduction outputs are offered. The default output from the general
            // settings is chosen, or the first one when it is not among them.
            var availableOutputs = new ObservableCollection<OutputType>
            {
                OutputType.AC1,
                OutputType.AC2
            };
            OutputsViewModel = new OutputsViewModel(availableOutputs, m_audViewModel, m_audSettings.GeneralAudSettings.TransducerSettings, null);
            OutputsViewModel.SelectedOutputViewModel = OutputsViewModel.AvailableOutputs.FirstOrDefault(n => n.OutputType == AudiometryGeneralSettings.DefaultOutputType)
                                                       ?? OutputsViewModel.AvailableOutputs.FirstOrDefault();
        }

        #endregion

        protected override void SetDefaultLevels()
        {
            Level = AudiometryGeneralSettings.DefaultLevel;
        }

        /// <inheritdoc />
        protected override int RoundLevel(double dbValue, double min, double max, int? units = null)
        {
            // Levels always round with units 1, whatever units value the caller passes.
            return base.RoundLevel(dbValue, min, max, 1);
        }

        /// <summary>
        /// Caps a level at the channel's maximum (channel 0 for Level, any other value for Level2)
        /// and sets no lower bound. Because VirtualMaxLevel is not null here, the cap is the
        /// selected signal's maximum: 95 with a maximum of 90 gives 90.
        /// </summary>
        public double FixLevel(double level, int channel)
        {
            var max = channel == 0 ? VirtualMaxLevel ?? MaxLevel : VirtualMaxLevel2 ?? MaxLevel2;
            if (level > max)
                level = max;
            return level;
        }

        public override int Level
        {
            // The level lives on the selected signal as a double and is rounded away from zero, so
            // 42.5 reads as 43; with no selection it reads 0.
            get => (int)Math.Round(m_selectedSignal?.Level ?? 0, MidpointRounding.AwayFromZero);
            set
            {
                if (m_selectedSignal == null)
                    return;

                value = (int)FixLevel(value, 0);
                // The clamped value is written to the signal only through SetProperty's callback,
                // and the locked-level handling runs after it.
                SetProperty(value, Level, () => { m_selectedSignal.Level = value; });
                MoveLockedLevel();
            }
        }

        public override int Level2
        {
            get => (int)Math.Round(m_selectedSignal?.Level2 ?? 0, MidpointRounding.AwayFromZero);
            set
            {
                if (m_selectedSignal == null)
                    return;

                value = (int)FixLevel(value, 1);
                SetProperty(value, Level2, () => { m_selectedSignal.Level2 = value; });
                SyncLockedLevel();
            }
        }

        /// <summary>
        /// Taken from the selected signal's maximum, and 0 when nothing is selected.
        /// </summary>
        public override int? VirtualMaxLevel => (int)(SelectedSignal?.MaxLevel ?? 0);

        public override int? VirtualMaxLevel2 => (int)(SelectedSignal?.MaxLevel2 ?? 0);

        public override int MaxLevel => 120;

        public override int MaxLevel2 => 120;

        /// <inheritdoc />
        protected override bool CanMoveLevel(int dirSteps, int channel) => m_selectedSignal != null &&
                                                                           RoundLevel((channel == 0 ? Level : Level2) + dirSteps, double.MinValue, double.MaxValue, 2) <= (channel == 0 ? VirtualMaxLevel ?? MaxLevel : VirtualMaxLevel2 ?? MaxLevel2);

        /// <inheritdoc />
        protected override void MoveLevel(int dirSteps, int channel)
        {
            if (m_selectedSignal == null)
                return;

            // The stepped level is rounded without bounds; the Level or Level2 setter then caps
            // it.
            var val = RoundLevel((channel == 0 ? Level : Level2) + dirSteps, double.MinValue, double.MaxValue);
            if (channel == 0)
                Level = val;
            else
                Level2 = val;
        }

        public double PulseTime
        {
            get => m_pulseTime;
            set
            {
                // The audiometer's pulse times are rewritten only when the value actually changes.
                if (!SetProperty(value, ref m_pulseTime))
                    return;
                SetPulseTiming();
            }
        }

        /// <summary>
        /// Commands are created only once, and a single controls side panel is added the first time
        /// and made active.
        /// </summary>
        protected override void CreateSidePanels()
        {
            if (AddSignalCommand == null)
                AddSignalCommand = new Command(AddSignal);
            if (CopySignalCommand == null)
                CopySignalCommand = new Command(CopySignal);
            if (SetTinnitusTypeCommand == null)
                SetTinnitusTypeCommand = new GenericCommand<TinnitusType>(t => SelectedSignal?.SetTinnitusType(t));
            if (StoreCommand == null)
                StoreCommand = new GenericCommand<TinnitusMode>(t => Store(t));

            if (m_sidePanels.Count == 0)
            {
                m_sidePanels.Add(new BaseSidePanel(new ControlsIcon(), new TinControls(this), false));
                ActiveSidePanel = m_sidePanels[0];
            }

        }

        private void OnAudiometryGeneralSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only a change of the test audio mode is handled; it is mapped to an audio mode for
            // the current output type.
            if (args.PropertyName == nameof(AudiometryGeneralSettings.TestAudioMode))
                AudioMode = AudiometryGeneralSettings.TestAudioMode.ToAudioMode(OutputType);
        }

        private void OnTinSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(TinSettings.ShowHighFrequencies):
                    UpdateHighFrequency();
                    break;
                // A change to either carrier type re-applies both types to every existing signal,
                // so they match what CreateSignal sets for new ones.
                case nameof(TinSettings.NoiseCarrierSignalType):
                case nameof(TinSettings.MmlCarrierSignalType):
                    foreach (var signal in m_signalVms)
                    {
                        signal.Signal.NoiseSignalType = TinSettings.NoiseCarrierSignalType;
                        signal.Signal.MaskingSignalType = TinSettings.MmlCarrierSignalType;
                    }
                    break;
            }
        }

        /// <summary>
        /// Picks the graph's top frequency from the transducer's calibrated tone frequencies: 20000
        /// Hz when high frequencies are shown, allowed and not denied, and calibration goes above
        /// 12500 Hz; 12500 Hz when calibration goes above 8000 Hz; 8000 Hz otherwise. The tinnitus
        /// control's maximum then follows.
        /// </summary>
        private void UpdateHighFrequency()
        {
            if (TinnitusGraphViewModel == null)
                return;

            var tinFeature = TinSettings.ShowHighFrequencies
                ? Hardware.Device.GetInterface<IFeatureControl>()
                : null;
            var showExt = tinFeature != null &&
                          (tinFeature.IsAllowed(AudFeature.HighFrequency) && !tinFeature.IsDenied(AudFeature.HighFrequency));

            var headphoneFreqs = SignalChannel.OutputChannel?.Transducer?.Calibration?.GetCalibratedFrequencies(
                Earside.Both, SignalType.Tone);
            if (showExt && headphoneFreqs?.Any(f => f > 12500) == true)
                TinnitusGraphViewModel.StopFrequency = 20000;
            else if (headphoneFreqs?.Any(f => f > 8000) == true)
                TinnitusGraphViewModel.StopFrequency = 12500;
            else
                TinnitusGraphViewModel.StopFrequency = 8000;

            m_tinControl.MaxFrequency = TinnitusGraphViewModel.StopFrequency;

            // Fix any bad frequency errors
            foreach (var sig in m_signalVms)
                if (sig.Frequency > m_tinControl.MaxFrequency)
                    sig.Frequency = m_tinControl.MaxFrequency;
        }

        /// <summary>
        /// Handle tinnitus graph events
        /// </summary>
        private void OnTinGraphPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Passes changes on the selected signal (the only one subscribed) on as changes to the
        /// test's own properties, so bound controls refresh.
        /// </summary>
        private void OnTinSignalPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(TinSignalViewModel.Earside):
                    m_tinGraphViewModel.Earside = m_selectedSignal.Earside;
                    break;

                case nameof(TinSignalViewModel.MaxLevel):
                    OnPropertyChanged(nameof(VirtualMaxLevel));
                    break;
                case nameof(TinSignalViewModel.MaxLevel2):
                    OnPropertyChanged(nameof(VirtualMaxLevel2));
                    break;

                case nameof(TinSignalViewModel.Level):
                    OnPropertyChanged(nameof(Level));
                    break;
                case nameof(TinSignalViewModel.Level2):
                    OnPropertyChanged(nameof(Level2));
                    break;

                case nameof(TinSignalViewModel.Result):
                    // A changed result clears the data set's legacy data.
                    DataSet.LegacyData = null;
                    break;
            }
        }

        protected override void OnAudioModeChanged()
        {
        }

        /// <summary>
        /// Level, Level2 and their maxima are all computed from the selected signal, so every one
        /// of them is announced after a change of selection, output or talk-forward state.
        /// </summary>
        private void UpdateLevels()
        {
            OnPropertyChanged(nameof(Level));
            OnPropertyChanged(nameof(Level2));

            OnPropertyChanged(nameof(MaxLevel));
            OnPropertyChanged(nameof(MaxLevel2));

            OnPropertyChanged(nameof(VirtualMaxLevel));
            OnPropertyChanged(nameof(VirtualMaxLevel2));
        }

        /// <summary>
        /// Presentation stops before the output changes. Afterwards the graph range is recomputed,
        /// because the calibrated frequencies depend on the new transducer.
        /// </summary>
        protected override void UpdateOutputType(OutputType outputType)
        {
            Stop();
            using (new SuspendUpdate(m_audiometer))
            {
                AudioMode = AudiometryGeneralSettings.TestAudioMode.ToAudioMode(outputType);
                base.UpdateOutputType(outputType);
                UpdateLevels();
            }
            UpdateHighFrequency();
        }

        protected override ModuleId[] SessionModuleIds => new[]
        {
            ModuleId.Tinnitus,
        };

        #region Data Set

        /// <summary>
        /// Uses the given session, or the first tinnitus session of the module controller. A newly
        /// created session is only registered, and the method then returns without attaching a data
        /// set.
        /// </summary>
        public override void UpdateDataSet(ISession session)
        {
            if (session == null)
                session = m_moduleController.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Tinnitus);
            if (session == null)
            {
                session = m_moduleController.Database?.CreateSession(ModuleId.Tinnitus, Earside.Both);
                if (session != null)
                {
                    m_moduleController.Sessions.Add(session);
                    return;
                }
            }
            if (session == null)
                return;

            // The session records the current device name and its serial number, if the device has
            // product info.
            session.DeviceName = Hardware.Name;
            session.DeviceSerial = Hardware.Device?.GetInterface<IProductInfo>()?.Serial;

            // The session's tinnitus data set is reused, or a new one is created and added to the
            // session.
            DataSet = (TinnitusDataSet)session.FirstOrDefault(d => d.TestId == TestId.Tinnitus);
            if (DataSet == null)
            {
                DataSet = new TinnitusDataSet();
                session.Add(DataSet);
            }

            m_legendViewModels.BaseCollection = DataSet;
            // Each stored point without a linked signal gets a rebuilt signal, so a point is never
            // loaded twice across activations.
            foreach (var tinPoint in DataSet)
                if (!m_signalVms.Any(s => s.Result == tinPoint))
                    AddSignal(tinPoint);
            // Selects the first signal only when nothing is selected yet.
            SelectedSignal ??= m_signalVms.FirstOrDefault();
        }

        #endregion

        /// <summary>
        /// Moves the selected signal's frequency one band up or down. The band count per octave
        /// passed to Calc depends on the modifier key: 192 by default, 384 with Alt, 48 with Ctrl
        /// and 3 with Shift. The result is clamped to the graph's frequency range.
        /// </summary>
        private void MoveFrequency(int dir)
        {
            if (SelectedSignal == null)
                return;

            // Move frequency by octave to next
            var bandsPerOctave = 6 * 32;
            if (KeyboardHelper.IsAltDown)
                bandsPerOctave = 12 * 32;
            else if (KeyboardHelper.IsCtrlDown)
                bandsPerOctave = 6 * 8;
            else if (KeyboardHelper.IsShiftDown)
                bandsPerOctave = 3;

            var trueFreq = Calc.Index2Frequency(Calc.Frequency2Index(SelectedSignal.Frequency, bandsPerOctave, m_tinGraphViewModel.GraphXMin) + dir, bandsPerOctave, m_tinGraphViewModel.GraphXMin);
            if (trueFreq < m_tinGraphViewModel.GraphXMin)
                trueFreq = m_tinGraphViewModel.GraphXMin;
            else if (trueFreq > m_tinGraphViewModel.GraphXMax)
                trueFreq = m_tinGraphViewModel.GraphXMax;

            SelectedSignal.Frequency = trueFreq;
        }

        /// <inheritdoc />
        public override bool CommandExecuter(Commands command, bool repeat)
        {
            switch (command)
            {
                // Move frequency up
                case Commands.JogUp:
                    MoveFrequency(1);
                    return true;
                // Move frequency down
                case Commands.JogDown:
                    MoveFrequency(-1);
                    return true;
                default:
                    return CommandExecuter(command);
            }
        }

        public Action<int> OnMouseWheelAction { get; }

        /// <summary>
        /// With the right or middle mouse button held, each wheel notch changes bandwidth by 0.05
        /// in the wheel's direction. Otherwise it changes the filter order by one, opposite to the
        /// wheel: a notch up lowers the order by 1.
        /// </summary>
        public void OnMouseWheel(TinSignalViewModel signalVm, int delta)
        {
            if (signalVm == null)
                return;

            var changeBandwidth = Mouse.RightButton == MouseButtonState.Pressed || Mouse.MiddleButton == MouseButtonState.Pressed;
            var sign = delta > 0 ? 1 : -1;
            var step = changeBandwidth ? sign * 0.05 : -sign;

            if (signalVm.IsLinked)
            {
                if (changeBandwidth)
                    signalVm.Bandwidth += step;
                else
                    signalVm.Order += (int)step;
            }
            else
            {
                // For unlinked bands, the band that changes depends on which side of the selected
                // signal's frequency the mouse pointer is on: right of it changes the high band,
                // left or on it the low band.
                if (m_tinGraphViewModel.MousePosition.X > SelectedSignal.Frequency)
                {
                    if (changeBandwidth)
                        signalVm.BandwidthHi += step;
                    else
                        signalVm.OrderHi += (int)step;
                }
                else
                {
                    if (changeBandwidth)
                        signalVm.BandwidthLo += step;
                    else
                        signalVm.OrderLo += (int)step;
                }
            }
        }

        private void UpdateCommands()
        {
        }

        public TinnitusGraphViewModel TinnitusGraphViewModel => m_tinGraphViewModel;

        /// <summary>
        /// Looks for the pair of neighbouring audiogram points whose frequencies enclose the given
        /// one (lower bound inclusive, upper exclusive) and interpolates between their levels with
        /// Calc.LogInterpolate, rounding away from zero. It returns null with no audiogram, or for
        /// a frequency below the first point or at or above the last one.
        /// </summary>
        internal int? FindThreshold(Earside earside, double frequency)
        {
            var data = GetCommonAudiogram(earside);
            if (data == null)
                return null;

            for (var n = 0; n < data.Count - 1; n++)
                if (data[n].Frequency <= frequency && data[n + 1].Frequency > frequency)
                    return (int)Math.Round(Calc.LogInterpolate(frequency, data[n].Frequency, data[n].Level,
                                                               data[n + 1].Frequency, data[n + 1].Level), MidpointRounding.AwayFromZero);

            return null;
        }

        /// <summary>
        /// Records the selected signal's pitch, threshold or MML result, depending on the mode,
        /// then attaches transducer data and adds the result to the data set if it is not there
        /// yet.
        /// </summary>
        private void Store(TinnitusMode mode)
        {
            if (m_selectedSignal == null)
                return;

            // Store result
            switch (mode)
            {
                case TinnitusMode.Pitch:
                    m_selectedSignal.StorePitch();
                    break;
                case TinnitusMode.Threshold:
                    m_selectedSignal.StoreThreshold();
                    break;
                case TinnitusMode.MML:
                    m_selectedSignal.StoreMml();
                    break;
            }

            var result = m_selectedSignal.Result;
            if (result != null)
            {
                if (result.TransducerData == null)
                    result.TransducerData = m_transducerData ??= m_outputsViewModel.CreateTransducerData(Earside.Both);

                if (!m_tinDataSet.Contains(m_selectedSignal.Result))
                    m_tinDataSet.Add(m_selectedSignal.Result);

                // Create a new transducer data for next point
                m_transducerData = null;
            }
        }

        public override void ClearData()
        {
            // After the base class clears the data, each signal view model drops its own results
            // with DeleteAll.
            base.ClearData();
            foreach (var sig in m_signalVms)
                sig.DeleteAll();
        }

        /// <summary>
        /// Removes a stored point from the data set and unlinks the signal that held it as its
        /// result, so a later Store adds a new point.
        /// </summary>
        public void RemovePoint(TinnitusPoint point)
        {
            if (point == null)
                return;

            m_tinDataSet.Remove(point);
            var linkedSignal = m_signalVms.FirstOrDefault(s => s.Result == point);
            if (linkedSignal != null)
                linkedSignal.Result = null;
        }

        #region Commands

        public ICommand AddSignalCommand { get; private set; }
        public ICommand CopySignalCommand { get; private set; }
        public GenericCommand<TinnitusType> SetTinnitusTypeCommand { get; private set; }
        public ICommand StoreCommand { get; private set; }
        public ICommand DeleteLegendItemCommand { get; private set; }
        public ICommand EditLegendItemCommentsCommand { get; }
        #endregion

        /// <inheritdoc />
        public override bool CommandExecuter(Commands command)
        {
            // Ctrl with ButtonUp toggles whether the selected signal is enabled, and plain
            // ButtonUp toggles presentation. The release events turn presentation off and then
            // still go on to the base handler. The bone and masking commands are swallowed because
            // this test has no masking.
            switch (command)
            {
                // Present the signal
                case Commands.ButtonUp:
                    if (KeyboardHelper.IsCtrlDown)
                    {
                        if (SelectedSignal != null)
                            SelectedSignal.IsEnabled = !SelectedSignal.IsEnabled;
                    }
                    else
                    {
                        IsSignalPresented = !IsSignalPresented;
                    }
                    return true;
                // Turn off the signal
                case Commands.ButtonUpRelease:
                case Commands.ButtonDownRelease:
                    IsSignalPresented = false;
                    break;
                // Unused commands
                case Commands.ToggleBc:
                    return true;
                case Commands.ToggleIsMasking:
                    return true;
                case Commands.MaskingRightIn:
                    return true;
                case Commands.MaskingLeftIn:
                    return true;
            }

            return base.CommandExecuter(command);
        }

        protected override FrameworkElement GenerateView()
        {
            // The graph is created once, with the tone audiometry test's audiogram curves if that
            // test exists, and its frequency range is set right away.
            if (m_tinGraphViewModel == null)
            {
                m_tinGraphViewModel = new TinnitusGraphViewModel(this, (m_audViewModel.Tests.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry) as IAudiometryDataViewModel)?.AudiogramCurveViewModels);
                m_tinGraphViewModel.PropertyChanged += OnTinGraphPropertyChanged;
                UpdateHighFrequency();
            }
            // The add command is also needed by the view, so it is created here if the side panels
            // have not been created yet.
            if (AddSignalCommand == null)
            {
                AddSignalCommand = new Command(AddSignal);
            }
            return new TinnitusTestView(this);
        }

        protected override ISetup GenerateSetup()
        {
            // The setup screen edits tinnitus settings through the module's settings manager.
            return new TinnitusSetupViewModel(m_moduleController.SettingsManager);
        }
    }
}
