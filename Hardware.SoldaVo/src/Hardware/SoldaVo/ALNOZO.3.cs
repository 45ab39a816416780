/*
 * Drives an audiometer-style device by keeping per-output-pin state (mixer lines, levels,
 * impedances) and several packed integer bit masks (AC switches, AC-out switches, routings,
 * envelopes) that most methods edit with bitwise OR and AND-NOT. SetRoutingValue and
 * ClearRoutingValues change a pin's mixer line and then resync that pin's routing and AC-out bits.
 * MuteOutputs edits envelope bits and pushes them with UpdateEnvelopes only when they changed.
 * SetLevel only records a level and queues the pin. SetHighPassFilter sets the switch bits that
 * GetHighPassFilterGain later reads. Closing turns off the LED, envelopes and some routings before
 * the base close and then clears the per-pin maps; disposal runs CloseEx(true) and then disposes
 * the audiometer, output and FFT controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.Interfaces.Core;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Tools;
using Core;
using Core.Common;
using Hardware.SoldaVo.Properties;
using Hardware.CommonHardware;
using Hardware.CommonHardware.Devices;
using Core.RemHit;
using Core.Aud;
using Common.Interfaces.Core.Types;
using Common.Interfaces.Hardware;

using EnvelopeName = Hardware.CommonHardware.InternalEnvelopes;
using OUTPIN = Common.Interfaces.Hardware.OutputPinType;
using OUT = Common.Interfaces.Enums.OutputType;
using MIXLINE = Hardware.SoldaVo.ALNOZOMixerLine;
using LIMITS = Hardware.SoldaVo.DeviceSpecification;


namespace Hardware.SoldaVo
{
    public partial class ALNOZO : BtAvantHardwareDevice, IAudHardwareDevice, IRemHardwareDevice, IBtRemHardwareDevice
    {
        /// <summary>
        /// Mixer line for audiometer.
        /// </summary>
        internal Dictionary<OUTPIN, ALNOZOMixerLine> m_mixerLines;

        /// <summary>
        /// Flags indicating use of extra gain.
        /// </summary>
        internal Dictionary<OUTPIN, bool> m_useExtraGain;

        /// <summary>
        /// Current levels.
        /// </summary>
        internal Dictionary<OUTPIN, double> m_levels;

        /// <summary>
        /// Levels that need update.
        /// </summary>
        internal List<OUTPIN> m_levelsThatNeedUpdate;

        /// <summary>
        /// Impedances.
        /// </summary>
        internal Dictionary<OUTPIN, int> m_impedance;

        /// <summary>
        /// Last set ledcolor.
        /// </summary>
        internal LedColors m_ledColor;
        // switches
        internal int m_acSwitches;                          // ac switches
        internal int m_prevAcSwitches;                      // previous ac switches
        /// <summary>
        /// Holds the AcOutSwitchMask bits of each pin whose last routing value was below
        /// MUTE_DAMPING; ClearRoutingValues removes a pin's bits.
        /// </summary>
        internal int m_acOutSwitches;                       // external routings
        internal int m_prevAcOutSwitches;                   // prev external routings
        internal int m_acOutAttnSwitches;                   // input attenuator switches
        internal int m_prevAcOutAttnSwitches;              // prev input attenuator switches
        internal int m_acOutputSuspended;                   // output buffers suspended flags

        /// <summary>
        /// OR of RoutingMask bits for every pin whose mixer line is routed to any input; CloseEx
        /// clears bits 0x35 (bits 0, 2, 4 and 5) when it is not a quick open.
        /// </summary>
        internal int m_routings;
        internal int m_prevRoutings;
        internal double m_prevMicGain;                      // talk microphone gain.
        internal Int16[] m_probeStatus = new Int16[2];      // internal probe status
        /// <summary>
        /// OR of pin EnvelopeMask values; MuteOutputs edits it and CloseEx zeroes it before pushing
        /// it with UpdateEnvelopes.
        /// </summary>
        internal int m_envelopes;                           // envelopes.
        internal int m_setEnvelopes;
        internal int m_prevEnvelopes;               // previous envelopes.
        internal int m_prevBcDacValue;              // previous bone conductor dac value.
        internal int m_ffAmpAttenuator;             // feedforward amp attenuator value.
        internal AudiometerEpromStorage m_epromStorage;     // eprom settings storage
        internal IRemHitCalibration m_remCalibration;               // rem calibration info
        internal IHardwarePowerMonitor m_hardwarePowerMonitor = null;
        internal BaseHardwarePower m_hardwarePower;
        internal ALNOZOSoundMonitor m_monitor = null;
        internal IRemProbeStateMonitor m_remProbeStateMonitor = null;
        internal IProbeMonitor m_probeMonitor = null;
        internal IAudiometer m_audiometer;
        /// <summary>
        /// Returned unchanged by the Outputs property.
        /// </summary>
        internal IList<OUT> m_supportedOutputs;
        internal IOutputControl m_outputControl;
        internal IPlaybackControl m_playbackControl;
        internal IFftControl m_fftControl;
        internal bool m_useProbeLeds;
        internal int m_firmwareVersion;
        internal GainPoint[] m_referenceCaibrationCurve;
        internal Dictionary<Common.Interfaces.Enums.InputType, double> m_vuLevels;



        /// <summary>
        /// ORs together the EnvelopeMask of every mixer line that has an actual signal, so lines
        /// without a signal add nothing; with no lines, or none with a signal, the result is 0.
        /// </summary>
        internal int CalcEnvelopeMask()
        {
            var result = 0;
            foreach (var item in m_mixerLines.Values)
            {
                if (item.HaveActualSignal)
                {
                    result |= (int)item.OutputType.EnvelopeMask();
                }
            }

            return result;
        }


        internal int SetDampingAmp(OUTPIN outputType, double level)
        {
            // Passes the single level as both level arguments of the three-argument overload.
            return SetDampingAmp(outputType, level, level);
        }

        //  High-pass filter controls.
        internal double GetHighPassFilterGain(OUTPIN outputType, int frequency)
        {
            // A pin with neither of the two low bits set gets no filter gain.
            if (((int)outputType & 3) == 0)
            {
                return 0;
            }
            // Keeps bits 0, 1, 29 and 30 of the pin value so it can be matched against the
            // headphone and cable pins below.
            var pin = (int)outputType & 0x60000003;

            // Right pins map to bit 2 and left pins to bit 8, the same bits SetHighPassFilter sets
            // when the frequency is at least 6000 Hz.
            var switches4000 = pin switch
            {
                (int)OUTPIN.HeadphoneRight or (int)OUTPIN.CableRight => 2,
                (int)OUTPIN.HeadphoneLeft or (int)OUTPIN.CableLeft => 8,
                _ => 0
            };

            var switches6000 = pin switch
            {
                (int)OUTPIN.HeadphoneRight or (int)OUTPIN.CableRight => 2,
                (int)OUTPIN.HeadphoneLeft or (int)OUTPIN.CableLeft => 8,
                _ => 0
            };

            // Both tables give the same mask, so this is true when the pin's bit is set in
            // m_acSwitches; for example a right headphone with m_acSwitches 0x42 gives 0x42 & 2 =
            // 2, which equals 2. A pin that matches neither table gives mask 0, and 0 == 0 is also
            // true.
            if ((m_acSwitches & switches4000) == switches6000)
            {
                return CalcHighPassFilterGain(outputType, frequency);

            }
            return 0;
        }


        internal string GetProbeText()
        {
            // Stays null when there is no probe monitor or no side is ready, so callers can get
            // null instead of an empty string.
            String result = null;
            if (m_remProbeStateMonitor != null)
            {
                // Index 0 is the left side and 1 the right side, both cast to Earside.
                for (var i = 0; i < 2; ++i)
                {
                    if (m_remProbeStateMonitor.IsReady((Earside)i))
                    {
                        string side;
                        var s = m_remProbeStateMonitor.GetSerial((Earside)i);
                        var c = m_remProbeStateMonitor.GetBatteryCharge((Earside)i);
                        string charge;
                        // Charge text is added only when the monitor reports a value, for example
                        // " Charge: 80%".
                        if (c != null)
                        {
                            charge = String.Format(" Charge: {0}%", c);
                        }
                        else
                        {
                            charge = string.Empty;
                        }
                        string ss;
                        if (!String.IsNullOrEmpty(s))
                        {
                            ss = String.Format(" s/n: {0}", s);
                        }
                        else
                        {
                            ss = string.Empty;
                        }
                        if (i == 0)
                        {
                            side = "Left";
                        }
                        else
                        {
                            side = "Right";
                        }
                        // Appending to a null string works in C# because null concatenates as
                        // empty; each ready side adds one line such as "Left Probe: s/n: 123
                        // Charge: 80%\n".
                        result += String.Format("{0} Probe: {1}{2}\n", side, ss, charge);
                    }
                }
            }

            return result;
        }


        protected override OUTPIN GetOutputPin(OUT outputType)
        {
            // All three microphone-out variants share the single MicOut pin; every other output
            // type is resolved by the base class.
            switch (outputType)
            {
                case OUT.MicOut:
                case OUT.MicOutLeft:
                case OUT.MicOutRight:
                    return OUTPIN.MicOut;
            }

            return base.GetOutputPin(outputType);
        }

        /// <summary>
        /// Frees core managed resources not used any more.
        /// </summary>
        void CleanUpManagedResources_()
        {
            // Runs the shutdown close first, while the controls still exist, so the device is
            // switched off before they are disposed.
            CloseEx(true);
            // Setting each field to null after disposing means a repeated cleanup skips these
            // calls through the ?. operator.
            m_audiometer?.Dispose();
            m_audiometer = null;
            m_outputControl?.Dispose();
            m_outputControl = null;
            m_fftControl?.Dispose();
            m_fftControl = null;
        }

        /// <summary>
        /// Releases resources when the device is disposed.
        /// </summary>
        void ResetState_()
        {
            // Disposal cleanup is the same as CleanUpManagedResources_.
            CleanUpManagedResources_();
        }

        /// <inheritdoc />
        public override void Close()
        {
            // An ordinary close is the non-shutdown form of CloseEx.
            CloseEx(false);
        }


        /// <inheritdoc />
        public override void CloseEx(bool shutdown)
        {
            if (IsOpen)
            {
                lock (this)
                {
                    // A quick-open session skips the hardware teardown: LED off, all envelopes
                    // zeroed and pushed without waiting, and routing bits 0x35 cleared and pushed.
                    if (!m_isQuickOpen)
                    {
                        SetLed(LedColors.Off);
                        m_envelopes = 0;
                        UpdateEnvelopes(false);
                        m_routings &= ~0x35;
                        UpdateRoutings();
                    }
                    // The base close runs after the device outputs are silenced and before the
                    // local maps are emptied.
                    base.CloseEx(shutdown);
                    m_mixerLines.Clear();
                    m_levels.Clear();
                    // The VU level map can be null, so it is cleared only when present.
                    m_vuLevels?.Clear();
                    m_epromStorage = null;
                    m_remCalibration = null;
                }
            }
            else
            {
                base.CloseEx(shutdown);
            }
        }


        /// <inheritdoc />
        public override void SetLevel(OUT outputType, double level)
        {
            // Calls made while the device is closed are ignored.
            if (IsOpen)
            {
                lock (this)
                {
                    var output = GetOutputPin(outputType);
                    m_levels[output] = level;
                    // The pin is queued at most once however many times its level changes, and
                    // only the newest level is kept in m_levels; nothing is written to the device
                    // here.
                    if (!m_levelsThatNeedUpdate.Contains(output))
                    {
                        m_levelsThatNeedUpdate.Add(output);
                    }
                }
            }
        }


        /// <inheritdoc />
        public override void SetRoutingValue(OUT outputType, InputType inputType, double value)
        {
            // A both-sides output is split into its right and left outputs, each handled by a
            // recursive call with the same value.
            if (outputType.IsLikeBoth())
            {
                outputType = outputType.Output();
                SetRoutingValue(outputType | OUT.Right, inputType, value);
                SetRoutingValue(outputType | OUT.Left, inputType, value);
                return;
            }

            // Any value below MUTE_DAMPING counts as unmuted and turns the pin's AC-out switch bit
            // on.
            var unmute = value < BaseHardwareDevice.MUTE_DAMPING;

            var output = GetOutputPin(outputType);
            var mixerLine = GetMixerLine(output);
            // A pin without a mixer line is left unchanged.
            if (mixerLine != null)
            {
                mixerLine.SetExternalDamping(GetInputPin(inputType), value);
                // The routing bit follows the mixer line's state after the new damping, so muting
                // the last routed input clears it.
                if (mixerLine.IsRoutedToAny)
                {
                    var result = output.RoutingMask();
                    m_routings |= result;
                }
                else
                {
                    var result = ~output.RoutingMask();
                    m_routings &= result;
                }
                if (unmute)
                {
                    var result = output.AcOutSwitchMask();
                    m_acOutSwitches |= result;
                }
                else
                {
                    var result = ~output.AcOutSwitchMask();
                    m_acOutSwitches &= result;
                }
                // If any mixer line is routed to a microphone input, the BT close timer is stopped
                // and bits 0 and 2 (value 5) are set in m_btSwitches; the loop stops at the first
                // match.
                foreach (var item in m_mixerLines.Values)
                {
                    if (item.IsRoutedTo(InputPinType.Mic1) || item.IsRoutedTo(InputPinType.Mic2) || item.IsRoutedTo(InputPinType.MicFeedback) || item.IsRoutedTo(InputPinType.Mic3))
                    {
                        StopBTCloseTimer();
                        m_btSwitches |= 5;
                        break;
                    }
                }
            }
        }


        /// <inheritdoc />
        public override void ClearRoutingValues(OUT outputType)
        {
            // A both-sides output is split the same way as in SetRoutingValue.
            if (outputType.IsLikeBoth())
            {
                outputType = outputType.Output();
                ClearRoutingValues(outputType | OUT.Right);
                ClearRoutingValues(outputType | OUT.Left);
                return;
            }
            var output = GetOutputPin(outputType);
            var mixerLine = GetMixerLine(output);
            if (mixerLine != null)
            {
                // Mutes every external damping on the line and then clears both the routing and
                // AC-out bits of the pin.
                mixerLine.MuteExternalDampings();
                var result = ~output.RoutingMask();
                m_routings &= result;
                var result2 = ~output.AcOutSwitchMask();
                m_acOutSwitches &= result2;
            }
        }

        /// <inheritdoc />
        public override void SetProbeLed(Earside side, LedColors ledColor)
        {
        }

        /// <inheritdoc />
        public override bool UseProbeLeds
        {
            get => m_useProbeLeds;
            set => m_useProbeLeds = value;
        }

        /// <inheritdoc />
        public override bool MuteOutputs(IList<OUT> outputTypes, bool mute, bool wait)
        {
            // IsOpen is checked again inside the lock because the device can be closed between the
            // first check and taking the lock.
            if (!IsOpen)
            {
                return false;
            }
            lock (this)
            {
                if (!IsOpen)
                {
                    return false;
                }

                var prevEnvelopes = m_envelopes;
                // A null list means every output: muting sets no envelopes and unmuting sets all
                // of them.
                if (outputTypes == null)
                {
                    var result = (mute) ? Envelopes.None : Envelopes.All;
                    m_envelopes = (int)result;
                }
                else
                {
                    foreach (var item in outputTypes)
                    {
                        // A both-sides item expands to its right and left pins, so both envelope
                        // bits change.
                        var pins = item.IsLikeBoth()
                            ? new[] { GetOutputPin(item.Output() | OUT.Right), GetOutputPin(item.Output() | OUT.Left) }
                            : new[] { GetOutputPin(item) };
                        foreach (var pin in pins)
                        {
                            if (mute)
                            {
                                m_envelopes &= ~pin.EnvelopeMask();
                            }
                            else
                            {
                                m_envelopes |= pin.EnvelopeMask();
                            }
                        }
                    }
                }

                // The return value tells whether the envelope mask changed; UpdateEnvelopes is
                // called only in that case.
                var update = prevEnvelopes != m_envelopes;
                if (update)
                {
                    UpdateEnvelopes(wait);
                }
                return update;
            }
            
        }


        /// <inheritdoc />
        public override bool MuteInput(OUT outputType, InputType inputType, bool mute)
        {
            var pin = GetInputPin(inputType);
            var result = false;
            // The right half uses the pin for the output with its left bit cleared, and the left
            // half does the reverse; both halves run, and a missing mixer line counts as no
            // change.
            if (((int)outputType & (int)OUT.Right) != 0 && GetMixerLine(GetOutputPin(outputType & ~OUT.Left))?.MuteInput(pin, mute) == true)
            {
                result = true;
            }
            if (((int)outputType & (int)OUT.Left) != 0 && GetMixerLine(GetOutputPin(outputType & ~OUT.Right))?.MuteInput(pin, mute) == true)
            {
                result = true;
            }

            return result;
        }

        /// <inheritdoc />
        public override bool GetInputGainRange(Common.Interfaces.Enums.InputType inputType, ref double min, ref double max)
        {
            // Only Mic2 and MicrophoneFeedback report a 0 to 30 range; other inputs return false
            // and leave min and max unchanged.
            switch (inputType)
            {
                case Common.Interfaces.Enums.InputType.Mic2:
                case Common.Interfaces.Enums.InputType.MicrophoneFeedback:
                    min = 0;
                    max = 30;
                    return true;
            }
            return false;
        }

        /// <inheritdoc />
        public sealed override IList<OUT> Outputs => m_supportedOutputs;

        /// <summary>
                /// Sets high pass frequency.
                /// </summary>
                /// <param name="outputType">Output channel or NONE for talk microphone.</param>
                /// <param name="frequency">Frequency in Hz.</param>
                /// <returns>True if the high pass filter is used.</returns>
        public override bool SetHighPassFilter(OUT outputType, int frequency)
        {
            // An output with neither the right nor the left bit set returns false without touching
            // the switches.
            if (((int)outputType & 3) == 0)
            {
                return false;
            }

            var flag1 = false;
            var flag2 = false;

            // Two thresholds set two switches: at least 6000 Hz sets flag1 and at least 8000 Hz
            // also sets flag2. For example, 7000 Hz on the right output sets bit 2, clears bit 64
            // and returns true; 4000 Hz clears both bits and returns false.
            if (frequency >= 6000)
            {
                flag1 = true;
            }

            if (frequency >= 8000)
            {
                flag2 = true;
            }
            // The right output uses bits 64 and 2 of m_acSwitches, and the left output uses bits
            // 128 and 8.
            if (((int)outputType & (int)OUT.Right) != 0)
            {
                if (flag2)
                {
                    m_acSwitches |= 64;
                }
                else
                {
                    m_acSwitches &= ~64;
                }

                if (flag1)
                {
                    m_acSwitches |= 2;
                }
                else
                {
                    m_acSwitches &= ~2;
                }
            }

            if (((int)outputType & (int)OUT.Left) != 0)
            {
                if (flag2)
                {
                    m_acSwitches |= 128;
                }
                else
                {
                    m_acSwitches &= ~128;
                }

                if (flag1)
                {
                    m_acSwitches |= 8;
                }
                else
                {
                    m_acSwitches &= ~8;
                }
            }


            // The result reflects only the 6000 Hz threshold; the switch bits are stored but not
            // sent to the device here.
            return flag1;
        }

        public override int TalkMicrophoneNumber => 1;

        public override int RemMicrophoneNumber => 2;

        /// <summary>
                /// Sets impedance.
                /// </summary>
                /// <param name="outputType">phones to be changed</param>
                /// <param name="impedance">value to be changed</param>
        public override void SetImpedance(OUT outputType, int? impedance)
        {
            lock (this)
            {
                // The key is the pin after Output(), so output types that resolve to the same pin
                // share one impedance entry.
                var outputPin = GetOutputPin(outputType).Output();
                // A null impedance removes the pin's entry instead of storing a value.
                if (impedance != null)
                {
                    m_impedance[outputPin] = (int)impedance;
                }
                else
                {
                    m_impedance.Remove(outputPin);
                }
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Releases managed or unmanaged resources depending on given parameter.
        /// </summary>
        /// <param name="disposing">Indicates the type of the resources to release.</param>
        protected override void Dispose(bool disposing)
        {
            // Both branches clean up and then call the base Dispose in finally, so the base class
            // is always disposed even if the cleanup throws.
            if (disposing) // release managed resource
            {
                try
                {
                    ResetState_();
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else // release unmanaged resources
            {
                try
                {
                    CleanUpManagedResources_();
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }
        #endregion
    }
}
