/*
 * Drives a single-frequency tone test: frequency stepping, jump strategies, high-frequency limits
 * and keeping the signal and masking channels on one frequency. Every frequency choice comes from
 * the calibration list of the selected transducer for the current earside and signal type.
 * Activate has to run before SignalChannel changes are handled, because it resolves the audiometer
 * and subscribes to SignalChannel. From then on, each frequency change made by the channel returns
 * through OnMainChannelPropertyChanged into the Frequency property, which raises notifications and
 * the OnFrequencyChanged hook. Channel writes are grouped inside SuspendUpdate scopes on the
 * audiometer.
 */
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Modules.AudBaseModule.ViewModels
{
    public abstract class BaseToneTestViewModel : BaseAudiometryTestViewModel
    {
        protected bool m_isHighFrequencySupported;
        /// <summary>
        /// Set just before an automatic jump step and cleared by the Frequency branch of
        /// OnMainChannelPropertyChanged, so the level drops exactly once per jump.
        /// </summary>
        protected bool m_frequencyChangedWithJumpStrategy;
        /// <summary>
        /// Only used by Butterfly; it says which side of 1000 Hz the next step goes to.
        /// </summary>
        protected bool m_jumpStrategyDirectionIsDown;
        protected ThresholdType m_thresholdType = ThresholdType.Threshold;
        /// <summary>
        /// Starting frequency in Hz. It only changes through the Frequency setter, which accepts
        /// calibrated values only.
        /// </summary>
        protected int m_frequency = 1000;
        protected FrequencyRange m_frequencyRange = FrequencyRange.Normal;
        /// <summary>
        /// Highest frequency the current transducer and features allow; UpdateHighFrequencySupport
        /// sets it to 8000, 12500 or 20000.
        /// </summary>
        protected int m_maxSupportedFrequency = 8000;

        public BaseToneTestViewModel(TestId testId, IModuleController moduleController, BaseAudViewModel audViewModel)
            : base(testId, moduleController, audViewModel)
        {
            // The subscription lives for the whole lifetime of the view model, not just between
            // Activate and Deactivate. The handler does nothing until an audiometer has been
            // resolved.
            AudiometryGeneralSettings.PropertyChanged += OnAudiometryGeneralSettingsPropertyChanged;

            FrequencyUpCommand = new ManualCommand(FrequencyUp);
            FrequencyDownCommand = new ManualCommand(FrequencyDown);
        }

        public BaseAudViewModel AudViewModel => m_audViewModel;

        /// <summary>
        /// Lower bound used by the stepping methods. Calibrated frequencies below it are skipped or
        /// wrapped.
        /// </summary>
        protected virtual int StartFrequency => 125;

        /// <summary>
        /// Upper bound used by the stepping methods, independent of MaxSupportedFrequency.
        /// </summary>
        protected virtual int StopFrequency => 8000;

        public virtual int MaxSupportedFrequency
        {
            get => m_maxSupportedFrequency;
            protected set => SetProperty(value, ref m_maxSupportedFrequency);
        }

        protected virtual FrequencyJumpStrategy FrequencyJumpStrategy => FrequencyJumpStrategy.None;

        /// <summary>
        /// Butterfly (pendular from 1 kHz) works through one side of the list and then the other. When a step runs
        /// past the end of the list it jumps back to 1000 Hz and reverses direction. The flag set
        /// here makes the Frequency handler lower the level once after the jump.
        /// </summary>
        protected void ExecuteFrequencyJumpStrategy()
        {
            // None, and any other value, changes nothing. BottomUp steps up and wraps to the
            // lowest calibrated frequency after the top.
            switch (FrequencyJumpStrategy)
            {
                case FrequencyJumpStrategy.BottomUp:
                    m_frequencyChangedWithJumpStrategy = true;
                    FrequencyUp();
                    break;

                // Trace with the list 125…8000: stepping up from 8000 runs past the end, returns
                // 1000 and flips to down. Then it goes 500, 250, 125, runs past again, returns
                // 1000 and flips back to up.
                case FrequencyJumpStrategy.Butterfly:
                    m_frequencyChangedWithJumpStrategy = true;
                    if (m_jumpStrategyDirectionIsDown)
                    {
                        if (FrequencyDown(1000))
                        {
                            m_jumpStrategyDirectionIsDown = false;
                        }
                    }
                    else
                    {
                        if (FrequencyUp(1000))
                        {
                            m_jumpStrategyDirectionIsDown = true;
                        }
                    }
                    break;
            }
        }

        protected void FrequencyDown()
        {
            // default for int? is null, so running past either end wraps to the other end of the
            // list instead of jumping to a fixed frequency.
            FrequencyDown(default);
        }

        private bool FrequencyDown(int? alt)
        {
            bool crossedLimits = false;
            var frequencies = Frequencies;

            // IndexOf gives -1 for a frequency not in the list, so the index becomes -2 and the
            // step is treated as running past the bottom.
            int newFrequencyIndex = frequencies.IndexOf(SignalChannel.Frequency) - 1;
            int newFrequency;
            if (newFrequencyIndex < 0)
            {
                crossedLimits = true;
                // alt lets Butterfly jump to 1000 Hz. Without it the step wraps to the highest
                // calibrated frequency.
                newFrequency = alt ?? frequencies.Last();
            }
            else
            {
                newFrequency = frequencies[newFrequencyIndex];
            }

            // if startFrequency got higher value than maximum freq of selected probe
            if (newFrequency < StartFrequency)
            {
                crossedLimits = true;
                newFrequency = alt ?? frequencies.Last();
            }

            // Keeps the result within StopFrequency by taking the highest calibrated frequency
            // that does not exceed it.
            if (newFrequency > StopFrequency)
            {
                newFrequency = frequencies.Last(n => n <= StopFrequency);
            }

            UpdateFrequency(newFrequency);
            // true when the step ran past the bottom of the list or below StartFrequency.
            // Butterfly uses it to reverse direction.
            return crossedLimits;
        }

        private void FrequencyUp()
        {
            FrequencyUp(default);
        }

        private bool FrequencyUp(int? alt)
        {
            bool crossedLimits = false;
            var frequencies = Frequencies;

            // A frequency not in the list gives -1 + 1 = 0, so stepping up from it lands on the
            // lowest calibrated frequency.
            int newFrequencyIndex = frequencies.IndexOf(SignalChannel.Frequency) + 1;
            int newFrequency;
            if (newFrequencyIndex >= frequencies.Count)
            {
                crossedLimits = true;
                newFrequency = alt ?? frequencies.First();
            }
            else
            {
                newFrequency = frequencies[newFrequencyIndex];
            }

            // stopFrequency could be different for when we handle something that does not care about high frequency settings
            // In that case, change in Test is StopFrequency to 12500
            if (newFrequency > StopFrequency)
            {
                // Running past StopFrequency counts as crossing the limit even when the list goes
                // higher. For example, with StopFrequency 8000 and the list going up to 12500,
                // stepping up from 8000 wraps to the first entry, or to alt.
                crossedLimits = true;
                newFrequency = alt ?? frequencies.First();
            }

            // if startFrequency got higher value than maximum freq of selected probe
            if (newFrequency < StartFrequency)
            {
                // Lifts the result to the lowest calibrated frequency that is at least
                // StartFrequency.
                newFrequency = frequencies.First(n => n >= StartFrequency);
            }

            UpdateFrequency(newFrequency);
            return crossedLimits;
        }

        public override void Activate(bool loadDefault = true)
        {
            // Activating twice is ignored, so the defaults are not reloaded and the handler is not
            // subscribed a second time.
            if (IsActive)
            {
                return;
            }

            // Select & Set Correct Earside
            m_audViewModel.EarsideController.MakeSingleEarside();

            if (m_audiometer == null)
            {
                // Resolved only once and kept until the view model is discarded. Deactivate and
                // the settings handler check it for null.
                m_audiometer = m_audViewModel.Hardware.Device.GetInterface<IAudiometer>();
            }

            using (new SuspendUpdate(m_audiometer))
            {
                // Defaults are applied only when loadDefault is true; otherwise the current
                // signal, level and pulse are kept.
                if (loadDefault)
                {
                    SignalType = AudiometryGeneralSettings.SignalSettings.DefaultSignal;
                    Level = AudiometryGeneralSettings.DefaultLevel;
                    PulseType = AudiometryGeneralSettings.DefaultPulseType;
                }

                // Subscribed before SignalChannel.Frequency is written, so a change reported by
                // the channel reaches the handler.
                SignalChannel.PropertyChanged += OnMainChannelPropertyChanged;
                SignalChannel.Frequency = m_frequency;
                if (IsMaskingSupported || IsLevelBinaural)
                {
                    MaskingChannel.Frequency = m_frequency;
                }
            }
            // The base activation runs after the SuspendUpdate scope has been disposed.
            base.Activate(loadDefault);
        }

        public override void Deactivate(bool resetTest)
        {
            base.Deactivate(resetTest);

            if (m_audiometer != null)
            {
                // Deactivate may run without a prior Activate; the audiometer check skips
                // unsubscribing in that case.
                SignalChannel.PropertyChanged -= OnMainChannelPropertyChanged;
            }
        }

        /// <summary>
        /// null when there is no selected output, transducer or calibration. Every caller has to
        /// handle that case.
        /// </summary>
        protected IList<int> Frequencies => OutputsViewModel?.SelectedOutputViewModel?.Transducer?.Calibration?.GetCalibratedFrequencies(Earside, SignalType);

        protected virtual void UpdateFrequency(int frequency)
        {
            using (new SuspendUpdate(m_audiometer))
            {
                // When masking is supported and the setting asks for it, masking is stopped before
                // the frequency moves.
                if (IsMaskingSupported && AudiometryGeneralSettings.StopMaskingOnFrequencyChange)
                {
                    MaskingChannel.IsSignalPresented = false;
                }

                SignalChannel.Frequency = frequency;

                // Binaural-level tests without masking still move MaskingChannel, so both channels
                // stay on the same frequency.
                if (IsMaskingSupported || IsLevelBinaural)
                {
                    MaskingChannel.Frequency = frequency;
                }
            }
        }

        public override int Frequency
        {
            get => m_frequency;
            set
            {
                // An unchanged value is ignored, which ends the loop when
                // OnMainChannelPropertyChanged writes the channel frequency back here.
                if (value == m_frequency)
                {
                    return;
                }

                var frequencies = Frequencies;
                // Values that are not in the current calibration list are dropped silently. The
                // same happens when no list is available, so 0 from an empty list never gets
                // through.
                if (frequencies == null || !frequencies.Contains(value))
                {
                    return;
                }
                m_frequency = value;
                // No notification is raised here; "Frequency" is raised by the channel handler
                // once SignalChannel reports the change.
                UpdateFrequency(value);
            }
        }

        public virtual FrequencyRange FrequencyRange
        {
            get => m_frequencyRange;
            set => SetProperty(value, ref m_frequencyRange);
        }

        public bool IsHighFrequencySupported
        {
            get => m_isHighFrequencySupported;
            set
            {
                if (value == m_isHighFrequencySupported)
                {
                    return;
                }
                m_isHighFrequencySupported = value;

                // Losing high-frequency support forces the range back to Normal, so a high range
                // cannot stay selected.
                if (!m_isHighFrequencySupported && m_frequencyRange != FrequencyRange.Normal)
                {
                    FrequencyRange = FrequencyRange.Normal;
                }

                OnPropertyChanged("IsHighFrequencySupported");
            }
        }

        protected void UpdateHighFrequencySupport()
        {
            var featureControl = Hardware.Device.GetInterface<IFeatureControl>();
            // && binds tighter than ||: no feature control means support is allowed; otherwise the
            // feature must be allowed and not denied.
            var isHighFrequencySupported = featureControl == null || featureControl.IsAllowed(AudFeature.HighFrequency) && !featureControl.IsDenied(AudFeature.HighFrequency);
            // Mid frequencies, up to 12500, are available either through high-frequency support or
            // through the EnableMidFrequencies setting.
            var isMidFrequencySupported = isHighFrequencySupported || AudSettings.AudiometryGeneralSettings.EnableMidFrequencies;

            var frequencies = SignalChannel.OutputChannel?.Transducer?.Calibration?.GetCalibratedFrequencies(Earside, SignalType);
            // Broadband signals continue even without a calibration list. Each expression below
            // tests IsBroadband before it reads frequencies.
            if (frequencies != null || SignalType.IsBroadband())
            {
                if (isHighFrequencySupported)
                {
                    IsHighFrequencySupported = SignalType.IsBroadband() || frequencies.Any(f => f > 8000);
                    // Example: a list topping out at 11200 gives IsHighFrequencySupported true and
                    // 12500; a list with 16000 gives 20000.
                    MaxSupportedFrequency = !SignalType.IsBroadband() && !frequencies.Any(f => f > 12500) ? 12500 : 20000;
                }
                else if (isMidFrequencySupported)
                {
                    // With mid frequencies only, calibration points above 12500 do not count; a
                    // list ending at 10000 gives true and 12500.
                    IsHighFrequencySupported = SignalType.IsBroadband() || frequencies.Any(f => f > 8000 && f <= 12500);
                    MaxSupportedFrequency = SignalType.IsBroadband() || IsHighFrequencySupported ? 12500 : 8000;
                }
                else
                {
                    IsHighFrequencySupported = false;
                    MaxSupportedFrequency = 8000;
                }
            }
        }

        public virtual ThresholdType ThresholdType
        {
            get => m_thresholdType;
            set
            {
                if (m_thresholdType == value)
                {
                    return;
                }

                // Any running presentation stops before the threshold type changes.
                Stop();
                m_thresholdType = value;
                DeletePointCommand.Update();
                // Aided testing is allowed only with a free-field output and the plain Threshold
                // type. A selected output must exist here.
                IsAidedAllowed = m_outputsViewModel.SelectedOutputViewModel.OutputType.IsFreeField() && m_thresholdType == ThresholdType.Threshold;
                OnPropertyChanged("ThresholdType");
            }
        }

        private void OnMainChannelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "Level":
                    {
                        OnLevelChanged();
                        break;
                    }

                case "Frequency":
                    {
                        // Copies the channel's frequency into the test. The setter ignores values
                        // that are already current or not calibrated.
                        Frequency = SignalChannel.Frequency;
                        if (m_frequencyChangedWithJumpStrategy)
                        {
                            m_frequencyChangedWithJumpStrategy = false;
                            // Only the first change after a jump lowers the level. For example,
                            // level 40 with a decrease of 10 gives 30.
                            SignalChannel.Level -= AudiometryGeneralSettings.IntensityDecreaseOnFrequencyChange;
                        }
                        DeletePointCommand.Update();
                        OnPropertyChanged("Frequency");
                        // Notifications and the OnFrequencyChanged hook run after any level drop,
                        // so subclasses see the final level.
                        OnFrequencyChanged();
                        break;
                    }

                case "SignalType":
                    {
                        // A new signal type can have a different calibration list or be broadband,
                        // so the frequency limits are recomputed.
                        UpdateHighFrequencySupport();
                        break;
                    }
            }
        }

        private void OnAudiometryGeneralSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Ignored until Activate has resolved the audiometer.
            if (m_audiometer == null)
            {
                return;
            }

            switch (args.PropertyName)
            {
                case nameof(AudiometryGeneralSettings.EnableMidFrequencies):
                    UpdateHighFrequencySupport();
                    break;
            }
        }

        protected override void OnEarsideChanged()
        {
            base.OnEarsideChanged();
            UpdateHighFrequencySupport();
        }

        protected virtual void OnFrequencyChanged()
        {
        }

        protected virtual void OnLevelChanged()
        {
        }

        protected override void OnOutputTypeChanged(OutputType type)
        {
            Stop();

            // When Binural Control is Available The Current Frequency SHOULD be Available on All Freqeuncies
            var frequencies = OutputsViewModel?.SelectedOutputViewModel?.Transducer?.Calibration?.GetCalibratedFrequencies(Earside, SignalType);
            if (frequencies != null && !frequencies.Contains(m_frequency))
            {
                var newFrequency = frequencies.FirstOrDefault(f => f > m_frequency);
                if (newFrequency == 0)
                {
                    newFrequency = frequencies.LastOrDefault();
                }
                Frequency = newFrequency;
            }

            using (new SuspendUpdate(m_audiometer))
            {
                // The signal is rebuilt on the active earside inside the scope, before the base
                // reacts to the new output type.
                SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(m_audViewModel.Earside);

                base.OnOutputTypeChanged(type);
            }
        }

        protected virtual void UpdateMaskingEarside()
        {
            // Does nothing when masking is unsupported, so MaskingChannel keeps its current
            // output.
            if (!IsMaskingSupported)
            {
                return;
            }

            // certainly not the best place to do this but it should work
            switch (m_maskingEarside)
            {
                case Earside.Both:
                    MaskingChannel.OutputChannel = MaskingOutputsViewModel.CreateOutputChannel(Earside.Both);
                    break;

                case Earside.Opposite:
                    MaskingChannel.OutputChannel = MaskingOutputsViewModel.CreateOutputChannel(Earside.Opposite());
                    break;

                case Earside.Active:
                    MaskingChannel.OutputChannel = MaskingOutputsViewModel.CreateOutputChannel(Earside);
                    break;

                default:
                    // Any masking earside other than Both, Opposite or Active is rejected with an
                    // exception.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override bool CommandExecuter(Commands command)
        {
            // Frequency commands go through the command objects and report true as handled.
            // Everything else goes to the base.
            switch (command)
            {
                case Commands.FrequencyUp:
                    FrequencyUpCommand.Execute(null);
                    return true;

                case Commands.FrequencyDown:
                    FrequencyDownCommand.Execute(null);
                    return true;

                default:
                    return base.CommandExecuter(command);
            }
        }

        public override ManualCommand FrequencyUpCommand { get; }

        public override ManualCommand FrequencyDownCommand { get; }

        /// <summary>
        /// Command Which Is Used To Send Data To Charts and HTML Template When a Test is Complete
        /// </summary>
        public GenericManualCommand<AudStatus> StorePointCommand
        {
            get;
            protected set;
        }
    }
}
