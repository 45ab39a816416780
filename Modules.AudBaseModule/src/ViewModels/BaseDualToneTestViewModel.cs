/*
 * Runs the tone test on two channels at once. It is allowed only when the audiometer reports more
 * than one channel, and it offers only the AC1 and BC outputs. Masking is switched off but the
 * level stays binaural. When the output changes, it keeps the frequency on a calibrated value and
 * sends SignalChannel to the left side and MaskingChannel to the right. A pulse change is copied
 * onto MaskingChannel.
 */
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using System;
using System.Linq;

namespace Modules.AudBaseModule.ViewModels
{
    public abstract class BaseDualToneTestViewModel : BaseToneTestViewModel
    {
        public BaseDualToneTestViewModel(TestId testId, IModuleController moduleController, BaseAudViewModel audViewModel)
            : base(testId, moduleController, audViewModel)
        {
        }

        public override bool IsFeatureAllowed => base.IsFeatureAllowed && AudViewModel.Audiometer.Channels.Count > 1;

        public override bool IsMaskingSupported => false;

        /// <summary>
        /// Masking is off but IsLevelBinaural is true, so the base Activate and UpdateFrequency
        /// still copy each frequency onto MaskingChannel and both channels stay on the same
        /// frequency.
        /// </summary>
        public override bool IsLevel2Supported => true;

        public override bool IsLevelBinaural => true;

        protected override void SetOutputsViewModel()
        {
            // Built only once; later calls keep the existing outputs view model and its selection.
            if (m_outputsViewModel == null)
            {
                ObservableCollection<OutputType> outputTypeList = new ObservableCollection<OutputType>
                {
                    OutputType.AC1,
                    OutputType.BC
                };

                // Because Select Defaukt Output will fire Output type changed and we need to update speech list.
                OutputsViewModel = new OutputsViewModel(outputTypeList, m_audViewModel, m_audSettings.GeneralAudSettings.TransducerSettings);
                // Falls back to the first available output when the configured default type is
                // neither AC1 nor BC. The result is null when no output is available.
                OutputsViewModel.SelectedOutputViewModel = OutputsViewModel.AvailableOutputs.FirstOrDefault(n => n.OutputType == AudiometryGeneralSettings.DefaultOutputType) ?? OutputsViewModel.AvailableOutputs.FirstOrDefault();
            }
        }

        /// <summary>
        /// Replaces the base handler without calling it, so no SuspendUpdate scope is opened and
        /// SignalChannel is not tied to the active earside.
        /// </summary>
        protected override void OnOutputTypeChanged(OutputType type)
        {
            Stop();

            var frequencies = OutputsViewModel?.SelectedOutputViewModel?.Transducer?.Calibration?.GetCalibratedFrequencies(Earside, SignalType);
            if (frequencies != null && !frequencies.Contains(m_frequency))
            {
                // An uncalibrated frequency moves to the next higher calibrated one, or to the
                // highest when none is higher. For example, 10000 against a list ending at 8000
                // gives 0 here, then 8000.
                var newFrequency = frequencies.FirstOrDefault(f => f > m_frequency);
                if (newFrequency == 0)
                {
                    newFrequency = frequencies.LastOrDefault();
                }
                Frequency = newFrequency;
            }

            // One channel per ear: SignalChannel outputs on the left and MaskingChannel on the
            // right.
            SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Left);
            MaskingChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Right);
            OnPropertyChanged("Transducer");
        }

        // Required For Non Tone Test that uses this class, not supported for broad band tones
        public override bool IsSoundAudible => m_audiometer != null && (SignalChannel.IsSoundAudible || MaskingChannel.IsSoundAudible);

        public override PulseType PulseType
        {
            get => base.PulseType;
            set
            {
                if (!IsPulseSupported)
                {
                    value = PulseType.Continuous;
                }

                // The value reaches the base only when pulse is supported. MaskingChannel gets the
                // same value only when SetProperty reports a change, so both ears keep one pulse
                // type.
                if (IsPulseSupported && SetProperty(value, PulseType, () =>
                {
                    base.PulseType = value;
                }))
                {
                    MaskingChannel.PulseType = value;
                }
            }
        }

        /// <summary>
        /// An override with no body, so an earside change neither runs the base handling nor
        /// recomputes high-frequency support.
        /// </summary>
        protected override void OnEarsideChanged()
        {
        }
    }
}
