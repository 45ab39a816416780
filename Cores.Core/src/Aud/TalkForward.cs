/*
 * Connects the operator's microphone to the patient while IsActive is on. Turning it on enables
 * the hardware talk forward, sends the stored input gain to the selected microphone input and
 * registers a level callback on that input; turning it off unregisters the callback. Changing the
 * microphone while active moves both the gain and the meter to the new input. Setting the aux gain
 * sends it to the Usb2 input. Setting Level clamps the value to LevelRange, whose top comes from
 * the audiometer's first output.
 */
using System;
using System.Linq;
using Common.Config.TestSettings.Aud.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Core.Aud
{
    /// <summary>
    /// Talk forward: the operator's microphone to the patient, switched through the talk forward
    /// of the audiometer's device. Gains and level are kept in the monitor settings of the device;
    /// while active the microphone input is metered.
    /// </summary>
    public class TalkForward : PropertyChangeHelper, ITalkForward
    {
        /// <summary>Level range [dB] when the device gives no maximum.</summary>
        public const double DefaultMaxLevel = 100.0;

        protected readonly IAudiometer m_audiometer;
        protected readonly MonitorSettings m_monitorSettings;
        private bool m_isActive;
        private bool m_saveDefaultLevel;
        private double m_inputVuMeterLevel;
        private IStreamingDeviceInfo m_auxDevice;
        /// <summary>
        /// Holds the input the meter callback was registered on, so StopMeter unregisters from that
        /// input even after MicrophoneInput has changed.
        /// </summary>
        private InputType m_meteredInput;

        public TalkForward(IAudiometer audiometer, MonitorSettings monitorSettings)
        {
            m_audiometer = audiometer;
            m_monitorSettings = monitorSettings;
        }

        private IHardwareTalkForward HardwareTalkForward => m_audiometer?.TalkForward;

        private IRoutedHardwareDevice Device => m_audiometer?.Hardware?.Device as IRoutedHardwareDevice;

        /// <summary>
        /// With no hardware talk forward the capabilities count as None, so metering is skipped.
        /// </summary>
        protected bool HaveInputVuMeter => ((HardwareTalkForward?.Capabilities ?? TalkForwardCaps.None) & TalkForwardCaps.HaveInputVUMeter) != 0;

        protected bool HaveInputGain => ((HardwareTalkForward?.Capabilities ?? TalkForwardCaps.None) & TalkForwardCaps.HaveInputGain) != 0;

        /// <summary>The input of the selected microphone.</summary>
        private InputType MicrophoneInput => MicrophoneIndex == 1 ? InputType.Mic2 : InputType.Mic1;

        public bool IsActive
        {
            get => m_isActive;
            set
            {
                // Repeating the same value returns here, so the callback is never registered
                // twice.
                if (m_isActive == value)
                    return;
                m_isActive = value;
                if (HardwareTalkForward != null)
                    HardwareTalkForward.IsEnabled = value;
                if (value)
                {
                    ApplyInputGain();
                    StartMeter();
                }
                else
                {
                    StopMeter();
                }
                OnPropertyChanged(nameof(IsActive));
            }
        }

        public int MicrophoneNumber => m_audiometer?.MicrophoneNumber ?? 0;

        public int MicrophoneIndex
        {
            get => m_audiometer?.MicrophoneIndex ?? 0;
            set
            {
                // Without an audiometer the setter does nothing and the getter reports 0.
                if (m_audiometer == null || m_audiometer.MicrophoneIndex == value)
                    return;
                m_audiometer.MicrophoneIndex = value;
                m_monitorSettings.MicrophoneIndex = value;
                // Stopping must come before StartMeter, which overwrites m_meteredInput; starting
                // first would leave the old input's callback registered.
                if (m_isActive)
                {
                    StopMeter();
                    ApplyInputGain();
                    StartMeter();
                }
                OnPropertyChanged(nameof(MicrophoneIndex));
                // One gain value serves every microphone, but its range depends on the input, so
                // both are re-announced.
                OnPropertyChanged(nameof(InputGain));
                OnPropertyChanged(nameof(InputGainRange));
            }
        }

        public Tuple<double, double> InputGainRange => GetGainRange(MicrophoneInput);

        public double InputGain
        {
            get => m_monitorSettings.InputGain;
            set
            {
                if (m_monitorSettings.InputGain == value)
                    return;
                m_monitorSettings.InputGain = value;
                // The gain reaches the device even while talk forward is inactive, as far as the
                // capabilities allow.
                ApplyInputGain();
                OnPropertyChanged(nameof(InputGain));
            }
        }

        public IStreamingDeviceInfo AuxDevice
        {
            get => m_auxDevice;
            // The action stores the device's id in the settings, or null when the device is
            // cleared.
            set => SetProperty(value, ref m_auxDevice, () => m_monitorSettings.AuxDeviceId = value?.DeviceId);
        }

        public Tuple<double, double> AuxInputGainRange => GetGainRange(InputType.Usb2);

        public double AuxInputGain
        {
            get => m_monitorSettings.AuxInputGain;
            set
            {
                if (m_monitorSettings.AuxInputGain == value)
                    return;
                m_monitorSettings.AuxInputGain = value;
                // The aux gain goes straight to Usb2, without the capability check used for the
                // microphone gain.
                Device?.SetInputGain(InputType.Usb2, value);
                OnPropertyChanged(nameof(AuxInputGain));
            }
        }

        /// <summary>
        /// From 0 to the highest level the first output of the audiometer gives a microphone.
        /// </summary>
        public Tuple<double, double> LevelRange
        {
            get
            {
                var output = m_audiometer?.Outputs?.FirstOrDefault() ?? OutputType.Undefined;
                // The audiometer is dereferenced only when an output was found, and that implies
                // it is not null.
                var max = output == OutputType.Undefined ? DefaultMaxLevel : m_audiometer.GetAbsMaxLevel(output, SignalType.Microphone, 0);
                return Tuple.Create(0.0, max);
            }
        }

        /// <summary>
        /// The level is held within LevelRange.
        /// </summary>
        public double Level
        {
            get => m_monitorSettings.OutputLevel;
            set
            {
                var range = LevelRange;
                // Example: with a range of 0 to 90, a value of 120 becomes 90 and a value of -5
                // becomes 0. The comparison is made after clamping, so an out-of-range value equal
                // to the current clamped level raises nothing.
                var level = Math.Max(range.Item1, Math.Min(range.Item2, value));
                if (m_monitorSettings.OutputLevel == level)
                    return;
                m_monitorSettings.OutputLevel = level;
                OnPropertyChanged(nameof(Level));
            }
        }

        public bool SaveDefaultLevel { get => m_saveDefaultLevel; set => SetProperty(value, ref m_saveDefaultLevel); }

        public double InputVuMeterLevel => m_inputVuMeterLevel;

        private Tuple<double, double> GetGainRange(InputType input)
        {
            double min = 0, max = 0;
            // If there is no device, or the device reports no range, the result is (0, 0).
            return Device != null && Device.GetInputGainRange(input, ref min, ref max) ? Tuple.Create(min, max) : Tuple.Create(0.0, 0.0);
        }

        private void ApplyInputGain()
        {
            if (HaveInputGain)
                Device?.SetInputGain(MicrophoneInput, m_monitorSettings.InputGain);
        }

        private void StartMeter()
        {
            var vuMeter = m_audiometer?.VuMeter;
            if (!HaveInputVuMeter || vuMeter == null)
                return;
            m_meteredInput = MicrophoneInput;
            // The same handler is registered for each microphone input; OnVuLevel ignores which
            // input reported.
            vuMeter.RegisterCallback(m_meteredInput, OnVuLevel);
            vuMeter.IsActive = true;
        }

        private void StopMeter()
        {
            m_audiometer?.VuMeter?.UnRegisterCallback(m_meteredInput, OnVuLevel);
        }

        private void OnVuLevel(InputType input, double level)
        {
            m_inputVuMeterLevel = level;
            OnPropertyChanged(nameof(InputVuMeterLevel));
        }
    }
}
