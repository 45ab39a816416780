/*
 * Provides the shared view-model behaviour for audiometry tests. It binds a two-channel audiometer
 * to bindable level, signal, masking, output and earside properties: channel 0 carries the test
 * signal, and channel 1 carries masking or a second level. Activate gets the audiometer,
 * subscribes to output, channel, session and settings events and configures the device. Deactivate
 * stops presentation and removes those same subscriptions, so anything added to one must be
 * mirrored in the other. Level writes pass through RoundLevel and the channel limits on their way
 * to the hardware. Channel PropertyChanged handlers copy hardware-side changes back into the
 * fields, with equality guards so that the echo of our own write does not loop. Keyboard and
 * device commands arrive through CommandExecuter and the delayed-test timer, and many members are
 * virtual defaults that derived tests fill in.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.Common;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels;

namespace Modules.AudBaseModule.ViewModels
{
    public abstract class BaseAudiometryTestViewModel : BaseTestViewModel
    {
        /// <summary>
        /// Shared audiometry view model that supplies the hardware, earside controller, outputs
        /// view model, standard, calibration checks and the module-wide patient response. Its
        /// PropertyChanged is subscribed in the constructor for the life of this object, not per
        /// activation.
        /// </summary>
        protected readonly BaseAudViewModel m_audViewModel;

        /// <summary>
        /// Signal output selection, taken from the shared view model by SetOutputsViewModel unless
        /// a derived class assigns its own. SwitchEar, OutputType and the routing code dereference
        /// its SelectedOutputViewModel, so it must be set before the earside or output type can
        /// change.
        /// </summary>
        protected OutputsViewModel m_outputsViewModel;
        /// <summary>
        /// Separate output selection for channel 1. It is created only when masking is supported
        /// and stays null otherwise, so masking routing checks it for null before use.
        /// </summary>
        protected OutputsViewModel m_maskingOutputsViewModel;
        /// <summary>
        /// Built in the constructor from the signal settings; its SignalType is the backing store
        /// of this class's SignalType property.
        /// </summary>
        protected SignalsViewModel m_signalsViewModel;
        /// <summary>
        /// Created only by CreateMaskingSignalsViewModel, so it stays null in tests that never call
        /// it; Activate and Deactivate subscribe to it only when it exists.
        /// </summary>
        protected MaskingSignalsViewModel m_maskingSignalsViewModel;

        /// <summary>
        /// Client whose session collection is observed; it is kept so the handler can be removed
        /// from the old client when the database selects another one.
        /// </summary>
        protected IClient m_selectedClient;

        protected readonly GeneralSettings m_generalSettings;
        protected readonly AudSettings m_audSettings;

        /// <summary>
        /// Audiometer obtained on the first activation and reused after that. Until then it is null
        /// and the channel properties return null, so handlers that touch the hardware test it
        /// first.
        /// </summary>
        protected IAudiometer m_audiometer;

        /// <summary>
        /// Mirror of channel 0 presentation, written both by the IsSignalPresented setter and by
        /// the channel's own change notification.
        /// </summary>
        protected bool m_isSignalPresented;
        /// <summary>
        /// True only while masking is switched on independently; in binaural level mode the masking
        /// channel follows the signal and the channel handler keeps this false.
        /// </summary>
        protected bool m_isMaskingPresented;
        protected bool m_isRunning;

        protected bool m_isLevelDisabled;

        protected const double AllowedExtraLevel = 1.0;

        /// <summary>
        /// Last rounded level accepted for channel 0, kept apart from the channel's Level so the
        /// change handler can tell the echo of its own write from a change made elsewhere.
        /// </summary>
        protected int m_level;
        /// <summary>
        /// Same role as m_level, for channel 1.
        /// </summary>
        protected int m_level2;
        protected bool m_isLevelLocked;
        /// <summary>
        /// When true and not in binaural mode, starting masking locks the two levels and stopping
        /// it unlocks them. A manual unlock through IsLevelLocked clears it.
        /// </summary>
        protected bool m_autoLockLevel;
        protected bool m_isLevelBinaural;
        protected bool m_isBinauralMasking;
        /// <summary>
        /// Offset Level minus Level2 that is kept while locked; for example 60 and 40 give 20, and
        /// a later Level of 70 moves Level2 to 50.
        /// </summary>
        protected int m_levelDifference;

        protected bool m_isLevelContextMenuVisible;

        /// <summary>
        /// Where masking goes relative to the test ear; EffectiveMaskingEarside turns Opposite or
        /// Same into an actual ear.
        /// </summary>
        protected Earside m_maskingEarside = Earside.Opposite;
        /// <summary>
        /// Last masking earside chosen while the test ear was binaural; OnEarsideChanged restores
        /// it when the test ear becomes binaural again.
        /// </summary>
        protected Earside m_lastMaskingEarsideBoth = Earside.Both;
        /// <summary>
        /// Last masking earside chosen while the test ear was a single ear; restored the same way
        /// when a single ear is selected.
        /// </summary>
        protected Earside m_lastMaskingEarsideSingle = Earside.Opposite;

        protected Earside m_signalChannelSide;

        /// <summary>
        /// Masking noise type used whenever level mode is not binaural; in binaural mode channel 1
        /// takes the test signal type instead.
        /// </summary>
        protected SignalType m_maskingSignalType = SignalType.NarrowbandMasking;

        protected PulseType m_pulseType = PulseType.Continuous;
        protected AudioMode m_audioMode = AudioMode.HL;

        #region Aiding
        protected bool m_isAided;
        /// <summary>
        /// Gate for m_isAided: while it is false, IsAided can only be false.
        /// </summary>
        protected bool m_isAidedAllowed;
        #endregion Aiding

        /// <summary>
        /// Set on each activation when Ctrl+Alt is held or the device is in demo mode. It lets the
        /// test action run without a calibrated transducer, though never on a simulated device.
        /// </summary>
        private bool m_isTestActionEnabledOverride;
        /// <summary>
        /// One-shot timer for delayed presentation. Its Tag is true after a tick has presented the
        /// signal and false otherwise. It is null until CreateDelayedTestTimer runs and again after
        /// Deactivate, so SetDelayedSignal does nothing until a derived class creates it anew.
        /// </summary>
        private DispatcherTimer m_delayedTestTimer;

        /// <summary>
        /// Data set of the test.
        /// </summary>
        protected abstract IDataSet IDataSet { get; }

        /// <summary>
        /// Wires the object for its lifetime. The aud view model, the database and both audiometry
        /// settings objects are subscribed here, and Deactivate leaves them subscribed, while
        /// hardware and output subscriptions wait for Activate. Commands are built here with
        /// can-execute delegates that read state when queried; they are refreshed through
        /// OnLevelUpdated, UpdateMaxLevels and the channel handlers.
        /// </summary>
        public BaseAudiometryTestViewModel(TestId testId, IModuleController moduleController,
            BaseAudViewModel audViewModel) : base(moduleController, testId)
        {
            m_audViewModel = audViewModel;
            m_audViewModel.PropertyChanged += OnAudViewModelPropertyChanged;
            m_moduleController.Database.PropertyChanged += OnDatabasePropertyChanged;

            m_generalSettings = m_moduleController.SettingsManager.GetSetting<GeneralSettings>();
            m_audSettings = moduleController.SettingsManager.GetSetting<AudSettings>();

            AudiometryGeneralSettings.PropertyChanged += OnAudiometryGeneralSettingsPropertyChanged;
            AudiometryViewSettings.PropertyChanged += OnAudiometryViewSettingsPropertyChanged;

            // The session list is built once up front; later changes arrive through the client's
            // session collection and the database's SelectedClient change.
            UpdateSessionList();

            m_selectedClient = m_moduleController.Database.SelectedClient;
            if (m_selectedClient is not null)
            {
                m_selectedClient.Sessions.CollectionChanged += OnClientSessionCollectionChanged;
            }

            m_signalsViewModel = new SignalsViewModel(AudiometryGeneralSettings.SignalSettings);
            m_signalsViewModel.PropertyChanged += OnSignalsViewModelPropertyChanged;

            // Accepts either a curve directly or a legend item whose curve view model holds curve
            // data; any other parameter is ignored.
            DeleteCurveCommand = new GenericManualCommand<object>(o =>
            {
                if (o is IBaseAudiometryCurveData curve)
                {
                    DeleteCurve(curve);
                }
                else if (o is LegendItemViewModel item)
                {
                    if (item.CurveViewModel?.CurveData is IBaseAudiometryCurveData curveData)
                    {
                        DeleteCurve(curveData);
                    }
                }
            });

            // Enabled only for a non-null curve of a single ear, since a Both curve has no
            // opposite ear. The parameter is cast, so it is expected to be curve data.
            CopyToOppositeEarCommand = new GenericManualCommand<object>(CopyToOppositeEar,
                curve => (curve != null) && (((IBaseAudiometryCurveData)curve).Earside != Earside.Both));

            SwitchEarsideCommand = new ManualCommand(SwitchEar);

            ToggleDualPlotCommand = new Command(() =>
            {
                UseDualPlot = !UseDualPlot;
            });

            // The first argument counts steps of LevelUnits and the second is the channel index (0
            // signal, 1 masking); with LevelUnits 5, LevelUp moves channel 0 from 40 to 45.
            LevelUpCommand = new ManualCommand(() => MoveLevel(1, 0), () => CanMoveLevel(1, 0));
            LevelDownCommand = new ManualCommand(() => MoveLevel(-1, 0), () => CanMoveLevel(-1, 0));
            Level2UpCommand = new ManualCommand(() => MoveLevel(1, 1), () => CanMoveLevel(1, 1));
            Level2DownCommand = new ManualCommand(() => MoveLevel(-1, 1), () => CanMoveLevel(-1, 1));
            // Test level commands move by the configured step count: with LevelUnitUpStep 2 and
            // LevelUnits 5 one press moves the level by 10.
            TestLevelUpCommand = new ManualCommand(() => MoveLevel(LevelUnitUpStep, 0),
                () => CanMoveLevel(LevelUnitUpStep, 0));
            TestLevelDownCommand = new ManualCommand(() => MoveLevel(-LevelUnitDownStep, 0),
                () => CanMoveLevel(-LevelUnitDownStep, 0));
            LevelContextMenuCommand = null;

            // Both point commands use the virtual delete hooks, which refuse and do nothing until
            // a derived class overrides them.
            DeletePointCommand = new GenericManualCommand<Point>(p => DeletePoint(p), p => CanDeletePoint(p));
            DeleteCurrentPointCommand = new ManualCommand(() => DeletePoint(), CanDeletePoint);

            // Writes straight to channel 1; the channel's IsSignalPresented notification then
            // updates IsMaskingPresented and the automatic level lock.
            ToggleIsMaskingCommand = new ManualCommand(() =>
            {
                if (IsMaskingActionEnabled)
                {
                    MaskingChannel.IsSignalPresented = !MaskingChannel.IsSignalPresented;
                }
            });

            ToggleSessionCommand = new GenericManualCommand<int>(ToggleSession);

            ToggleLockLevelCommand = new ManualCommand(() => IsLevelLocked = !IsLevelLocked);
            // Starts with automatic locking armed exactly when the test asks for it by default.
            m_autoLockLevel = AutoLockMaskingLevel;
        }

        /// <summary>
        /// Exposes Hardware to the derived classes.
        /// </summary>
        public IHardware Hardware
        {
            get { return m_audViewModel.Hardware; }
        }   

        /// <summary>
        /// Exposes BaseAudViewModel to the derived classes.
        /// </summary>
        protected BaseAudViewModel BaseAudViewModel => m_audViewModel;

        /// <summary>
        /// Exposes GeneralSettings to the derived classes.
        /// </summary>
        public GeneralSettings GeneralSettings => m_generalSettings;

        /// <summary>
        /// Exposes AudSettings to the derived classes.
        /// </summary>
        public AudSettings AudSettings => m_audSettings;

        /// <summary>
        /// Exposes AudiometryViewSettings.
        /// </summary>
        public AudiometryViewSettings AudiometryViewSettings => m_audSettings.AudiometryViewSettings;

        /// <summary>
        /// Exposes AudiometryGeneralSettings.
        /// </summary>
        public AudiometryGeneralSettings AudiometryGeneralSettings => m_audSettings.AudiometryGeneralSettings;

        /// <summary>
        /// Returns a number of signal channels on the audiometer.
        /// Returns 2 if no audiometer is selected.
        /// </summary>
        protected int ChannelNumber
        {
            // Falls back to 2 so that HaveMaskingChannel and the level bounds still see a
            // two-channel layout before an audiometer exists.
            get { return m_audiometer?.Channels.Count ?? 2; }
        }

        protected IList<ISignalChannel> Channels
        {
            get { return m_audiometer?.Channels; }
        }

        /// <summary>
        /// Channel1 and SignalChannel both return index 0, and Channel2 and MaskingChannel both
        /// return index 1; all four are null while no audiometer is held.
        /// </summary>
        protected ISignalChannel Channel1
        {
            get { return m_audiometer?.Channels[0]; }
        }

        protected ISignalChannel Channel2
        {
            get { return m_audiometer?.Channels[1]; }
        }

        protected ISignalChannel SignalChannel
        {
            get { return m_audiometer?.Channels[0]; }
        }

        protected ISignalChannel MaskingChannel
        {
            get { return m_audiometer?.Channels[1]; }
        }

        /// <summary>
        /// Is there a separate channel for masking?
        /// </summary>
        protected bool HaveMaskingChannel => ChannelNumber > 1 && (IsMaskingSupported || IsLevel2Supported);

        /// <summary>
        /// Exposes m_audiometer.
        /// </summary>
        public IAudiometer Audiometer => m_audiometer;

        /// <summary>
        /// Exposes AudViewModel.AudStandard.
        /// </summary>
        public AudStandard AudStandard => m_audViewModel.AudStandard;

        #region Initialization
        /// <summary>
        /// Initializes OutputViewModel.
        /// </summary>
        protected virtual void SetOutputsViewModel()
        {
            // Keeps any outputs view model already assigned and otherwise shares the one from the
            // aud view model; assignment goes through the setter so subscription rules apply.
            if (OutputsViewModel == null)
            {
                OutputsViewModel = m_audViewModel.OutputsViewModel;
            }
        }

        /// <summary>
        /// Returns acoustic output type for masking if masing output type is "same as signal".
        /// </summary>
        /// <param name="signalOutputType">Output type of a signal.</param>
        protected OutputType GetMaskingOutputType(OutputType signalOutputType)
        {
            // For example, SameAsSignal becomes the last air-conduction output type recorded by
            // the signal outputs, while AC1 or any other real type is returned unchanged.
            return signalOutputType == OutputType.SameAsSignal ? OutputsViewModel.LastAcOutputType : signalOutputType;
        }

        /// <summary>
        /// Initializes MaskingOutputViewModel.
        /// </summary>
        protected virtual void SetMaskingOutputsViewModel()
        {
            // Builds its own outputs view model for channel 1 and selects the output matching the
            // signal's output type, or the default output type when there are no signal outputs
            // yet. It falls back to the first available output, and selects none if the list is
            // empty.
            if (IsMaskingSupported)
            {
                MaskingOutputsViewModel =
                    new OutputsViewModel(m_audSettings.GeneralAudSettings.TransducerSettings, m_audViewModel);
                OutputType type = OutputsViewModel?.OutputType ?? AudiometryGeneralSettings.DefaultOutputType;
                MaskingOutputsViewModel.SelectedOutputViewModel =
                    MaskingOutputsViewModel.AvailableOutputs.FirstOrDefault(n =>
                        n.OutputType == GetMaskingOutputType(type)) ?? MaskingOutputsViewModel.AvailableOutputs.FirstOrDefault();
            }
        }
        #endregion Initialization

        #region Data points and curves
        /// <summary>
        /// True for speech audiometry tests.
        /// </summary>
        protected virtual bool IsSpeechAudiometry => false;

        protected virtual void ShowDataEditor(ICurveData curveData = null) { }

        protected virtual void CopyToOppositeEar(object curveData) { }
        #endregion Data points and curves

        #region Events
        protected virtual void ToggleSession(int index) { }

        protected virtual void UpdateSessionList() { }

        /// <summary>
        /// Switches to the next earside.
        /// </summary>
        protected void SwitchEar()
        {
            // Cycles the test ear. Left goes to Right. Right goes to Both on a free-field output
            // and back to Left otherwise. Both goes to Left. Any other earside value is left
            // unchanged.
            switch (m_audViewModel.Earside)
            {
                case Earside.Left:
                    m_audViewModel.Earside = Earside.Right;
                    break;

                case Earside.Right:
                    m_audViewModel.Earside = m_outputsViewModel.SelectedOutputViewModel.OutputType.IsFreeField()
                        ? Earside.Both
                        : Earside.Left;
                    break;

                case Earside.Both:
                    m_audViewModel.Earside = Earside.Left;
                    break;
            }
        }
        #endregion Events

        #region Level control
        /// <summary>
        /// Gets or sets main channel Level.
        /// </summary>
        public virtual int Level
        {
            get { return m_level; }
            set
            {
                // Equal values are ignored, which also stops the hardware echo in
                // OnMainChannelPropertyChanged from writing back.
                if (value == m_level)
                {
                    return;
                }

                // Clamps to the channel's minimum and GetMaxLevel, then snaps to LevelUnits. With
                // minimum -10, MaxLevel 120 and units 5, a value of 123 is clamped to 121 and
                // snapped to 120.
                m_level = RoundLevel(value, SignalChannel.MinLevel, GetMaxLevel());
                // Notified before the hardware write. m_level already holds the new value, so the
                // channel's Level notification finds them equal and returns without repeating the
                // work.
                OnPropertyChanged("Level");

                // If the hardware already has this level, there are no commands to refresh and no
                // locked level to move.
                if (SignalChannel.Level == m_level)
                {
                    return;
                }

                // The hardware write, the command refresh and the move of a locked masking level
                // run inside one SuspendUpdate scope over the audiometer.
                using (new SuspendUpdate(m_audiometer))
                {
                    SignalChannel.Level = m_level;
                    OnLevelUpdated();
                    MoveLockedLevel();
                }
            }
        }

        /// <summary>
        /// Gets or sets channel 2 Level.
        /// </summary>
        public virtual int Level2
        {
            get { return m_level2; }
            set
            {
                // Without a second level control, writes are dropped and m_level2 keeps its value.
                if (!IsLevel2Supported)
                {
                    return;
                }

                // Compares the raw requested value first, then repeats the comparison after
                // rounding, so a request that rounds onto the current hardware level writes
                // nothing.
                if (MaskingChannel.Level == value)
                {
                    return;
                }

                m_level2 = RoundLevel(value, MaskingChannel.MinLevel, GetMaxLevel(MaskingChannel));
                if (MaskingChannel.Level == m_level2)
                {
                    return;
                }

                using (new SuspendUpdate(m_audiometer))
                {
                    MaskingChannel.Level = m_level2;
                    // While locked, a manual Level2 change redefines the offset; MoveLockedLevel
                    // saves and restores the offset around its own Level2 write so that a clamp
                    // there does not change it.
                    SyncLockedLevel();
                    OnPropertyChanged("Level2");
                    OnLevelUpdated(true);
                }
            }
        }

        /// <summary>
        /// Returns signal level for a specified channel.
        /// </summary>
        /// <param name="channel">Output channel to get level for.</param>
        protected virtual double GetChannelLevel(Earside channel)
        {
            // Indexes Channels by the earside's Index(), so this only works for earsides that map
            // to an existing channel.
            return m_audiometer.Channels[channel.Index()].Level;
        }
        
        /// <summary>
        /// Sets channel signal level.
        /// </summary>
        /// <param name="channel">Channel to set level for.</param>
        /// <param name="level">Level.</param>
        protected virtual void GetChannelLevel(Earside channel, double level)
        {
            // Writes the given level to the channel that Index() selects for that earside.
            m_audiometer.Channels[channel.Index()].Level = level;
        }

        /// <summary>
        /// Modifies maximum allowable level to be above "nominal limit" to account
        /// for imprecision of the entered value.
        /// </summary>
        /// <param name="signalChannel">Reference channel. If null, SignalChannel is used.</param>
        protected double GetMaxLevel(ISignalChannel signalChannel = null)
        {
            // Allows one unit above the channel's nominal maximum and rounds away from zero:
            // MaxLevel 120 gives 121, and 119.5 gives 120.5, which rounds to 121.
            return Math.Round((signalChannel ?? SignalChannel).MaxLevel + 1, MidpointRounding.AwayFromZero);
        }

        protected virtual bool CanMoveLevel(int dirSteps, int channel)
        {
            // Refuses without an audiometer, or for a channel index the device lacks, such as
            // channel 1 on a single-channel audiometer.
            if (m_audiometer == null || channel >= m_audiometer.Channels.Count)
            {
                return false;
            }

            ISignalChannel signalChannel = m_audiometer.Channels[channel];
            
            // Snaps without limits and then tests against the limits. At level 40, one step down
            // with units 5 gives 35, which is allowed when MinLevel is -10.
            int newLevel = RoundLevel(signalChannel.Level + dirSteps*LevelUnits);
            return (newLevel >= signalChannel.MinLevel) && (newLevel <= GetMaxLevel(signalChannel));
        }

        /// <summary>
        /// Moves channel level to a new value.
        /// </summary>
        /// <param name="dirSteps">Shift the level this many units. +/- direction.</param>
        /// <param name="channel">Channel number</param>
        protected virtual void MoveLevel(int dirSteps, int channel)
        {
            // Goes through Level or Level2 rather than writing the channel, so that rounding,
            // notifications, command refresh and the level lock all run.
            if (!CanMoveLevel(dirSteps, channel))
            {
                return;
            }

            ISignalChannel signalChannel = m_audiometer.Channels[channel];
            int newLevel = RoundLevel(signalChannel.Level + dirSteps*LevelUnits, signalChannel);
            if (channel == 0)
            {
                Level = newLevel;
            }
            else
            {
                Level2 = newLevel;
            }
        }

        /// <summary>
        /// Convert double value to int.
        /// </summary>
        /// <param name="level"></param>
        protected int ToIntLevel(double level)
        {
            // Rounds halves away from zero, so 2.5 becomes 3 and -2.5 becomes -3.
            return (int)Math.Round(level, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Round value to 2db/5db/10db steps.
        /// </summary>
        /// <param name="dbValue">value</param>
        /// <param name="min">Min value, inclusive</param>
        /// <param name="max">Max value, inclusive</param>
        /// <param name="units">Level steps, units</param>
        protected virtual int RoundLevel(double dbValue, double min = double.MinValue, double max = double.MaxValue, int? units = null)
        {
            // Without an explicit step size, the current LevelUnits setting applies.
            units ??= LevelUnits;

            int d = (int)Math.Round(dbValue, MidpointRounding.AwayFromZero);

            // Clamping happens before snapping, so the snap works on the clamped value.
            if (d < min)
            {
                d = (int)min;
            }
            else if (d > max)
            {
                d = (int)max;
            }

            // Snaps to the nearest multiple of units, with halfway values going up. With units 5,
            // 37 (remainder 2) becomes 35 and 38 (remainder 3) becomes 40. With units 2, 41 has
            // remainder 1, which is not below 1.0, so it becomes 42.
            int r = d % units.Value;
            if (r != 0)
            {
                if (r < units.Value/2.0)
                {
                    d -= r;
                }
                else
                {
                    d = d - r + units.Value;
                }
            }

            return d;
        }

        protected int RoundLevel(double dbValue, ISignalChannel channel, int? units = null)
        {
            // A null channel means the signal channel; the limits are that channel's minimum and
            // its GetMaxLevel.
            channel ??= SignalChannel;
            return RoundLevel(dbValue, channel.MinLevel, GetMaxLevel(channel), units);
        }

        protected int RoundLevel(double dbValue, int channel, int? units = null)
        {
            // Looks the channel up by index, so an audiometer must be present and the index must
            // exist.
            return RoundLevel(dbValue, m_audiometer.Channels[channel], units);
        }
        
        /// <summary>
        /// Rounds to the closest (on a log scale) frequency from transducer calibrated frequencies list.
        /// </summary>
        /// <param name="dblValue">Frequency.</param>
        /// <returns></returns>
        protected int RoundFrequency(double dblValue)
        {
            // Rounds to whole hertz before clamping and the nearest-frequency search.
            int iRes = (int)Math.Round(dblValue);

            // Uses the frequencies calibrated for the current transducer, earside and signal type;
            // without a transducer or a calibration, the full standard frequency list applies.
            IList<int> Freqs = Transducer?.Calibration?.GetCalibratedFrequencies(Earside, SignalType);
            if (Freqs == null)
            {
                Freqs = AudConstants.AllFrequencies;
            }

            // Clamps the request to 125 to 20000 before searching, so out-of-range input lands on
            // the lowest or highest listed frequency.
            if (iRes < 125)
            {
                iRes = 125;
            }

            if (iRes > 20000)
            {
                iRes = 20000;
            }

            // Compares distances on a log10 scale, so 700 picks 750 over 500: log10 700 ≈ 2.845,
            // log10 750 ≈ 2.875 and log10 500 ≈ 2.699. Strict less-than lets the earlier entry win
            // an exact tie, and an empty list returns 0.
            int ires = 0;
            double Diff = double.MaxValue;
            double Fx = Math.Log10(iRes);
            foreach (int Frequency in Freqs)
            {
                double dDiff = Math.Abs(Fx - Math.Log10(Frequency));
                if (dDiff < Diff)
                {
                    Diff = dDiff;
                    ires = Frequency;
                }
            }

            return ires;
        }
        #endregion Level control
        #region Activation and deactivation
        /// <summary>
        /// Called by IModuleController.SelectedModule to notify if the module is deselected/selected.
        /// </summary>
        /// <param name="activate">True to activate, False to deactivate.</param>
        public virtual void OnModuleActivation(bool activate)
        {
        }

        public override void Activate(bool loadDefault = true)
        {
            // Returns at once when already active, so a repeated call cannot add a second set of
            // subscriptions.
            if (IsActive) return;

            #region Communication
            // Gets the audiometer only once and reuses it on later activations.
            m_audiometer ??= m_audViewModel.Hardware.Device.GetInterface<IAudiometer>();
            #endregion
            #region Setting up viewmodels and channels
            if (loadDefault)
            {
                // A default activation forces a single test ear through the earside controller.
                m_audViewModel.EarsideController.MakeSingleEarside();
            }

            if (OutputsViewModel != null)
            {
                // The outputs view model is subscribed here because its setter subscribes only
                // while active. UpdateOutputViewModels then enables or disables masking outputs
                // for the current signal output.
                OutputsViewModel.PropertyChanged += OnOutputsViewModelPropertyChanged;
                UpdateOutputViewModels();
            }

            if (MaskingOutputsViewModel != null)
            {
                MaskingOutputsViewModel.PropertyChanged += OnMaskingOutputsViewModelPropertyChanged;
            }

            if (m_maskingSignalsViewModel != null)
            {
                m_maskingSignalsViewModel.PropertyChanged += OnMaskingSignalsViewModelPropertyChanged;
            }

            if (m_audiometer != null)
            {
                // Starts with air conduction off and pushes the current audio mode. When
                // NegotiateSignals reports a change to the signal list, the bound list is
                // notified.
                m_audiometer.Mode = AudiometerMode.AcOff;
                m_audiometer.AudioMode = AudioMode;
                if (m_audiometer.NegotiateSignals(AvailableSignalTypes))
                {
                    OnPropertyChanged("AvailableSignalTypes");
                }

                if (!IsSpeechAudiometry)
                {
                    // Skipped for speech audiometry; other tests take the broadband EQ setting
                    // derived from the general settings.
                    m_audiometer.SpeechEqType = BroadbandEqType;
                }
                SignalChannel.PropertyChanged += OnMainChannelPropertyChanged;
                if(IsMaskingSupported)
                {
                    // Outside binaural mode, channel 1 carries masking and is capped at an SPL
                    // limit of 115. In binaural mode it carries the test signal, so the cap is
                    // removed; IsLevelBinaural keeps this in step.
                    MaskingChannel.MaxSplLimit = IsLevelBinaural ? null : 115;
                }
                 
                // The masking channel handler is attached only when a separate channel is in use;
                // Deactivate detaches it under the same condition.
                if (HaveMaskingChannel)
                {
                    MaskingChannel.PropertyChanged += OnMaskingChannelPropertyChanged;
                }
            }
            #endregion Setting up viewmodels and channels

            // Removing before adding keeps exactly one subscription even if a Deactivate was
            // skipped.
            m_moduleController.Sessions.CollectionChanged -= OnSessionsCollectionChanged;
            m_moduleController.Sessions.CollectionChanged += OnSessionsCollectionChanged;

            // The override is read once per activation, so holding Ctrl+Alt later has no effect
            // until the test is activated again.
            m_isTestActionEnabledOverride = KeyboardHelper.IsCtrlAltDown || Hardware.Device.IsDemoMode;
            OnPropertyChanged("IsTestActionEnabled");
            OnPropertyChanged("StartStopActionEnabled");

            m_audSettings.GeneralAudSettings.PropertyChanged += OnGeneralAudSettingsPropertyChanged;
            m_audSettings.GeneralSpeechSettings.PropertyChanged += OnGeneralSpeechSettingsPropertyChanged;

            base.Activate(loadDefault);
            OnPropertyChanged("Transducer");

            // A module started with a "calibrate" parameter skips the calibration and maintenance
            // prompts below.
            bool isPlaylistTest = false;
            var parameters = m_moduleController.SelectedModule.Parameters;
            if (parameters != null)
            {
                // The parameters are a single command line ("calibrate Aud") or a list of them.
                foreach (string s in parameters as IEnumerable<string> ?? new[] { parameters as string })
                {
                    if (string.IsNullOrEmpty(s))
                        continue;
                    if (s.IndexOf("calibrate", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        isPlaylistTest = true;
                        break;
                    }
                }
            }

            if (!isPlaylistTest)
            {
                // Queued on the dispatcher with BeginInvoke, so the calibration check and
                // maintenance run after the current activation work has returned.
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                {
                    m_audViewModel.CheckCalibration(m_outputsViewModel?.Transducer);
                    m_audViewModel.MaintenanceTesting();
                }));
            }

            if (PatientResponse != null)
            {
                PatientResponse.PropertyChanged += OnPatientResponsePropertyChanged;
            }

            // Loads the displayed data with no particular session named.
            UpdateDataSet(null);
        }

        public override void Deactivate(bool resetTest)
        {
            // The timer is stopped and dropped, so a pending delayed presentation cannot fire
            // after deactivation.
            m_delayedTestTimer?.Stop();
            m_delayedTestTimer = null;

            // Stops both channels before the channel handlers are detached, so the final
            // notifications still reach this object.
            IsSignalPresented = false;
            IsMaskingPresented = false;

            if (PatientResponse != null)
            {
                PatientResponse.PropertyChanged -= OnPatientResponsePropertyChanged;
            }                        

            // Activate subscribed only when an audiometer existed.
            if (m_audiometer != null)
            {
                SignalChannel.PropertyChanged -= OnMainChannelPropertyChanged;
            }
            if (m_audiometer != null && HaveMaskingChannel)
            {
                MaskingChannel.PropertyChanged -= OnMaskingChannelPropertyChanged;
            }
            if (OutputsViewModel != null)
            {
                OutputsViewModel.PropertyChanged -= OnOutputsViewModelPropertyChanged;
            }
            if (MaskingOutputsViewModel != null)
            {
                MaskingOutputsViewModel.PropertyChanged -= OnMaskingOutputsViewModelPropertyChanged;
            }
            if (m_maskingSignalsViewModel != null)
            {
                m_maskingSignalsViewModel.PropertyChanged -= OnMaskingSignalsViewModelPropertyChanged;
            }
            if (m_audiometer != null && IsMaskingSupported)
            {
                // Removes the masking SPL cap that Activate set, so other users of the audiometer
                // start without it.
                MaskingChannel.MaxSplLimit = null;
            }

            m_moduleController.Sessions.CollectionChanged -= OnSessionsCollectionChanged;

            m_audSettings.GeneralAudSettings.PropertyChanged -= OnGeneralAudSettingsPropertyChanged;
            m_audSettings.GeneralSpeechSettings.PropertyChanged -= OnGeneralSpeechSettingsPropertyChanged;
            // Re-enables Both, which UpdateOutputType may have disabled for a monophonic output.
            EarsideController.IsBothDisabled = false;
            base.Deactivate(resetTest);
        }

        /// <summary>
        /// Sets PulseOnTime and PulseOffTime to the current values.
        /// </summary>
        protected virtual void SetPulseTiming()
        {
            // Both pulse times are pushed inside one SuspendUpdate scope. The settings handler
            // calls this for either change only after an audiometer exists.
            using (new SuspendUpdate(m_audiometer))
            {
                m_audiometer.PulseOnTime = AudiometryGeneralSettings.PulseOnTime;
                m_audiometer.PulseOffTime = AudiometryGeneralSettings.PulseOffTime;
            }
        }

        protected virtual void SetDefaultLevels() { }
        #endregion Activation and deactivation

        #region Testing and stimulus presentation
        /// <summary>
        /// Returns if "Test" action is enabled. Disabled if no Transducer is selected.
        /// </summary>
        public virtual bool IsTestActionEnabled
        {
            get
            {
                // A simulated device always disables testing. Otherwise the calibrated state of
                // the current transducer decides, unless the Ctrl+Alt or demo-mode override is
                // set.
                return !Hardware.Device.IsSimulated && (m_audViewModel.IsCalibrated(Transducer) || m_isTestActionEnabledOverride);
            }
        }

        /// <summary>
        /// Enables/disables the test.
        /// </summary>
        protected virtual void Test(bool start) { }

        /// <summary>
        /// Returns if "Masking" action is enabled.
        /// Masking is disabled if no Transducer is selected or
        /// the masking output is monophonic and the same as the signal output.
        /// </summary>
        public virtual bool IsMaskingActionEnabled
        {
            get
            {
                // For example, masking on the same monophonic output as the signal is disabled; a
                // stereo output, or a different output type, keeps masking available.
                return IsTestActionEnabled && IsMaskingSupported &&
                       (!MaskingOutputType.IsMonophonic() || OutputType != MaskingOutputType);
            }
        }

        /// <summary>
        /// Returns false if "start/stop" action is disabled.
        /// </summary>
        public virtual bool StartStopActionEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Starts or stops a test sequence.
        /// </summary>
        /// <param name="test">True If the test is starting</param>
        protected virtual void StartStop(bool test) { }

        /// <summary>
        /// Checks if curve can be deleted.
        /// </summary>
        /// <param name="curve">Curve data.</param>
        protected virtual bool CanDeleteCurve(IBaseAudiometryCurveData curve)
        {
            // Holding Shift deletes without asking. Otherwise a Yes/No box names the curve's
            // earside and transducer type, and its answer is returned.
            return KeyboardHelper.IsShiftDown ||
                   SuiteProps.QuestionMessageBox($"{Resources.DeleteCurve}: {curve.Earside} " +
                                                 $"{curve.TransducerData?.Transducer?.Type}" +
                                                 $"\n\n{Resources.Continue_Question}", null, MessageBoxButton.YesNo);
        }

        /// <summary>
        /// Deletes curveData.
        /// </summary>
        /// <param name="curveData">Curve data.</param>
        protected virtual bool DeleteCurve(IBaseAudiometryCurveData curveData)
        {
            return false;
        }

        /// <summary>
        /// Overidden in derived classes. Returns false.
        /// </summary>
        protected virtual bool CanDeletePoint()
        {
            return false;
        }

        protected virtual bool DeletePoint()
        {
            return false;
        }
        
        protected virtual bool CanDeletePoint(Point point)
        {
            return false;
        }
        
        /// <summary>
        /// Overidden in derived classes. Returns false.
        /// </summary>
        protected virtual bool DeletePoint(Point point)
        {
            return false;
        }
        #endregion Testing and stimulus presentation

        #region Presentation and output channels
        /// <summary>
        /// Exposes EarsideController.
        /// </summary>
        public override IEarsideController EarsideController
        {
            get { return m_audViewModel.EarsideController; }
        }

        /// <summary>
        /// Defines which side the signal channel works on.
        /// </summary>
        public virtual Earside SignalChannelSide
        {
            get { return m_signalChannelSide; }
            set { SetProperty(value, ref m_signalChannelSide); }
        }

        public virtual AudioMode AudioMode
        {
            get { return m_audioMode; }
            set
            {
                // The audiometer gets the new mode only when it exists; otherwise Activate pushes
                // it later. IsSPL and IsHL are derived from the same field, so both are notified.
                if (SetProperty(value, ref m_audioMode))
                {
                    if (m_audiometer != null)
                    {
                        m_audiometer.AudioMode = AudioMode;
                    }
                    OnPropertyChanged("IsSPL");
                    OnPropertyChanged("IsHL");
                    OnAudioModeChanged();
                }
            }
        }

        protected virtual void OnAudioModeChanged()
        {
        }

        /// <summary>
        /// True if AudioMode is HL
        /// </summary>
        public bool IsHL => m_audioMode == AudioMode.HL;

        /// <summary>
        /// True if AudioMode is SPL
        /// </summary>
        public bool IsSPL => m_audioMode == AudioMode.SPL;

        /// <summary>
        /// Is level for channel 1 applicable to this test?
        /// </summary>
        public virtual bool ShowLevel
        {
            get { return true; }
        }

        /// <summary>
        /// Is level2 for test channel 2 applicable to this test?
        /// </summary>
        public virtual bool ShowLevel2
        {
            get { return IsLevel2Supported; }
        }

        /// <summary>
        /// Is level2 for test channel 2 applicable to this test?
        /// </summary>
        public virtual bool IsLevel2Supported
        {
            get { return IsMaskingSupported; }
        }

        /// <summary>
        /// True if level control is disabled and False if it is enabled.
        /// </summary>
        public virtual bool IsLevelDisabled
        {
            get { return m_isLevelDisabled; }
            set
            {
                // IsLevel2Disabled reads the same flag, so bindings on channel 2 are told it
                // changed too.
                if (SetProperty(value, ref m_isLevelDisabled))
                {
                    OnPropertyChanged("IsLevel2Disabled");
                }
            }
        }

        /// <summary>
        /// IsLevelDisabled for control of channel 2.
        /// </summary>
        public virtual bool IsLevel2Disabled
        {
            // Reads the shared flag; writes to it are ignored.
            get { return m_isLevelDisabled; }
            set { }
        }

        /// <summary>
        /// True if level control controls channel 1 and 2 levels together.
        /// </summary>
        public virtual bool IsLevelBinaural
        {
            get { return m_isLevelBinaural; }
            set
            {
                // Binaural level mode makes channel 1 carry the test signal beside channel 0
                // instead of masking noise.
                if (value == m_isLevelBinaural)
                {
                    return;
                }

                m_isLevelBinaural = value;

                using (new SuspendUpdate(m_audiometer))
                {
                    // Removes the masking SPL cap in binaural mode and restores the 115 cap when
                    // leaving it, matching Activate.
                    MaskingChannel.MaxSplLimit = IsLevelBinaural ? null : 115;
                    // Channel 1 takes the test signal type in binaural mode and the stored masking
                    // noise type otherwise.
                    MaskingChannel.SignalType = m_isLevelBinaural ? SignalType : m_maskingSignalType;
                    // Channel 1 stays on if it now follows a presented signal, or if masking was
                    // switched on independently.
                    MaskingChannel.IsSignalPresented = (m_isLevelBinaural && m_isSignalPresented) || m_isMaskingPresented;

                    if (m_isLevelBinaural == false)
                    {
                        if ((m_signalChannelSide == Earside.Both) || (m_signalChannelSide == Earside.Both))
                        {
                            // Only left can be enabled in monaural mode
                            SignalChannelSide = Earside.Left;
                        }
                    }
                }
                OnPropertyChanged("IsLevelBinaural");
            }
        }

        /// <summary>
        /// True if binaural noise masking is selected.
        /// Valid only if IsLevelBinaural is true.
        /// </summary>
        public bool IsBinauralMasking
        {
            get { return m_isBinauralMasking; }
            set { SetProperty(value, ref m_isBinauralMasking); }
        }

        /// <summary>
        /// Is there a separate channel for masking?
        /// </summary>
        public virtual bool IsMaskingSupported
        {
            get { return m_audViewModel.IsMaskingSupported; }
        }

        /// <summary>
        /// Shows or sets if masking should be presented to the right, left ear, or both.
        /// </summary>
        public virtual Earside MaskingEarside
        {
            get { return m_maskingEarside; }
            set
            {
                // Equal values are ignored, so the remembered choices are not overwritten.
                if (value == m_maskingEarside)
                {
                    return;
                }

                m_maskingEarside = value;

                // Stores the choice against the current kind of test ear, so switching between a
                // binaural and a single ear restores each one's last masking ear.
                if (Earside.IsBinaural())
                {
                    m_lastMaskingEarsideBoth = m_maskingEarside;
                }
                else
                {
                    m_lastMaskingEarsideSingle = m_maskingEarside;
                }
                // Reroutes channel 1 before notifying, so bindings see the new routing in place.
                UpdateMaskingChannel();
                OnPropertyChanged("MaskingEarside");
            }
        }

        public SignalsViewModel SignalsViewModel => m_signalsViewModel;

        /// <summary>
        /// Returns list of AvailableSignalTypes.
        /// </summary>
        public IList<SignalType> AvailableSignalTypes
        {
            get { return m_signalsViewModel.AvailableSignalTypes; }
        }

        /// <summary>
        /// Gets or sets type of signal to present.
        /// </summary>
        public SignalType SignalType
        {
            get { return m_signalsViewModel.SignalType; }
            set
            {
                // The value is stored in the signals view model; its own change notification
                // reaches OnSignalsViewModelPropertyChanged, which pushes the type to the hardware
                // while active. OnSignalTypeChanged runs only on a real change.
                if(SetProperty(value, SignalType,  () => m_signalsViewModel.SignalType = value))
                    OnSignalTypeChanged();
            }
        }

        protected virtual void OnSignalTypeChanged()
        {
        }

        /// <summary>
        /// Signal type for masking channel.
        /// Returns default Signal Type if IsLevelBinaural is true.
        /// </summary>
        public virtual SignalType MaskingSignalType
        {
            get { return m_maskingSignalType; }
            set
            {
                if (m_maskingSignalType == value)
                {
                    return;
                }

                m_maskingSignalType = value;
                // In binaural mode the hardware keeps the test signal type; the stored noise type
                // is applied when binaural mode is left.
                if (IsLevelBinaural == false)
                {
                    MaskingChannel.SignalType = value;
                }
                OnPropertyChanged("MaskingSignalType");
            }
        }

        /// <summary>
        /// Earside for the signal channel.
        /// </summary>
        protected virtual Earside EffectiveSignalEarside
        {
            // In binaural mode channel 0 is fixed to the left ear, and EffectiveMaskingEarside
            // puts channel 1 on the right.
            get { return IsLevelBinaural ? Earside.Left : Earside; }
        }

        /// <summary>
        /// Signal type for channel 2.
        /// Returns MaskingSignalType if IsLevelBinaural is false.
        /// </summary>
        protected SignalType EffectiveMaskingSignalType => !IsLevelBinaural ? MaskingSignalType : SignalType;

        /// <summary>
        /// Which ear to mask.
        /// Overriden in derived classes as needed.
        /// </summary>
        protected virtual Earside EffectiveMaskingEarside
        {
            get
            {
                if (IsLevelBinaural)
                {
                    return Earside.Right;
                }

                // Resolves relative choices against the current test ear: with test ear Left,
                // Opposite gives Right and Same gives Left. Any other value passes through.
                return MaskingEarside switch
                       {
                           Earside.Left => Earside.Left,
                           Earside.Right => Earside.Right,
                           Earside.Opposite => Earside.Opposite(),
                           Earside.Same => Earside,
                           _ => MaskingEarside
                       };
            }
        }

        /// <summary>
        /// Determines if tone is presented to the patient.
        /// </summary>
        public virtual bool IsSignalPresented
        {
            get { return m_isSignalPresented; }
            set
            {
                // Ignored while testing is disabled, so neither the timer nor the flag changes.
                if (IsTestActionEnabled == false)
                {
                    return;
                }

                // Every write stops a pending delayed presentation, even one that matches the
                // current state, so a manual press overrides the timer.
                m_delayedTestTimer?.Stop();
                if (value == m_isSignalPresented)
                {
                    return;
                }
                // Not in binaural mode - mask ear will be controlled with IsMaskingPresented
                m_isSignalPresented = value;
                PresentSignal(value);

                if (m_isSignalPresented == false)
                {
                    // For aborted pulse tests cancel delayed auto repeat
                    if (m_delayedTestTimer != null)
                    {
                        // A cleared Tag means CancelDelayedSignal will not stop the signal again
                        // on behalf of the timer.
                        m_delayedTestTimer.Tag = false;
                    }
                }
                OnPropertyChanged("IsSignalPresented");
            }
        }

        /// <summary>
        /// Presents signal on the signal channel.
        /// </summary>
        protected virtual void PresentSignal(bool value)
        {
            // Channel 0 always follows the value; channel 1 follows only in binaural mode.
            SignalChannel.IsSignalPresented = value;
            if (IsLevelBinaural)
            {
                // In binaural mode the mask ear output will follow signal ear output
                MaskingChannel.IsSignalPresented = value;
            }
        }

        /// <summary>
        /// Shows if the sound is being played.
        /// </summary>
        public virtual bool IsSoundAudible
        {
            // False without an audiometer; otherwise it mirrors the channel's own audible state.
            get { return m_audiometer != null && SignalChannel.IsSoundAudible; }
        }

        /// <summary>
        /// Shows if the masking sound is being played.
        /// </summary>
        public virtual bool IsMaskingAudible
        {
            get { return m_audiometer != null && MaskingChannel.IsSoundAudible; }
        }

        /// <summary>
        /// Determines if masking tone is presented to the patient.
        /// </summary>
        public virtual bool IsMaskingPresented
        {
            get { return m_isMaskingPresented; }
            set
            {
                // Turning masking on is refused while testing is disabled, but turning it off is
                // always allowed.
                if (value && !IsTestActionEnabled)
                {
                    value = false;
                }

                if (m_isMaskingPresented == value)
                {
                    return;
                }

                m_isMaskingPresented = value;

                // The channel handler later sees the same value and leaves the flag alone.
                // IsLevelBinaural is notified as well because bindings may depend on masking
                // state.
                MaskingChannel.IsSignalPresented = value;
                OnPropertyChanged("IsMaskingPresented");
                OnPropertyChanged("IsLevelBinaural");
            }
        }
        #endregion Presentation and output channels

        #region Generic properties
        /// <summary>
        /// Refreshes either channel 2's commands or channel 0's four level commands. The warning
        /// indicator is refreshed in both cases because it depends on both levels.
        /// </summary>
        void OnLevelUpdated(bool channel2 = false)
        {
            if (channel2)
            {
                Level2DownCommand.Update();
                Level2UpCommand.Update();
            }
            else
            {
                LevelUpCommand.Update();
                LevelDownCommand.Update();
                TestLevelUpCommand.Update();
                TestLevelDownCommand.Update();
            }
            OnPropertyChanged("IsWarningLevel");
        }

        /// <summary>
        /// Indicates whether running test is active
        /// </summary>
        public virtual bool IsRunning
        {
            get { return m_isRunning; }
            set
            {
                // Level controls are disabled for as long as a test sequence runs.
                if (SetProperty(value, ref m_isRunning))
                {
                    IsLevelDisabled = m_isRunning;
                }
            }
        }

        /// <summary>
        /// True if either level reaches the high level warning limit.
        /// </summary>
        public bool IsWarningLevel
        {
            get
            {
                // With a limit of 100, either level at 100 or above shows the warning, so a
                // masking level alone can raise it.
                int HighLevelWarningLimit = m_audSettings.GeneralAudSettings.HighLevelWarningLimit;
                return ((Level >= HighLevelWarningLimit) || (Level2 >= HighLevelWarningLimit));
            }
        }

        /// <summary>
        /// Gets or sets stimulus frequency (Hz).
        /// </summary>
        public virtual int Frequency
        {
            // Tests without a frequency report 0 and ignore writes.
            get { return 0; }
            set { }
        }

        public virtual bool IsLevelContextMenuVisible
        {
            get { return m_isLevelContextMenuVisible; }
            set { SetProperty(value, ref m_isLevelContextMenuVisible); }
        }

        protected OutputType OutputType
        {
            // Needs a selected signal output; unlike Transducer, this getter does no null checks.
            get { return m_outputsViewModel.SelectedOutputViewModel.OutputType; }
        }

        protected OutputType MaskingOutputType
        {
            // Evaluates to 0 when no masking outputs exist.
            get { return m_maskingOutputsViewModel?.SelectedOutputViewModel.OutputType ?? 0; }
        }

        /// <summary>
        /// Exposes transducer.
        /// </summary>
        public ITransducer Transducer
        {
            get { return m_outputsViewModel?.SelectedOutputViewModel?.Transducer; }
        }

        /// <summary>
        /// Exposes transducers.
        /// </summary>
        public IList<ITransducer> Transducers
        {
            get { return m_audViewModel.AudCore.TransducerManager.Transducers; }
        }

        /// <summary>
        /// The patient response button of the test (null while the test shows none). A test takes
        /// its audiometer's button when it activates; where the module wraps that button in its
        /// soft response (which the on-screen button and the instruction keys push too), the test
        /// gets the module's one.
        /// </summary>
        protected IPatientResponse m_patientResponse;

        public IPatientResponse PatientResponse
        {
            get => m_patientResponse;
            // A null value clears the button. Any other value is replaced by the module's soft
            // response when one exists, so the on-screen button and keys drive the same object.
            protected set => SetProperty(value == null ? null : m_audViewModel.PatientResponse ?? value, ref m_patientResponse);
        }

        /// <summary>
        /// Called when the PatientResponse button state changed.
        /// </summary>
        /// <param name="isPushed">True if a button is pushed</param>
        protected virtual void OnPatientResponse(bool isPushed)
        {
        }

        /// <summary>
        /// True if soft key is active when the tone interrupts the test stimulus.
        /// </summary>
        public virtual bool IsReversedInterrupt => false;

        public virtual Action<bool, object> TestAction
        {
            // Ignores its second argument and maps pressed or released to Test(true) or
            // Test(false).
            get { return (t, o) => Test(t); }
        }

        public virtual Action<bool, object> TestLevelAction
        {
            get
            {
                return (test, o) =>
                {
                    // With reversed interrupt and a presented signal, any press or release just
                    // cancels the delayed signal. Otherwise a press schedules a presentation
                    // without moving the level, and a release cancels it.
                    if (IsReversedInterrupt && IsSignalPresented)
                    {
                        CancelDelayedSignal();
                    }
                    else
                    {
                        if (test)
                        {
                            SetDelayedTest(0);
                        }
                        else
                        {
                            CancelDelayedSignal();
                        }
                    }
                };
            }
        }

        public virtual Action<bool, object> StartStopAction
        {
            get { return (b, o) => StartStop(b); }
        }

        public OutputsViewModel OutputsViewModel
        {
            get { return m_outputsViewModel; }
            set
            {
                // The old view model is always unsubscribed. The new one is subscribed only while
                // active, because Activate does the subscribing otherwise and would subscribe it a
                // second time.
                if (value == m_outputsViewModel)
                {
                    return;
                }

                if (m_outputsViewModel != null)
                {
                    m_outputsViewModel.PropertyChanged -= OnOutputsViewModelPropertyChanged;
                }
                m_outputsViewModel = value;
                if (m_outputsViewModel != null && m_isActive)
                {
                    m_outputsViewModel.PropertyChanged += OnOutputsViewModelPropertyChanged;
                }
                OnPropertyChanged("OutputsViewModel");
                // The transducer comes from the selected output, so it may have changed too.
                OnPropertyChanged("Transducer");
            }
        }

        public OutputsViewModel MaskingOutputsViewModel
        {
            get { return m_maskingOutputsViewModel; }
            set
            {
                // Follows the same subscription rule as OutputsViewModel, for the masking outputs.
                if (value == m_maskingOutputsViewModel)
                {
                    return;
                }

                if (m_maskingOutputsViewModel != null)
                {
                    m_maskingOutputsViewModel.PropertyChanged -= OnMaskingOutputsViewModelPropertyChanged;
                }
                m_maskingOutputsViewModel = value;
                if (m_maskingOutputsViewModel != null && m_isActive)
                {
                    m_maskingOutputsViewModel.PropertyChanged += OnMaskingOutputsViewModelPropertyChanged;
                }
                OnPropertyChanged("MaskingOutputsViewModel");
            }
        }

        /// <summary>
        /// True if masking level should be locked with the signal level by default.
        /// </summary>
        protected virtual bool AutoLockMaskingLevel
        {
            // Tests that want masking to lock levels automatically override this to return true.
            get { return false; }
        }

        /// <summary>
        /// Locks or unlocks the masking level.
        /// </summary>
        /// <param name="value">True to lock level. False to unlock.</param>
        protected void AutoLockLevels(bool value)
        {
            // Locking goes through IsLevelLocked, so the offset is captured and automatic locking
            // stays armed. Unlocking bypasses the setter, so m_autoLockLevel stays set and the
            // next masking start locks again.
            if (value)
            {
                IsLevelLocked = true;
                return;
            }

            if (m_isLevelLocked == value)
            {
                return;
            }

            m_isLevelLocked = value;
            OnPropertyChanged("IsLevelLocked");
        }

        /// <summary>
        /// Gets or sets level lock status.
        /// </summary>
        public bool IsLevelLocked
        {
            get { return m_isLevelLocked; }
            set
            {
                // Capturing the offset at lock time fixes the distance that MoveLockedLevel keeps.
                // A manual unlock also disarms automatic locking.
                if (value == m_isLevelLocked)
                {
                    return;
                }
                m_isLevelLocked = value;
                SyncLockedLevel();
                OnPropertyChanged("IsLevelLocked");
                m_autoLockLevel = m_isLevelLocked && AutoLockMaskingLevel;
            }
        }

        protected void MoveLockedLevel()
        {
            // Keeps channel 1 at a fixed distance below channel 0. With offset 20, a Level of 70
            // asks for 50. The offset is saved and restored because the Level2 setter recomputes
            // it, and a clamped Level2 would otherwise change it.
            if (IsLevelLocked && ShowLevel2)
            {
                int d = m_levelDifference;
                Level2 = ToIntLevel(Level - m_levelDifference);
                m_levelDifference = d;
            }
        }

        /// <summary>
        /// Calculates level difference between main and masking channels
        /// </summary>
        protected void SyncLockedLevel()
        {
            // Level2 above Level gives a negative offset, which MoveLockedLevel keeps as well.
            if (IsLevelLocked)
            {
                m_levelDifference = Level - Level2;
            }
        }

        /// <summary>
        /// If true, the pulse controls appear in the Start/Stop panel.
        /// Overriden in derived classes as needed.
        /// </summary>
        protected virtual bool IsPulseSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets available pultype.
        /// </summary>
        public virtual PulseType PulseType
        {
            get { return m_pulseType; }
            set
            {
                // Tests without pulse support are held at Continuous whatever is requested.
                if(!IsPulseSupported) value = PulseType.Continuous;
                if (m_pulseType == value)
                    return;
                m_pulseType = value;
                // The channel gets the new type; its PulseType notification then finds the field
                // already equal.
                SignalChannel.PulseType = value;
                OnPropertyChanged("PulseType");
            }
        }

        public virtual bool UseDualPlot
        {
            get { return AudiometryViewSettings.UseDualPlot; }
            set
            {
                // Stored in the view settings, whose change handler notifies this property, so a
                // change made elsewhere is also reflected here.
                SetProperty(value, UseDualPlot, () => AudiometryViewSettings.UseDualPlot = value);
            }
        }

        #region Side Panel
        public override IList<ISidePanel> SidePanels
        {
            get
            {
                // Side panels are created on first read; an empty list means they have not been
                // built yet.
                if (m_sidePanels.Count == 0)
                {
                    CreateSidePanels();
                }
                return m_sidePanels;
            }
        }
        #endregion Side Panel

        public bool IsAided
        {
            get => m_isAided;
            // Writes are coerced to false while aiding is not allowed.
            set => SetProperty(m_isAidedAllowed ? value : false, ref m_isAided);
        }

        public bool IsAidedAllowed
        {
            get => m_isAidedAllowed;
            set
            {
                // Withdrawing permission also clears the aided flag.
                if (SetProperty(value, ref m_isAidedAllowed) && !m_isAidedAllowed)
                {
                    IsAided = false;
                }
            }
        }

        /// <summary>
        /// Creates masking signals view model
        /// </summary>
        /// <param name="signalType">Custom signal type</param>
        /// <param name="signalTypes">List of available signal types</param>
        protected void CreateMaskingSignalsViewModel(CustomSignalType signalType, IList<SignalType> signalTypes = null)
        {
            // An explicit list is used as given, whatever the custom signal type.
            if (signalTypes == null)
            {
                // Only ToneMasking and SpeechMasking have default lists. Any other type, without an explicit
                // list, leaves the masking signals view model unchanged.
                if (signalType == CustomSignalType.ToneMasking)
                {
                    signalTypes = new List<SignalType>(4)
                    {
                        SignalType.NarrowbandMasking,
                        SignalType.WhiteNoise,
                        SignalType.SpeechNoise,
                        SignalType.PinkNoise
                    };
                }
                else if (signalType == CustomSignalType.SpeechMasking)
                {
                    signalTypes = new List<SignalType>(3)
                    {
                        SignalType.WhiteNoise,
                        SignalType.SpeechNoise,
                        SignalType.PinkNoise
                    };
                }
                else
                {
                    return;
                }
            }
            m_maskingSignalsViewModel = new MaskingSignalsViewModel(signalTypes,
                m_audViewModel.AudCore.CustomSignalManager, signalType);

            // A Wave or CD test signal gets an empty input-based masking entry matching that
            // signal type; any other signal type removes such an entry.
            if (SignalType == SignalType.Wave || SignalType == SignalType.Cd)
            {
                // Add empty input based signal
                m_maskingSignalsViewModel.InputBasedMaskingSignal = new MaskingSignalViewModel(SignalType);
            }
            else
            {
                m_maskingSignalsViewModel.InputBasedMaskingSignal = null;
            }
        }

        private void OnMaskingSignalsViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Goes through the MaskingSignalType setter so that the hardware changes when not in
            // binaural mode.
            if (e.PropertyName == nameof(MaskingSignalsViewModel.SignalType))
            {
                MaskingSignalType = m_maskingSignalsViewModel.SignalType;
            }
        }

        public MaskingSignalsViewModel MaskingSignalsViewModel => m_maskingSignalsViewModel;
        #endregion
        #region Audiometry settings

        /// <summary>
        /// Refreshes the bounds of both channels. Command can-execute states are refreshed only on
        /// request, because the channel handlers refresh them separately.
        /// </summary>
        void UpdateMaxLevels(bool updateCommand = false)
        {
            OnPropertyChanged("MinLevel");
            OnPropertyChanged("MaxLevel");
            OnPropertyChanged("MinLevel2");
            OnPropertyChanged("MaxLevel2");
            if (updateCommand)
            {
                LevelUpCommand.Update();
                TestLevelUpCommand.Update();
                LevelDownCommand.Update();
                TestLevelDownCommand.Update();
                Level2UpCommand.Update();
                Level2DownCommand.Update();
            }
        }

        void OnAudiometryGeneralSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Ignored until an audiometer exists, since every case writes to it or reads its
            // channels through the bounds.
            if (m_audiometer == null)
                return;
            switch (args.PropertyName)
            {
                case "PulseOnTime":
                case "PulseOffTime":
                    SetPulseTiming();
                    break;

                case "WarbleModulationFrequency":
                    m_audiometer.WarbleModulationFrequency = AudiometryGeneralSettings.WarbleModulationFrequency;
                    break;

                case "WarbleDeviationPercent":
                    m_audiometer.WarbleDeviationPercent = AudiometryGeneralSettings.WarbleDeviationPercent;
                    break;

                // A new step size changes the snapped bounds, so they are notified together with
                // LevelUnits.
                case "LevelUnits":
                    OnPropertyChanged("LevelUnits");
                    UpdateMaxLevels();
                    break;
            }
        }

        void OnAudiometryViewSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "UseDualPlot")
            {
                OnPropertyChanged("UseDualPlot");
            }
        }

        /// <summary>
        /// Switches hardware EQ filter when one of Single-pass Spectral/Phoneme balanced filters is selected.
        /// </summary>
        protected virtual SpeechEqType BroadbandEqType => m_audSettings.GeneralAudSettings.BroadbandEqEnabled &&
                m_audSettings.GeneralSpeechSettings.SpeechEqType.IsEnabled()
            ? SpeechEqType.Broadband
            : SpeechEqType.NotEligible;

        private void OnGeneralAudSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Speech audiometry is excluded here just as in Activate.
            if (args.PropertyName == nameof(GeneralAudSettings.BroadbandEqEnabled) && (IsSpeechAudiometry == false) &&
                m_audiometer != null)
            {
                m_audiometer.SpeechEqType = BroadbandEqType;
            }
        }
        
        /// <summary>
        /// Switches hardware EQ filter when one of Single-pass Spectral/Phoneme balanced filters is selected.
        /// </summary>
        private void OnGeneralSpeechSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(GeneralSpeechSettings.SpeechEqType) && (IsSpeechAudiometry == false) &&
                m_audiometer != null)
            {
                m_audiometer.SpeechEqType = BroadbandEqType;
            }
        }

        void OnMainChannelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "Level":
                    // The echo of a Level write finds m_level equal and stops; a change from
                    // elsewhere is rounded and mirrored with the full set of side effects,
                    // including moving a locked masking level.
                    if (m_level == SignalChannel.Level)
                        break;
                    m_level = RoundLevel(SignalChannel.Level, SignalChannel);
                    OnLevelUpdated();
                    DeletePointCommand.Update();
                    MoveLockedLevel();
                    OnPropertyChanged("Level");
                    break;

                case "IsSignalPresented":
                    // Presentation changed on the device side is mirrored without going through
                    // the setter, so no timer or test-enabled checks apply.
                    m_isSignalPresented = SignalChannel.IsSignalPresented;
                    DeletePointCommand.Update();
                    OnPropertyChanged("IsSignalPresented");
                    break;

                case "SignalType":
                    if (SignalType == SignalChannel.SignalType)
                        break;
                    // Only a real difference is copied back, so a change made through the
                    // SignalType setter does not come back around.
                    SignalType = SignalChannel.SignalType;
                    OnPropertyChanged("SignalType");
                    break;

                case "OutputChannel":
                    // A new output channel can change the channel limits, so both levels are
                    // re-rounded and clamped, each with its own channel's limits.
                    Level = RoundLevel(Level, 0);
                    Level2 = RoundLevel(Level2, 1);
                    break;

                case "PulseType":
                    // The field is copied directly because the setter would write the value back
                    // to the channel.
                    if (m_pulseType != SignalChannel.PulseType)
                    {
                        m_pulseType = SignalChannel.PulseType;
                        OnPropertyChanged(nameof(PulseType));
                    }
                    break;

                case "IsSoundAudible":
                    OnPropertyChanged("IsSoundAudible");
                    break;

                case "MaxLevel":
                    OnPropertyChanged("MaxLevel");
                    LevelUpCommand.Update();
                    TestLevelUpCommand.Update();
                    break;

                case "MinLevel":
                    OnPropertyChanged("MinLevel");
                    LevelDownCommand.Update();
                    TestLevelDownCommand.Update();
                    break;
            }
        }

        void OnMaskingChannelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "Level":
                    // A level change made on the device is rounded with channel 1's limits; unlike
                    // Level, it does not move the lock offset.
                    if (m_level2 != MaskingChannel.Level)
                    {
                        m_level2 = RoundLevel(MaskingChannel.Level, MaskingChannel);
                        OnPropertyChanged("Level2");
                        OnLevelUpdated(true);
                    }
                    break;

                case "IsSignalPresented":
                    // In binaural mode channel 1 follows the signal, so its presentation never
                    // counts as masking.
                    if (m_isMaskingPresented != (!IsLevelBinaural && MaskingChannel.IsSignalPresented))
                    {
                        m_isMaskingPresented = !IsLevelBinaural && MaskingChannel.IsSignalPresented;
                        OnPropertyChanged("IsMaskingPresented");
                    }
                    // Automatic locking follows masking: it locks when masking starts and unlocks
                    // when it stops.
                    if (!IsLevelBinaural && m_autoLockLevel)
                    {
                        AutoLockLevels(MaskingChannel.IsSignalPresented);
                    }
                    break;

                case "SignalType":
                    // In binaural mode the channel carries the test signal type, which must not
                    // overwrite the stored masking noise type.
                    if (!IsLevelBinaural && MaskingSignalType != MaskingChannel.SignalType)
                    {
                        m_maskingSignalType = MaskingChannel.SignalType;
                        OnPropertyChanged("MaskingSignalType");
                    }
                    break;

                case "IsSoundAudible":
                    OnPropertyChanged("IsMaskingAudible");
                    break;

                case "MaxLevel":
                    OnPropertyChanged("MaxLevel2");
                    Level2UpCommand.Update();
                    break;

                case "MinLevel":
                    OnPropertyChanged("MinLevel2");
                    Level2DownCommand.Update();
                    break;
            }
        }

        /// <summary>
        /// Gets sessions ids
        /// </summary>
        protected virtual ModuleId[] SessionModuleIds => new[] {ModuleId.Aud};

        /// <summary>
        /// Sessions from other modules are skipped. For Add and Replace only the first new item is
        /// read. Reset reloads with no particular session, and the other actions are ignored.
        /// </summary>
        void OnSessionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    ISession session = args.NewItems[0] as ISession;
                    if (session != null && SessionModuleIds.Contains(session.ModuleId))
                        UpdateDataSet(session);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    ISession sessionChanged = args.NewItems[0] as ISession;
                    if (sessionChanged != null && SessionModuleIds.Contains(sessionChanged.ModuleId))
                        UpdateDataSet(sessionChanged);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    UpdateDataSet(null);
                    break;
            }
        }

        void OnAudViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "IsRecalibrated":
                    // Bounds are refreshed only when the recalibration flag turns true.
                    if (m_audViewModel.IsRecalibrated)
                    {
                        UpdateMaxLevels();
                    }
                    break;

                case "AudStandard":
                    OnPropertyChanged("AudStandard");
                    break;

                case "PatientResponse":
                    // A test that shows the patient response takes the module's new soft response
                    // (made again on each module activation).
                    if (m_patientResponse != null && m_audViewModel.PatientResponse != null)
                        m_patientResponse = m_audViewModel.PatientResponse;
                    OnPropertyChanged("PatientResponse");
                    break;
            }
        }

        protected override void OnEarsideChanged()
        {
            // While inactive an earside change is ignored, so the output routing of an inactive
            // test is left untouched.
            if (!IsActive)
            {
                return;
            }

            // Stops signal and masking before rerouting, so a stimulus is never heard on the wrong
            // ear.
            Stop();

            using (new SuspendUpdate(m_audiometer))
            {
                SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(EffectiveSignalEarside);
                // Restores the masking choice remembered for the new kind of test ear. The field
                // is written directly, so the memory is not overwritten.
                m_maskingEarside = Earside.IsBinaural() ? m_lastMaskingEarsideBoth : m_lastMaskingEarsideSingle;
                OnPropertyChanged("MaskingEarside");
                UpdateMaskingChannel();
                // For a binaural test ear, masking takes the same output type as the signal; if no
                // masking output has that type, the selection becomes null.
                if (MaskingOutputsViewModel != null && Earside.IsBinaural())
                {
                    MaskingOutputsViewModel.SelectedOutputViewModel =
                        MaskingOutputsViewModel.AvailableOutputs.FirstOrDefault(n =>
                            n.OutputType == m_outputsViewModel.OutputType);
                }
                base.OnEarsideChanged();
            }
            // Level limits can differ on the new output, so channel 2's commands, the lock toggle
            // and copy-to-opposite-ear are refreshed.
            OnLevelUpdated(true);
            ToggleLockLevelCommand.Update();
            CopyToOppositeEarCommand.Update();
        }

        private void UpdateMaskingChannel()
        {
            // Without masking outputs there is nothing to route, and channel 1 keeps its current
            // output.
            if (MaskingOutputsViewModel == null)
            {
                return;
            }

            using (new SuspendUpdate(m_audiometer))
            {
                // Routes channel 1 to the masking output for the resolved ear.
                MaskingChannel.OutputChannel = MaskingOutputsViewModel.CreateOutputChannel(EffectiveMaskingEarside);
            }
        }

        protected virtual void UpdateOutputType(OutputType outputType)
        {
            // Stops any stimulus before the outputs change.
            Stop();
            using (new SuspendUpdate(m_audiometer))
            {
                // A monophonic output cannot serve two sides, so a dual-sided test ear drops to a
                // single ear (Left when no single side can be taken) and Both is disabled until an
                // output that allows it is selected.
                if (outputType.IsMonophonic() && Earside.IsDualSide())
                {
                    m_audViewModel.Earside = Earside.SingleOrDefault(Earside.Left);
                    EarsideController.IsBothDisabled = true;
                }
                else
                {
                    EarsideController.IsBothDisabled = false;
                }

                if (MaskingOutputsViewModel != null)
                {
                    // The masking output follows the signal's output type. For SameAsSignal it
                    // takes the signal outputs' last air-conduction type. If no masking output
                    // matches, the selection becomes null.
                    switch (outputType)
                    {
                        case OutputType.AC1:
                        case OutputType.LdDiffuseField:
                            MaskingOutputsViewModel.SelectedOutputViewModel =
                                MaskingOutputsViewModel.AvailableOutputs.FirstOrDefault(n => n.OutputType == outputType);
                            break;
                        case OutputType.SameAsSignal:
                            MaskingOutputsViewModel.SelectedOutputViewModel =
                                MaskingOutputsViewModel.AvailableOutputs.FirstOrDefault(n =>
                                    n.OutputType == OutputsViewModel.LastAcOutputType);
                            break;
                        default:
                            MaskingOutputsViewModel.SelectedOutputViewModel =
                                MaskingOutputsViewModel.AvailableOutputs.FirstOrDefault(n => n.OutputType == outputType);
                            break;
                    }
                }

                // With both ears selected, channel 0 goes to the left ear, and channel 1 is
                // rerouted only in binaural level mode. With a single ear, channel 0 uses that ear
                // and channel 1 uses the masking output when masking is supported.
                if (Earside == Earside.Both)
                {
                    SignalChannel.OutputChannel = OutputsViewModel.CreateOutputChannel(EffectiveSignalEarside);
                    if (IsLevelBinaural)
                    {
                        MaskingChannel.OutputChannel = OutputsViewModel.CreateOutputChannel(EffectiveMaskingEarside);
                    }
                }
                else
                {
                    SignalChannel.OutputChannel = OutputsViewModel.CreateOutputChannel(Earside);
                    if (IsMaskingSupported)
                    {
                        MaskingChannel.OutputChannel = MaskingOutputsViewModel?.CreateOutputChannel(EffectiveMaskingEarside);
                    }
                }

                OnPropertyChanged("Transducer");

                // Derived tests can reset their levels for the new output inside the same
                // suspension.
                SetDefaultLevels();
            }
        }

        /// <summary>
        /// Derived tests can override this to add steps before or after rerouting.
        /// </summary>
        protected virtual void OnOutputTypeChanged(OutputType type)
        {
            UpdateOutputType(type);
        }

        private void UpdateOutputViewModels()
        {
            if (m_maskingOutputsViewModel != null)
            {
                foreach (OutputViewModel m in m_maskingOutputsViewModel.AvailableOutputs)
                {
                    // Masking outputs are disabled only when both sides are monophonic. For
                    // example, a free-field speaker signal disables every monophonic masking
                    // output, while a headphone signal leaves all of them enabled.
                    m.IsEnabled = !(m_outputsViewModel.OutputType.IsMonophonic() && m.OutputType.IsMonophonic());
                }
            }
            OnPropertyChanged("IsTestActionEnabled");
            OnPropertyChanged("StartStopActionEnabled");
            OnPropertyChanged("IsMaskingActionEnabled");
        }

        void OnSignalsViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(SignalsViewModel.SignalType))
            {
                // While inactive, only the property notification is raised; Activate and the
                // output routing apply the type later.
                if (IsActive)
                {
                    using (new SuspendUpdate(m_audiometer))
                    {
                        SignalChannel.SignalType = SignalType;

                        if (IsLevelBinaural)
                        {
                            MaskingChannel.SignalType = SignalType;
                        }
                    }
                }

                OnPropertyChanged(nameof(SignalType));
            }
        }

        void OnOutputsViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // A new signal output refreshes masking availability, reroutes both channels and
            // checks the new transducer's calibration.
            if (args.PropertyName == "SelectedOutputViewModel" && m_outputsViewModel != null)
            {
                UpdateOutputViewModels();
                OnOutputTypeChanged(m_outputsViewModel.OutputType);
                m_audViewModel.CheckCalibration(m_outputsViewModel.Transducer);
            }
        }

        void OnMaskingOutputsViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "SelectedOutputViewModel")
            {
                // A new masking output only reroutes channel 1 and re-evaluates whether masking
                // may be used.
                UpdateMaskingChannel();
                OnPropertyChanged("IsMaskingActionEnabled");
            }
        }

        void OnClientSessionCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            UpdateSessionList();
        }

        void OnDatabasePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Moves the session subscription from the old client to the new one, then rebuilds the
            // list; a null client leaves nothing subscribed.
            if (args.PropertyName == "SelectedClient")
            {
                if (m_selectedClient is not null)
                {
                    m_selectedClient.Sessions.CollectionChanged -= OnClientSessionCollectionChanged;
                }

                m_selectedClient = m_moduleController.Database.SelectedClient;
                if (m_selectedClient is not null)
                {
                    m_selectedClient.Sessions.CollectionChanged += OnClientSessionCollectionChanged;
                }
                UpdateSessionList();
            }
        }

        /// <summary>
        /// Updates data set.
        /// </summary>
        /// <param name="session">Session.</param>
        public override void UpdateDataSet(ISession session)
        {
        }

        /// <summary>
        /// Clears data.
        /// </summary>
        public override void ClearData()
        {
            // Does nothing when the derived test exposes no data set.
            IDataSet?.Clear();
        }

        void OnAudiometryDataPointPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // A point whose level or frequency changes may become deletable or stop being
                // deletable.
                case "Level":
                case "Frequency":
                    DeletePointCommand.Update();
                    break;
            }
        }

        /// <summary>
        /// Gets main channel level units.
        /// </summary>
        public virtual int LevelUnits => AudiometryGeneralSettings.LevelUnits;

        /// <summary>
        /// Gets level step up increment.
        /// </summary>
        public virtual int LevelUnitUpStep => AudiometryGeneralSettings.LevelUnitUpStep;

        /// <summary>
        /// Gets level step down increment.
        /// </summary>
        public virtual int LevelUnitDownStep => AudiometryGeneralSettings.LevelUnitDownStep;

        /// <summary>
        /// Gets main channel maximum level. Modifies MaxLevel to include "Level adjustment".
        /// </summary>
        public virtual int MaxLevel
        {
            // Falls back to 120 without an audiometer. The value is snapped down to LevelUnits, so
            // GetMaxLevel of 121 with units 5 shows 120.
            get
            {
                int maxLevel = (m_audiometer != null) ? ToIntLevel(GetMaxLevel()) : 120;
                return maxLevel - (maxLevel % LevelUnits);
            }
        }

        /// <summary>
        /// Gets masking channel max level.
        /// </summary>
        public virtual int MaxLevel2
        {
            get
            {
                // Uses channel 1's limit only when a separate masking channel is in use; otherwise
                // it falls back to 120.
                int maxLevel2 = ((m_audiometer != null) && HaveMaskingChannel) ? ToIntLevel(GetMaxLevel(MaskingChannel)) : 120;
                return maxLevel2 - (maxLevel2 % LevelUnits);
            }
        }

        /// <summary>
        /// Gets main channel max level without "Level adjustment".
        /// </summary>
        public virtual int? VirtualMaxLevel => null;

        /// <summary>
        /// Gets masking channel max level without "Level adjustment".
        /// </summary>
        public virtual int? VirtualMaxLevel2 => null;

        /// <summary>
        /// Gets level min.
        /// </summary>
        public virtual int MinLevel
        {
            get
            {
                // Falls back to -10 without an audiometer.
                int minLevel = (m_audiometer != null) ? ToIntLevel(SignalChannel.MinLevel) : -10;
                return minLevel + (minLevel % LevelUnits);
            }
        }

        /// <summary>
        /// Gets masking level min level.
        /// </summary>
        public virtual int MinLevel2
        {
            get
            {
                // Falls back to -10 unless a separate masking channel is in use.
                int minLevel2 = ((m_audiometer != null) && HaveMaskingChannel) ? ToIntLevel(MaskingChannel.MinLevel) : -10;
                return minLevel2 + (minLevel2 % LevelUnits);
            }
        }
        #endregion Generic properties
        #region Module interface implementation

        public override bool IsFeatureAllowed
        {
            get
            {
                // Denied only when the device's feature control explicitly denies this test;
                // missing hardware or a missing feature control leaves the base decision in force.
                return (base.IsFeatureAllowed &&
                        (Hardware?.Device?.GetInterface<IFeatureControl>()?.IsDenied(TestId) != true));
            }
        }

        public override bool CommandExecuter(Commands command)
        {
            switch (command)
            {
                // LevelUp and LevelDown drive Test(true) and Test(false) rather than moving a
                // level.
                case Commands.LevelUp:
                    Test(true);
                    return true;

                case Commands.LevelDown:
                    Test(false);
                    return true;

                case Commands.Play:
                    Stop();
                    return true;

                case Commands.Back:
                    m_audViewModel.BackCommand.Execute(null);
                    return true;

                // Cancels any delayed presentation, then moves channel 0 by one LevelUnits step.
                // Word and speech recognition read their own reverse-arrows setting; every other
                // test uses the general one.
                case Commands.Speaker1On:
                    CancelDelayedSignal();
                    switch (TestId)
                    {
                        case TestId.WordRecognition:
                            // Word recognition reads ReverseArrows from the word recognition
                            // settings.
                            MoveLevel(AudSettings.WordRecognitionSettings.ReverseArrows ? -1 : 1, 0);
                            break;
                        case TestId.SpeechRecognition:
                            MoveLevel(AudSettings.SpeechRecognitionSettings.ReverseArrows ? -1 : 1, 0);
                            break;
                        default:
                            MoveLevel(AudiometryGeneralSettings.ReverseArrows ? -1 : 1, 0);
                            break;
                    }
                    return true;

                case Commands.Speaker1Off:
                    CancelDelayedSignal();
                    switch (TestId)
                    {
                        case TestId.WordRecognition:
                            MoveLevel(AudSettings.WordRecognitionSettings.ReverseArrows ? 1 : -1, 0);
                            break;
                        case TestId.SpeechRecognition:
                            MoveLevel(AudSettings.SpeechRecognitionSettings.ReverseArrows ? 1 : -1, 0);
                            break;
                        default:
                            MoveLevel(AudiometryGeneralSettings.ReverseArrows ? 1 : -1, 0);
                            break;
                    }
                    return true;

                // ResponseOn moves channel 0 up by the test step and ResponseOff moves it down,
                // each followed by an optional delayed presentation.
                case Commands.ResponseOn:
                    SetDelayedTest(1);
                    return true;

                case Commands.ResponseOff:
                    SetDelayedTest(-1);
                    return true;

                // Moves channel 1 by one step, with the same per-test reverse-arrows choice as the
                // channel 0 keys.
                case Commands.Speaker2On:
                    switch (TestId)
                    {
                        case TestId.WordRecognition:
                            MoveLevel(AudSettings.WordRecognitionSettings.ReverseArrows ? -1 : 1, 1);
                            break;
                        case TestId.SpeechRecognition:
                            MoveLevel(AudSettings.SpeechRecognitionSettings.ReverseArrows ? -1 : 1, 1);
                            break;
                        default:
                            MoveLevel(AudiometryGeneralSettings.ReverseArrows ? -1 : 1, 1);
                            break;
                    }
                    return true;

                case Commands.Speaker2Off:
                    switch (TestId)
                    {
                        case TestId.WordRecognition:
                            MoveLevel(AudSettings.WordRecognitionSettings.ReverseArrows ? 1 : -1, 1);
                            break;
                        case TestId.SpeechRecognition:
                            MoveLevel(AudSettings.SpeechRecognitionSettings.ReverseArrows ? 1 : -1, 1);
                            break;
                        default:
                            MoveLevel(AudiometryGeneralSettings.ReverseArrows ? 1 : -1, 1);
                            break;
                    }
                    return true;

                // These cases break instead of returning, so after acting they also pass the
                // command to the base handler and return its result.
                case Commands.Level2On:
                    CancelDelayedSignal();
                    break;

                case Commands.Level2Off:
                    if (IsMaskingActionEnabled)
                    {
                        MaskingChannel.IsSignalPresented = true;
                    }
                    break;

                case Commands.MaskOff:
                    if (IsMaskingActionEnabled)
                    {
                        MaskingChannel.IsSignalPresented = false;
                    }
                    break;

                case Commands.ToggleIsMasking:
                    ToggleIsMaskingCommand?.Execute(null);
                    return true;

                case Commands.ToggleSession0:
                case Commands.ToggleSession1:
                case Commands.ToggleSession2:
                case Commands.ToggleSession3:
                case Commands.ToggleSession4:
                    // Subtracting the enum values gives the session index, for example 2 for the
                    // third toggle.
                    ToggleSessionCommand.Execute(command - Commands.ToggleSession0);
                    return true;

                case Commands.ToggleLockLevels:
                    IsLevelLocked = !IsLevelLocked;
                    return true;

                case Commands.ToggleFixedNarrowBandNoise:
                    SignalType = SignalType.Narrowband;
                    return true;

                case Commands.ToggleNarrowBandNoise500:
                    SignalType = SignalType.NarrowBandNoiseCenter500;
                    return true;

                case Commands.ToggleNarrowBandNoiseSwept:
                    SignalType = SignalType.FmNbn;
                    return true;

                case Commands.ToggleEarside:
                    SwitchEarsideCommand.Execute(null);
                    return true;

                case Commands.TogglePulse:
                    // Like the masking cases, this one also falls through to the base handler.
                    PulseType = PulseType.Toggle();
                    break;

                case Commands.ShowDataEditor:
                    ShowDataEditor(null);
                    return true;
            }
            return base.CommandExecuter(command);
        }
        #region Testing and stimulus presentation
        /// <summary>
        /// Sets level up or down and presents the signal with delay.
        /// </summary>
        /// <param name="dir">+1: up; -1: down</param>
        protected void SetDelayedTest(int dir)
        {
            // Any delayed presentation is cancelled first, so a signal the timer had started is
            // switched off before the level moves.
            CancelDelayedSignal();
            if (dir > 0)
            {
                // Reverse arrows swap both direction and step: a forward press moves down by
                // LevelUnitDownStep. A dir of 0 moves nothing and only schedules presentation.
                MoveLevel(
                    AudiometryGeneralSettings.ReverseArrows ? -LevelUnitDownStep : LevelUnitUpStep, 0);
            }
            else if (dir < 0)
            {
                MoveLevel(
                    AudiometryGeneralSettings.ReverseArrows ? LevelUnitUpStep : -LevelUnitDownStep, 0);
            }
            if (IsSignalPresented == false)
            {
                // Presentation is scheduled only when auto-present is enabled and nothing is
                // presented yet.
                if (AudiometryGeneralSettings.AutoPresent)
                {
                    SetDelayedSignal();
                }
            }
        }

        /// <summary>
        /// Creates m_delayedTestTimer.
        /// </summary>
        protected void CreateDelayedTestTimer()
        {
            // this timer delay between levels' test
            if (m_delayedTestTimer == null)
            {
                // The Tag starts false, meaning no presentation started by the timer is in
                // progress.
                m_delayedTestTimer = new DispatcherTimer {Tag = false};
                m_delayedTestTimer.Tick += OnDelayedTestTimerTick;
            }
        }

        private void OnDelayedTestTimerTick(object sender, EventArgs args)
        {
            // The timer acts once per start. The Tag marks the following presentation as started
            // by the timer so that CancelDelayedSignal can stop it.
            m_delayedTestTimer.Stop();
            m_delayedTestTimer.Tag = true;
            IsSignalPresented = true;
        }

        /// <summary>
        /// Presents signal after a delay.
        /// </summary>
        protected void SetDelayedSignal()
        {
            if (!IsTestActionEnabled)
            {
                return;
            }
            if (m_delayedTestTimer != null)
            {
                // The delay setting is taken in milliseconds, so 500 presents the signal half a
                // second later. Without a timer nothing is scheduled.
                m_delayedTestTimer.Interval = new TimeSpan(0, 0, 0, 0, AudiometryGeneralSettings.AutoPresentDelay);
                m_delayedTestTimer.Start();
            }
        }

        /// <summary>
        /// Cancels signal presentation.
        /// </summary>
        protected void CancelDelayedSignal()
        {
            if (m_delayedTestTimer != null)
            {
                // Acts when a presentation is pending or when one the timer started is still on; a
                // signal presented by hand is left alone.
                if (m_delayedTestTimer.IsEnabled || m_delayedTestTimer.Tag.Equals(true))
                {
                    m_delayedTestTimer.Stop();
                    m_delayedTestTimer.Tag = false;
                    IsSignalPresented = false;
                }
            }
        }

        /// <summary>
        /// Stops AC presentation
        /// </summary>
        protected virtual void Stop()
        {
            // Both setters guard their own state, so calling this repeatedly is harmless.
            IsSignalPresented = false;
            IsMaskingPresented = false;
        }
        #endregion Testing and stimulus presentation
        #region Transducers
        /// <summary>
        /// Shows the setup dialog for the given settings.
        /// </summary>
        public bool ShowSetup(ISettings settings)
        {
            return m_audViewModel.ShowSetup(settings);
        }
        #endregion
        /// <summary>
        /// Gets CommonAudiogram.
        /// </summary>
        /// <param name="earside"></param>
        /// <param name="transducer"></param>
        /// <param name="audioMode"></param>
        public AudiometryCurveData GetCommonAudiogram(Earside earside, ITransducer transducer = null, AudioMode? audioMode = null)
        {
            // Takes the first Aud session and its first tone-audiometry data set. It returns null
            // when either is missing or the data set is not an AudiometryDataSet, and uses the
            // current audio mode when none is given.
            return (m_moduleController.Sessions.FirstOrDefault(s => s.ModuleId == ModuleId.Aud)?
                    .FirstOrDefault(d => d.TestId == TestId.ToneAudiometry) is AudiometryDataSet curves)
                ? curves.GetCommonAudiogram(earside, transducer, ThresholdType.Threshold, audioMode ?? AudioMode)
                : null;
        }

        private void OnPatientResponsePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IPatientResponse.IsPushed))
            {
                // Reports released when the response object is missing.
                OnPatientResponse(PatientResponse?.IsPushed == true);
            }
        }

        /// <summary>
        /// Offers talk forward passthru.
        /// </summary>
        /// <param name="isStarted">True to activate talk forward and False to deactivate it.</param>
        /// <returns>False if talk forward is not supported</returns>
        public virtual bool OnTalkForward(bool isStarted)
        {
            return false;
        }
        #endregion Module interface implementation
        #region Commands
        public ManualCommand LevelUpCommand { get; }

        public ManualCommand LevelDownCommand { get; }

        public ManualCommand TestLevelUpCommand { get; }

        public ManualCommand TestLevelDownCommand { get; }

        public ICommand DeleteCurrentPointCommand { get; }

        /// <summary>
        /// Settable, unlike the other commands, so a derived test can replace it; the channel
        /// handlers refresh whichever instance is set.
        /// </summary>
        public GenericManualCommand<Point> DeletePointCommand { get; set; }

        public GenericManualCommand<object> DeleteCurveCommand { get; }

        public GenericManualCommand<object> CopyToOppositeEarCommand { get; }

        public ICommand SwitchEarsideCommand { get; }

        public ICommand ToggleDualPlotCommand { get; }

        public ManualCommand ToggleIsMaskingCommand { get; }

        public ICommand ToggleSessionCommand { get; }

        public ManualCommand Level2UpCommand { get; }

        public ManualCommand Level2DownCommand { get; }

        public ManualCommand ToggleLockLevelCommand { get; }

        /// <summary>
        /// Stays null from the constructor unless a derived test assigns it.
        /// </summary>
        public ICommand LevelContextMenuCommand { get; protected set; }

        public ICommand LevelUnitsCommand { get; protected set; }

        public ICommand EditLegendItemDataCommand { get; protected set; }
        #endregion Commands
        #region Only in derived classes
        /// <summary>
        /// Only in tone audiometry
        /// </summary>
        public virtual ManualCommand FrequencyUpCommand => null;

        /// <summary>
        /// Only in tone audiometry
        /// </summary>
        public virtual ManualCommand FrequencyDownCommand => null;
        #endregion Only in derived classes
    }
}
