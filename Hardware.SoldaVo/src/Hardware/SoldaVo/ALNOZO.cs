/*
 * Keeps the device's output, routing and filter state as integer bitmasks, and changes that state
 * under output and input type requests. Public output types are first mapped to internal pins with
 * GetOutputPin. Each pin then resolves to a mixer line, an envelope bit, a routing bit, an AC
 * output switch bit or a high-pass bit. The shared fields m_envelopes, m_routings,
 * m_acOutSwitches, m_acSwitches and m_btSwitches are edited by several setters, but only
 * MuteOutputs and CloseEx call UpdateEnvelopes or UpdateRoutings. CloseEx runs its hardware
 * updates first, then base.CloseEx, then clears the mixer lines, levels and probe state. Some
 * members take lock(this), while the routing, filter and input-mute setters do not.
 */
namespace Hardware.SoldaVo
{
    using Common.Interfaces;
    using Common.Interfaces.Core.RemHit;
    using Common.Interfaces.Enums;
    using Common.Interfaces.Hardware;
    using Hardware.CommonHardware;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    public partial class ALNOZO : BtAvantHardwareDevice, IAudHardwareDevice, IRemHardwareDevice, IBtRemHardwareDevice, IBtHardwareDevice
    {
        /// <summary>
        /// ORs together the envelope bits of every mixer line that reports an actual signal, giving
        /// 0 when no line has one. It reads m_mixerLines without taking the lock.
        /// </summary>
        internal int CalcEnvelopeMask()
        {
            int num = 0;
            foreach (ALNOZOMixerLine line in this.m_mixerLines.Values)
            {
                if (line.HaveActualSignal)
                {
                    num |= PinMasks.ToEnvelopeBits(line.OutputType);
                }
            }
            // Keeps this instance reachable until the mask is complete.
            GC.KeepAlive(this);
            return num;
        }

        public override HardwareCaps Capabilities
        {
            get
            {
                return base.Capabilities;
            }
        }

        public override void Close()
        {
            base.Close();
        }

        /// <summary>
        /// When the device is open, the work runs under the lock, and the hardware updates are
        /// issued before base.CloseEx is called. When it is not open, only base.CloseEx runs.
        /// </summary>
        public override void CloseEx([MarshalAs(UnmanagedType.U1)] bool shutdown)
        {
            if (base.IsOpen)
            {
                lock (this)
                {
                    // A quick-opened device skips the LED, envelope and routing updates and goes
                    // straight to the base close.
                    if (!this.m_isQuickOpen)
                    {
                        base.SetLed(LedColors.Blue);
                        // All envelope bits are cleared and pushed at once with wait set to false.
                        this.m_envelopes = 0;
                        this.UpdateEnvelopes(false);
                        // -54 is ~0x35, so the routing bits 0x1, 0x4, 0x10 and 0x20 are cleared
                        // and the bits 0x2 and 0x8 are kept before UpdateRoutings sends the
                        // result.
                        this.m_routings &= -54;
                        this.UpdateRoutings();
                    }
                    base.CloseEx(shutdown);
                    // The per-session collections are cleared after the base close, so a later
                    // open starts with no mixer lines or stored levels.
                    this.m_mixerLines.Clear();
                    this.m_levels.Clear();
                    // m_vuLevels may be null, while m_mixerLines and m_levels are cleared without
                    // a check.
                    if (this.m_vuLevels != null)
                    {
                        this.m_vuLevels.Clear();
                    }
                    this.m_epromStorage = null;
                    // The ProbeGainHint setter ignores None, so this is the only shown place that
                    // puts the hint back to None.
                    this.m_probeGainHint = GainHintType.None;
                }
            }
            else
            {
                base.CloseEx(shutdown);
            }
        }

        /// <summary>
        /// Uses the same level for both level arguments of the three-argument overload.
        /// </summary>
        internal int SetDampingAmp(OutputPinType outputType, double level)
        {
            return this.SetDampingAmp(outputType, level, level);
        }

        /// <summary>
        /// Only records the level for the pin and queues the pin for a later update; nothing is
        /// sent to the device here. The call is ignored while the device is closed.
        /// </summary>
        public override void SetLevel(OutputType outputType, double level)
        {
            if (base.IsOpen)
            {
                lock (this)
                {
                    // Output types that map to the same pin share one entry, so the last level
                    // written wins.
                    OutputPinType key = this.GetOutputPin(outputType);
                    this.m_levels[key] = level;
                    // The queue holds each pin once however many times the level is set before it
                    // is processed.
                    if (!this.m_levelsThatNeedUpdate.Contains(key))
                    {
                        this.m_levelsThatNeedUpdate.Add(key);
                    }
                }
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Updates the mixer line's external damping, then recomputes the routing bit and the AC
        /// output switch bits for that pin. It only edits the fields and pushes nothing to the
        /// device.
        /// </summary>
        public override void SetRoutingValue(OutputType outputType, InputType inputType, double value)
        {
            // A both-sided type is reduced with Output() and applied twice, once with Left and
            // once with Right, so each side follows the single-sided path.
            if (outputType.IsLikeBoth())
            {
                outputType = outputType.Output();
                this.SetRoutingValue(outputType | OutputType.Left, inputType, value);
                this.SetRoutingValue(outputType | OutputType.Right, inputType, value);
            }
            else
            {
                // Values below MUTE_DAMPING set the pin's AC output switch bits further down, and
                // other values clear them.
                bool flag = value < BaseHardwareDevice.MUTE_DAMPING;
                OutputPinType type = this.GetOutputPin(outputType);
                ALNOZOMixerLine line2 = this.GetMixerLine(type);
                // A pin with no mixer line leaves every bitmask unchanged.
                if (line2 != null)
                {
                    line2.SetExternalDamping(this.GetInputPin(inputType), value);
                    if (line2.IsRoutedToAny)
                    {
                        int num4 = 0;
                        // -1610612737 is ~0x60000000, which strips the two side bits before the
                        // pin is matched. For example, pin 0x20000004 matches case 4 and gives
                        // routing bit 4, pins 1 and 2 both give 0x20, and an unlisted pin gives 0,
                        // which changes nothing.
                        switch (((int)type) & -1610612737)
                        {
                            case 1:
                            case 2:
                                num4 = 0x20;
                                break;

                            case 4:
                                num4 = 4;
                                break;

                            case 8:
                                num4 = 1;
                                break;

                            case 0x10:
                                num4 = 0x10;
                                break;

                            case 0x20:
                                num4 = 2;
                                break;

                            case 0x40:
                                num4 = 8;
                                break;
                        }
                        // The line's routing bit is set while the line routes to any input, and
                        // the branch below clears it once the line routes to none.
                        this.m_routings |= num4;
                    }
                    else
                    {
                        int num3 = 0;
                        switch (((int)type) & -1610612737)
                        {
                            case 1:
                            case 2:
                                num3 = 0x20;
                                break;

                            case 4:
                                num3 = 4;
                                break;

                            case 8:
                                num3 = 1;
                                break;

                            case 0x10:
                                num3 = 0x10;
                                break;

                            case 0x20:
                                num3 = 2;
                                break;

                            case 0x40:
                                num3 = 8;
                                break;
                        }
                        this.m_routings &= ~num3;
                    }
                    if (flag)
                    {
                        int num2 = 0;
                        // Each AC output switch bit needs both a side bit and pin bit 1 or 2.
                        // 0x20000001 gives 1, 0x40000001 gives 2, 0x20000002 gives 4 and
                        // 0x40000002 gives 8, and a pin with neither low bit gives 0.
                        if ((((int)type) & 0x20000001) == 0x20000001)
                        {
                            num2 = 1;
                        }
                        if ((((int)type) & 0x40000001) == 0x40000001)
                        {
                            num2 |= 2;
                        }
                        if ((((int)type) & 0x20000002) == 0x20000002)
                        {
                            num2 |= 4;
                        }
                        if ((((int)type) & 0x40000002) == 0x40000002)
                        {
                            num2 |= 8;
                        }
                        this.m_acOutSwitches |= num2;
                    }
                    else
                    {
                        int num = 0;
                        if ((((int)type) & 0x20000001) == 0x20000001)
                        {
                            num = 1;
                        }
                        if ((((int)type) & 0x40000001) == 0x40000001)
                        {
                            num |= 2;
                        }
                        if ((((int)type) & 0x20000002) == 0x20000002)
                        {
                            num |= 4;
                        }
                        if ((((int)type) & 0x40000002) == 0x40000002)
                        {
                            num |= 8;
                        }
                        this.m_acOutSwitches &= ~num;
                    }
                    // After any routing change, the scan checks whether any mixer line routes from
                    // one of the four microphone inputs. It stops at the first match.
                    foreach (ALNOZOMixerLine line in this.m_mixerLines.Values)
                    {
                        if (line.IsRoutedTo(InputPinType.CoreMic) || line.IsRoutedTo(InputPinType.ProbeMic) || line.IsRoutedTo(InputPinType.BTMic) || line.IsRoutedTo(InputPinType.BTLEMic))
                        {
                            base.StopBTShutdownTimer();
                            // This sets bits 0x1 and 0x4 of m_btSwitches. No shown path clears
                            // them when microphone routing is later removed.
                            this.m_btSwitches |= 5;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mutes every external damping on the pin's mixer line and clears the same routing bit and
        /// AC output switch bits that SetRoutingValue sets. A pin with no mixer line is left alone.
        /// </summary>
        public override void ClearRoutingValues(OutputType outputType)
        {
            if (outputType.IsLikeBoth())
            {
                outputType = outputType.Output();
                this.ClearRoutingValues(outputType | OutputType.Left);
                this.ClearRoutingValues(outputType | OutputType.Right);
            }
            else
            {
                int num;
                OutputPinType type = this.GetOutputPin(outputType);
                ALNOZOMixerLine line = this.GetMixerLine(type);
                if (line != null)
                {
                    line.MuteExternalDampings();
                    num = 0;
                    switch (((int)type) & -1610612737)
                    {
                        case 1:
                        case 2:
                            num = 0x20;
                            break;

                        case 4:
                            num = 4;
                            break;

                        case 8:
                            num = 1;
                            break;

                        case 0x10:
                            num = 0x10;
                            break;

                        case 0x20:
                            num = 2;
                            break;

                        case 0x40:
                            num = 8;
                            break;
                    }
                    this.m_routings &= ~num;
                    num = 0;
                    if ((((int)type) & 0x20000001) == 0x20000001)
                    {
                        num = 1;
                    }
                    if ((((int)type) & 0x40000001) == 0x40000001)
                    {
                        num |= 2;
                    }
                    if ((((int)type) & 0x20000002) == 0x20000002)
                    {
                        num |= 4;
                    }
                    if ((((int)type) & 0x40000002) == 0x40000002)
                    {
                        num |= 8;
                    }
                    this.m_acOutSwitches &= ~num;
                    GC.KeepAlive(this);
                }
            }
        }

        public override void SetProbeLed(Common.Interfaces.Enums.Earside side, LedColors ledColor)
        {
        }

        /// <summary>
        /// Sets or clears envelope bits for the listed outputs; a set bit means the output is not
        /// muted. It returns true only when the mask actually changed, and only then pushes it with
        /// UpdateEnvelopes(wait). It returns false when the device is closed.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool MuteOutputs(IList<OutputType> outputTypes, [MarshalAs(UnmanagedType.U1)] bool mute, [MarshalAs(UnmanagedType.U1)] bool wait)
        {
            bool flag;
            OutputType output;
            if (!base.IsOpen)
            {
                return false;
            }
            lock (this)
            {
                // The open check is repeated inside the lock because a CloseEx on another thread
                // may have finished between the first check and taking the lock.
                if (!base.IsOpen)
                {
                    return false;
                }
                // This snapshot is compared with the final mask to decide whether anything
                // changed.
                int envelopes = this.m_envelopes;
                if (outputTypes == null)
                {
                    // A null list means all outputs: unmuting sets the low 14 bits (0x3fff), and
                    // muting clears the whole mask.
                    this.m_envelopes = (ushort) (!mute ? 0x3fff : 0);
                }
                else
                {
                    IEnumerator<OutputType> enumerator = outputTypes.GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            output = enumerator.Current;
                            // A both-sided output is changed on its Left pin and its Right pin. A
                            // single-sided output changes only its own pin's envelope bits.
                            if (output.IsLikeBoth())
                            {
                                output = output.Output();
                                if (!mute)
                                {
                                    this.m_envelopes = (ushort) (this.m_envelopes | PinMasks.ToEnvelopeBits(this.GetOutputPin(output | OutputType.Left)));
                                    this.m_envelopes = (ushort) (this.m_envelopes | PinMasks.ToEnvelopeBits(this.GetOutputPin(output | OutputType.Right)));
                                    continue;
                                }
                                this.m_envelopes = (ushort) (this.m_envelopes & ~PinMasks.ToEnvelopeBits(this.GetOutputPin(output | OutputType.Left)));
                                this.m_envelopes = (ushort) (this.m_envelopes & ~PinMasks.ToEnvelopeBits(this.GetOutputPin(output | OutputType.Right)));
                                continue;
                            }
                            if (!mute)
                            {
                                this.m_envelopes = (ushort) (this.m_envelopes | PinMasks.ToEnvelopeBits(this.GetOutputPin(output)));
                                continue;
                            }
                            this.m_envelopes = (ushort) (this.m_envelopes & ~PinMasks.ToEnvelopeBits(this.GetOutputPin(output)));
                        }
                    }
                    finally
                    {
                        if (enumerator != null)
                        {
                            enumerator.Dispose();
                        }
                    }
                }
                // Repeating a mute that is already in effect returns false and sends nothing to
                // the device.
                if ((flag = envelopes != this.m_envelopes))
                {
                    this.UpdateEnvelopes(wait);
                }
            }
            return flag;
        }

        /// <summary>
        /// Mutes or unmutes one input on each side named by outputType. Bit 0x20000000 selects the
        /// line reached with Right removed, and bit 0x40000000 selects the line reached with Left
        /// removed. It returns true if either line reports a change.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool MuteInput(OutputType outputType, InputType inputType, [MarshalAs(UnmanagedType.U1)] bool mute)
        {
            ALNOZOMixerLine line;
            ALNOZOMixerLine line2;
            InputPinType type = this.GetInputPin(inputType);
            bool flag = false;
            if ((((int) outputType) & 0x20000000) != 0)
            {
                line2 = this.GetMixerLine(this.GetOutputPin(outputType & ~OutputType.Right));
                if (line2 != null)
                {
                    // Both sides are always tried, so a change on the first side does not skip the
                    // second.
                    if (line2.MuteInput(type, mute))
                    {
                        flag = true;
                    }
                }
            }
            if ((((int) outputType) & 0x40000000) != 0)
            {
                line = this.GetMixerLine(this.GetOutputPin(outputType & ~OutputType.Left));
                if (line != null)
                {
                    if (line.MuteInput(type, mute))
                    {
                        flag = true;
                    }
                }
            }
            GC.KeepAlive(this);
            return flag;
        }

        /// <summary>
        /// ProbeMic and Reference report a range of 0 to 30 and return true. Other inputs return
        /// false and leave min and max as the caller passed them.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool GetInputGainRange(InputType inputType, ref double min, ref double max)
        {
            switch (inputType)
            {
                case InputType.ProbeMic:
                case InputType.Reference:
                    min = 0.0;
                    max = 30.0;
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns 0.0 unless the pin uses pin bit 1 or 2 and its side's high-pass bit is set in
        /// m_acSwitches. In that case CalcHighPassFilterGain provides the gain.
        /// </summary>
        internal double GetHighPassFilterGain(OutputPinType outputType, int frequency)
        {
            if ((((int) outputType) & 3) == 0)
            {
                return 0.0;
            }
            int num = this.m_acSwitches;
            int num2 = 0;
            // The side bits pick the required switch: 2 for side 0x20000000 and 8 for side
            // 0x40000000. For example, pin 0x40000002 with bit 8 cleared returns 0.0.
            switch (((int) outputType) & 0x60000003)
            {
                case 0x20000001:
                case 0x20000002:
                    num2 = 2;
                    break;

                case 0x40000001:
                case 0x40000002:
                    num2 = 8;
                    break;
            }
            int num3 = 0;
            switch (((int) outputType) & 0x60000003)
            {
                case 0x20000001:
                case 0x20000002:
                    num3 = 2;
                    break;

                case 0x40000001:
                case 0x40000002:
                    num3 = 8;
                    break;
            }
            // num2 and num3 are the same mask, so this tests that the bit is set. A pin with no
            // side bit, or with both, gets 0 for each mask, always passes, and goes on to the
            // calculation.
            if ((num & num2) != num3)
            {
                return 0.0;
            }
            GC.KeepAlive(this);
            return this.CalcHighPassFilterGain(outputType, frequency);
        }

        /// <summary>
        /// Sets the high-pass bits of m_acSwitches from the frequency for each side named by
        /// outputType. It does not take the lock and does not push to the device.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SetHighPassFilter(OutputType outputType, int frequency)
        {
            if ((((int) outputType) & 3) == 0)
            {
                return false;
            }
            bool flag = false;
            bool flag2 = false;
            // At 6000 (0x1770) or more the lower bit is set, and at 8000 (0x1f40) or more the
            // upper bit is set as well. For example, 7000 sets bit 2 and clears 0x40 on side
            // 0x20000000.
            flag = frequency >= 0x1770;
            flag2 = frequency >= 0x1f40;
            // Side 0x20000000 uses bits 2 and 0x40, and side 0x40000000 uses bits 8 and 0x80. Each
            // bit below its threshold is cleared.
            if ((((int) outputType) & 0x20000000) != 0)
            {
                if (flag2)
                {
                    this.m_acSwitches |= 0x40;
                }
                else
                {
                    this.m_acSwitches &= -65;
                }
                if (flag)
                {
                    this.m_acSwitches |= 2;
                }
                else
                {
                    this.m_acSwitches &= -3;
                }
            }
            if ((((int) outputType) & 0x40000000) != 0)
            {
                if (flag2)
                {
                    this.m_acSwitches |= 0x80;
                }
                else
                {
                    this.m_acSwitches &= -129;
                }
                if (flag)
                {
                    this.m_acSwitches |= 8;
                }
                else
                {
                    this.m_acSwitches &= -9;
                }
            }
            // The result only reports whether the 6000 threshold was reached. A type with pin bit
            // 1 or 2 but no side bit still returns it, although no switch was changed.
            return flag;
        }

        /// <summary>
        /// Returns the stored list instance itself rather than a copy.
        /// </summary>
        public sealed override IList<OutputType> Outputs
        {
            get
            {
                return this.m_supportedOutputs;
            }
        }

        public override int TalkMicrophoneNumber
        {
            get
            {
                return 1;
            }
        }

        public override int RemMicrophoneNumber
        {
            get
            {
                return 2;
            }
        }

        public virtual int CoreNumber
        {
            get
            {
                return 2;
            }
        }

        public virtual int ProbeNumber
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Builds one line for each ready probe side, with side 0 labelled Left and side 1 Right.
        /// It returns null when there is no state monitor or when no side is ready.
        /// </summary>
        internal string GetProbeText()
        {
            string str = null;
            if ((this.m_remProbeStateMonitor != null))
            {
                int num = -1;
                // The pre-increment runs num over 0 and 1 only.
                while (++num < 2)
                {
                    if (this.m_remProbeStateMonitor.IsReady((Earside)num))
                    {
                        string str2;
                        string str3;
                        string serial = this.m_remProbeStateMonitor.GetSerial((Earside)num);
                        int? batteryCharge = this.m_remProbeStateMonitor.GetBatteryCharge((Earside)num);
                        if (batteryCharge == null)
                        {
                            str3 = string.Empty;
                        }
                        else
                        {
                            // A missing charge value leaves the charge text out, and an empty
                            // serial leaves the serial text out.
                            str3 = string.Format(" Charge: {0}%", batteryCharge);
                        }
                        if (!string.IsNullOrEmpty(serial))
                        {
                            str2 = string.Format(" s/n: {0}", serial);
                        }
                        else
                        {
                            str2 = string.Empty;
                        }
                        // For example, a ready left side with serial A1 and 80% charge appends
                        // "Left Probe:  s/n: A1 Charge: 80%" and a newline. The pieces keep their
                        // own leading spaces, which gives the double space.
                        str = str + string.Format("{0} Probe: {1}{2}\n", (num == 0) ? "Left" : "Right", str2, str3);
                    }
                }
            }
            GC.KeepAlive(this);
            return str;
        }

        /// <summary>
        /// Returns null on this class, as ReferenceGains does.
        /// </summary>
        public virtual IList<double> ProbeGains
        {
            get
            {
                return null;
            }
        }

        public virtual IList<double> ReferenceGains
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Ignores None, stores VeryHigh as High, and acts only when the stored hint changes.
        /// </summary>
        public virtual GainHintType ProbeGainHint
        {
            get
            {
                return this.m_probeGainHint;
            }
            set
            {
                if (value == GainHintType.None)
                {
                    return;
                }
                if (value == GainHintType.VeryHigh)
                {
                    value = GainHintType.High;
                }
                if (this.m_probeGainHint != value)
                {
                    this.m_probeGainHint = value;
                    // The probe gain is sent only when m_fftControl is set, although the call goes
                    // through m_remProbeStateMonitor. It uses 15 for High and 9 for any other
                    // hint.
                    if ((this.m_fftControl != null))
                    {
                        ((ALNOZORemProbeStateMonitor)this.m_remProbeStateMonitor).SetProbeGain(false, 2, (value == GainHintType.High) ? 15 : 9);
                    }
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Guide and both of its sided forms all map to the single Guide pin, so the side is lost
        /// for this output. Every other type goes to the base mapping.
        /// </summary>
        protected override OutputPinType GetOutputPin(OutputType outputType)
        {
            switch (outputType)
            {
                case OutputType.Guide:
                case OutputType.GuideLeft:
                case OutputType.GuideRight:
                    return OutputPinType.Guide;
            }
            return base.GetOutputPin(outputType);
        }

        /// <summary>
        /// Stores an impedance for the pin, or removes the entry when impedance is null. The key is
        /// reduced with Output(), so output types that reduce to the same pin share one entry.
        /// </summary>
        public override void SetImpedance(OutputType outputType, int? impedance)
        {
            lock (this)
            {
                OutputPinType key = this.GetOutputPin(outputType).Output();
                if ((impedance != null))
                {
                    this.m_impedance[key] = impedance.Value;
                }
                else
                {
                    this.m_impedance.Remove(key);
                }
            }
            GC.KeepAlive(this);
        }

        public override bool UseProbeLeds
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_useProbeLeds;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_useProbeLeds = value;
            }
        }

        private void ReleaseResources()
        {
            this.ReleaseNativeResources();
        }

        /// <summary>
        /// Native resources are released on both paths; the disposing path reaches them through
        /// ReleaseResources. The base Dispose runs in a finally block, so it still runs if the
        /// release throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.ReleaseResources();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    this.ReleaseNativeResources();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
