/*
 * Device-level audio operations for ALNOZO: mixing, muting, routing, high-pass filtering,
 * impedance and probe text, plus lookup of helper interfaces and disposal. Most calls only change
 * in-memory state: the bit masks m_routings, m_acSwitches, m_acOutSwitches, m_btSwitches and
 * m_envelopes, and the per-pin dictionaries m_levels and m_impedance. Of the methods here, only
 * CloseEx and MuteOutputs push changes out, through UpdateEnvelopes and UpdateRoutings. CloseEx,
 * SetLevel, MuteOutputs and SetImpedance lock on the instance; the routing, input-mute and filter
 * setters do not. GetInterface creates helper objects on first request and caches most of them in
 * fields; CloseEx drops the EEPROM storage so it is built again on the next request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

using Cores.Core.RemHit;
using Cores.AudCore;
using Cores.Core.Common;
using Cores.RemHit;

using Common.Interfaces.Hardware;
using Common.Interfaces.Enums;

using Seldavex.MvvmTools.Services;

using Common.Interfaces.Core.Aud;

using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;

using Hardware.CommonHardware;


namespace Hardware.SoldaVo
{
    public partial class ALNOZO : BtAvantHardwareDevice, IAudHardwareDevice, IRemHardwareDevice, IBtRemHardwareDevice
    {
		/// <summary>
		/// Копирует значимые сигналы в маску гибов в Envelopes
		/// </summary>
		/// <returns>Маска активированных гибов</returns>
		internal Int32 CalcEnvelopeMask()
        {
            // The mask starts empty, so if no mixer line has an actual signal, or there are no
            // lines at all, the result is 0.
            Int32 envelopeMask = 0;

            // Each line that reports HaveActualSignal ORs in the envelope bits of its output pin.
            // If only one line has a signal, the result equals that pin's GetEnvelopeBits value.
            // The mask is returned to the caller and is not stored in m_envelopes here.
            foreach (var line in m_mixerLines.Values)
            {
                if (line.HaveActualSignal)
                    envelopeMask |= GetEnvelopeBits(line.OutputType);
            }
            // GC.KeepAlive keeps the instance reachable until this point, so it cannot be
            // finalized while the method is still reading its fields; the other KeepAlive calls in
            // this file serve the same purpose.
            GC.KeepAlive(this);
            return envelopeMask;
        }

        /// <summary>
        /// Sets the damping amplifier level.
        /// </summary>
        /// <param name="outputType">Type of the output.</param>
        /// <param name="level">The level.</param>
        internal Int32 SetDampingAmp(OutputPinType outputType, Double level)
        {
            // The same level is passed as both values of the three-argument overload, so the two
            // settings it takes always match for this call.
            return SetDampingAmp(outputType, level, level);
        }

        internal Double GetHighPassFilterGain(OutputPinType outputType, Int32 frequency)
        {
            // The low two bits of the pin type select the side. A pin with neither bit set gets a
            // gain of 0 without consulting the switches or the calculation.
            if (((Int32)outputType & 3) == 0)
            {
                return 0;
            }

            // The field is read once into a local, so the test below uses a single snapshot of the
            // AC input switches.
            var actualSwitches = m_acSwitches;
            var neededSwitches = 0;

            // The mask keeps the two high group bits and the two side bits. For example,
            // 0x20000001 requires RemloZed1L and 0x40000002 requires RemhiZed1R. Any other
            // combination, such as 0x20000003 or a pin with no group bit, matches no case and
            // leaves neededSwitches at 0.
            switch ((Int32)outputType & 0x60000003)
            {
                case 0x20000001:
                case 0x20000002:

                    neededSwitches |= (Int32)AcInSwitches.RemloZed1L;
                    break;
                case 0x40000001:
                case 0x40000002:

                    neededSwitches |= (Int32)AcInSwitches.RemhiZed1R;
                    break;
            }

            // When neededSwitches is 0, this test always passes and the gain is calculated.
            // Otherwise the required switch must already be set; SetHighPassFilter sets the Zed1
            // switches for frequencies of 6000 and above.
            if ((actualSwitches & neededSwitches) != neededSwitches)
                return 0;

            GC.KeepAlive(this);
            return CalcHighPassFilterGain(outputType, frequency);
        }

        internal String GetProbeText()
        {
            // The text starts as null and stays null if there is no probe monitor or no side is
            // ready. String concatenation with a null left operand yields just the appended text.
            String text = null;

        	// The loop runs from Earside.Left to Earside.Right by incrementing the enum. It
        	// therefore relies on Left being numerically at or below Right and visits every value
        	// in between.
        	if (m_remProbeStateMonitor != null)
        	for (var earside = Earside.Left; earside <= Earside.Right; earside++)
			{
				if (m_remProbeStateMonitor.IsReady(earside))
				{
					var serial = m_remProbeStateMonitor.GetSerial(earside);
        			var charge = m_remProbeStateMonitor.GetBatteryCharge(earside);

					// The serial and charge parts each start with a space, and each is omitted
					// when there is nothing to show. Serial "A1" with charge 80 gives "Left Probe:
					// s/n: A1 Charge: 80%\n", with two spaces after the colon.
					var serialText = !string.IsNullOrEmpty(serial) ? string.Format(" s/n: {0}", serial) : string.Empty;
					var chargeText = charge != null ? string.Format(" Charge: {0}%", charge) : string.Empty;

					text += string.Format("{0} Probe: {1}{2}\n", earside == Earside.Left ? "Left" : "Right", serialText, chargeText);
				}
			}

			GC.KeepAlive(this);
            return text;
        }

		/// <summary>
		/// Освобождает ресурсы устройства.
		/// </summary>
		private void DisposeManagedResources()
		{
		    // This is the only step of the managed dispose path, so Dispose(true) and
		    // Dispose(false) both end up releasing the unmanaged resources.
		    ReleaseUnmanagedResources();
		}


		#region Implementation of IAudHardwareDevice

		/// <summary>
		/// Извлекает информацию об устройстве
		/// </summary>
		/// <value></value>
		public override HardwareCaps Capabilities
        {
			// Pure pass-through to the base class.
			get { return base.Capabilities; }
        }

		/// <summary>
		/// Закрывает устройство.
		/// </summary>
		public override void Close()
		{
			// Delegates to the base implementation, which may route through CloseEx.
			base.Close();
		}

        /// <summary>
        /// Закрывает устройство.
        /// </summary>
        /// <param name="shutdown"></param>
        public override void CloseEx([MarshalAs(UnmanagedType.U1)] Boolean shutdown)
        {
            // When the device is not open, only base.CloseEx runs. None of the local state is
            // cleared in that case.
            if (IsOpen)
            {
                lock (this)
                {
                    // A quick open skips the hardware reset. Otherwise the LED is set to blue, all
                    // envelopes are cleared and pushed without waiting, and the Headphone,
                    // TalkHead, TalkTalkMic and RemProbeLeft routing bits are cleared and pushed.
                    // The other routing bits are kept. All of this is issued before base.CloseEx,
                    // while IsOpen was still true.
                    if (!m_isQuickOpen)
                    {
                        SetLed(LedColors.Blue);
						m_envelopes = 0;
						UpdateEnvelopes(false);
						m_routings &= ~(Int32)(Routings.Headphone | Routings.TalkHead | Routings.TalkTalkMic | Routings.RemProbeLeft);
						UpdateRoutings();
                    }

                    base.CloseEx(shutdown);

                    // After the base close, the cached mixer lines, levels and VU levels are
                    // discarded. m_epromStorage is nulled so that GetInterface builds fresh
                    // storage later, and the probe gain hint is reset to its default.
                    m_mixerLines.Clear();
                    m_levels.Clear();

                    if (m_vuLevels != null)
                        m_vuLevels.Clear();

                    m_epromStorage = null;
                    m_probeGainHint = default(GainHintType);
                }
            }
            else
            {
                base.CloseEx(shutdown);
            }
        }

		/// <summary>
		/// Устанавливает уровень выхода.
		/// </summary>
		/// <param name="outputType">Тип выхода.</param>
		/// <param name="level">Устанавливаемый уровень.</param>
		public override void SetLevel(OutputType outputType, Double level)
		{
			// Calls made while the device is closed are ignored without error.
			if (IsOpen)
			{
				lock (this)
				{
					var outputPin = GetOutputPin(outputType);

					// The level is only recorded here and is not written to hardware. The pin is
					// queued in m_levelsThatNeedUpdate for a later update pass.
					m_levels[outputPin] = level;

					// The Contains check keeps each pin in the queue at most once, so repeated
					// SetLevel calls for the same pin only overwrite the stored level.
					if (!m_levelsThatNeedUpdate.Contains(outputPin))
						m_levelsThatNeedUpdate.Add(outputPin);
				}

				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Sets the routing value.
		/// </summary>
		/// <param name="outputType">Type of the output.</param>
		/// <param name="inputType">Type of the input.</param>
		/// <param name="value">The value in dB.</param>
		public override void SetRoutingValue(OutputType outputType, InputType inputType, Double value)
        {
            // An output that stands for both sides is split into its Left and Right forms, and
            // each side is handled by a recursive call with the same input and value.
            if (outputType.IsLikeBoth())
            {
                outputType = outputType.Output();
                SetRoutingValue(outputType | OutputType.Left, inputType, value);
                SetRoutingValue(outputType | OutputType.Right, inputType, value);
            }
            else
            {
                // Any value below MUTE_DAMPING counts as mute; that decides below whether the AC
                // output switches for this pin are set or cleared.
                Boolean mute = value < MUTE_DAMPING ? true : false;
                OutputPinType pin = GetOutputPin(outputType);
                ALNOZOMixerLine line = GetMixerLine(pin);

                // If the pin has no mixer line, nothing is changed at all, including the routing,
                // switch and Bt masks.
                if (line != null)
                {
                    line.SetExternalDamping(GetInputPin(inputType), value);

                    // If the line is still routed to any input after the change, its routing bit
                    // is set; otherwise it is cleared. The group bits 0x60000000 are masked off,
                    // so both 0x20000001 and 0x40000001 map to Headphone. A pin whose remaining
                    // bits match none of the cases gives 0 bits and leaves m_routings unchanged.
                    if (line.IsRoutedToAny)
                    {
                        Int32 bits = 0;

                        switch ((Int32)pin & ~0x60000000)
                        {
                            case 0x01:
                            case 0x02:

                                bits |= (Int32)Routings.Headphone;
                                break;
                            case 0x04:

                                bits |= (Int32)Routings.TalkHead;
                                break;
                            case 0x08:

                                bits |= (Int32)Routings.TalkTalkMic;
                                break;
                            case 0x10:

                                bits |= (Int32)Routings.RemProbeLeft;
                                break;
                            case 0x20:

                                bits |= (Int32)Routings.ExtTalkMic;
                                break;
                            case 0x40:

                                bits |= (Int32)Routings.RemProbeRight;
                                break;
                        }

                        m_routings |= bits;
                    }
                    else
                    {
                        Int32 bits = 0;

                        switch ((Int32)pin & ~0x60000000)
                        {
                            case 0x01:
                            case 0x02:

                                bits |= (Int32)Routings.Headphone;
                                break;
                            case 0x04:

                                bits |= (Int32)Routings.TalkHead;
                                break;
                            case 0x08:

                                bits |= (Int32)Routings.TalkTalkMic;
                                break;
                            case 0x10:

                                bits |= (Int32)Routings.RemProbeLeft;
                                break;
                            case 0x20:

                                bits |= (Int32)Routings.ExtTalkMic;
                                break;
                            case 0x40:

                                bits |= (Int32)Routings.RemProbeRight;
                                break;
                        }

                        m_routings = (m_routings & ~bits);
                    }

                    // Each group and side pair selects one AC output switch bit: 0x20000001 gives
                    // 1, 0x40000001 gives 2, 0x20000002 gives 4 and 0x40000002 gives 8. For
                    // example, pin 0x40000002 only affects bit 8. Mute sets the bits and unmute
                    // clears them.
                    if (mute)
                    {
                        Int32 outSwitches = 0;

                        if (((Int32)pin & 0x20000001) == 0x20000001)
                            outSwitches |= 1;

                        if (((Int32)pin & 0x40000001) == 0x40000001)
                            outSwitches |= 2;

                        if (((Int32)pin & 0x20000002) == 0x20000002)
                            outSwitches |= 4;

                        if (((Int32)pin & 0x40000002) == 0x40000002)
                            outSwitches |= 8;

                        m_acOutSwitches |= outSwitches;
                    }
                    else
                    {
                        Int32 outSwitches = 0;

                        if (((Int32)pin & 0x20000001) == 0x20000001)
                            outSwitches |= 1;

                        if (((Int32)pin & 0x40000001) == 0x40000001)
                            outSwitches |= 2;

                        if (((Int32)pin & 0x20000002) == 0x20000002)
                            outSwitches |= 4;

                        if (((Int32)pin & 0x40000002) == 0x40000002)
                            outSwitches |= 8;

                        m_acOutSwitches &= ~outSwitches;
                    }

                    // After any routing change every mixer line is scanned. If any line is routed
                    // to the probe inputs (RefLeft to TubeRight), the Bt switches are set and the
                    // pending Bt shutdown timer is stopped first.
                    var btSwitches = 0;

                    foreach (var mixer in m_mixerLines.Values)
                    {
                        if (mixer.IsRoutedTo(InputPinType.RefLeft)
                            || mixer.IsRoutedTo(InputPinType.TubeLeft)
                            || mixer.IsRoutedTo(InputPinType.RefRight)
                            || mixer.IsRoutedTo(InputPinType.TubeRight))
                        {
                            // The value 5 is ORed into m_btSwitches. This method only sets those
                            // bits and never clears them, and the scan stops at the first line
                            // that uses a probe input.
                            btSwitches = 5;
                            break;
                        }
                    }

                    if (btSwitches != 0)
                    {
                        StopBTCloseTimer();
                        m_btSwitches |= btSwitches;
                    }
                }
            }
        }

		/// <summary>
		/// Clears the routing values.
		/// </summary>
		/// <param name="outputType">Type of the output.</param>
		public override void ClearRoutingValues(OutputType outputType)
        {
            // Works like SetRoutingValue: an output for both sides is cleared side by side through
            // recursion.
            if (outputType.IsLikeBoth())
            {
                outputType = outputType.Output();
                ClearRoutingValues(outputType | OutputType.Left);
                ClearRoutingValues(outputType | OutputType.Right);
            }
            else
            {
                OutputPinType pin = GetOutputPin(outputType);
                ALNOZOMixerLine line = GetMixerLine(pin);

                if (line != null)
                {
                    // Every external damping on the line is muted. The routing bit and the AC
                    // output switch bits are then cleared with the same pin mappings that
                    // SetRoutingValue uses.
                    line.MuteExternalDampings();

                    Int32 bits = 0;

                    switch ((Int32)pin & ~0x60000000)
                    {
                        case 0x01:
                        case 0x02:

                            bits |= (Int32)Routings.Headphone;
                            break;
                        case 0x04:

                            bits |= (Int32)Routings.TalkHead;
                            break;
                        case 0x08:

                            bits |= (Int32)Routings.TalkTalkMic;
                            break;
                        case 0x10:

                            bits |= (Int32)Routings.RemProbeLeft;
                            break;
                        case 0x20:

                            bits |= (Int32)Routings.ExtTalkMic;
                            break;
                        case 0x40:

                            bits |= (Int32)Routings.RemProbeRight;
                            break;
                    }

                    // Unlike SetRoutingValue, this does not look at IsRoutedToAny and always
                    // clears the pin's routing bit. It also leaves m_btSwitches unchanged.
                    m_routings = (m_routings & ~bits);

                    Int32 outSwitches = 0;

                    if (((Int32)pin & 0x20000001) == 0x20000001)
                        outSwitches |= 1;

                    if (((Int32)pin & 0x40000001) == 0x40000001)
                        outSwitches |= 2;

                    if (((Int32)pin & 0x20000002) == 0x20000002)
                        outSwitches |= 4;

                    if (((Int32)pin & 0x40000002) == 0x40000002)
                        outSwitches |= 8;

                    m_acOutSwitches &= ~outSwitches;

                    GC.KeepAlive(this);
                }
            }
        }

		/// <summary>
		/// Устанавливает световой индикатор пробника
		/// </summary>
		public override void SetProbeLed(Earside side, LedColors ledColor)
		{

		}

		/// <summary>
		/// Использовать ли световые индикаторы пробников
		/// </summary>
		/// <value><see langword="true" /> если пробники используют световые индикаторы</value>
		public override Boolean UseProbeLeds
        {
            // MarshalAs U1 marshals the Boolean as a single byte on the getter's return and the
            // setter's parameter, as on the other Boolean members of this class.
            [return: MarshalAs(UnmanagedType.U1)]
			get { return m_useProbeLeds; }
			[param: MarshalAs(UnmanagedType.U1)]
            set { m_useProbeLeds = value; }
        }

        /// <summary>
        /// Mutes/unmutes the specified outputs.
        /// </summary>
        /// <param name="outputTypes">Тип выхода.</param>
        /// <param name="mute">Если <see langword="true" /> замолчать, в противном случае вывести из режима молчания.</param>
        /// <param name="wait">Флаг ожидания, передаваемый при обновлении гибов.</param>
        /// <returns><see langword="true"/>, если маска гибов изменилась</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean MuteOutputs(IList<OutputType> outputTypes, [MarshalAs(UnmanagedType.U1)] Boolean mute, [MarshalAs(UnmanagedType.U1)] Boolean wait)
        {
            // IsOpen is checked once without the lock for a cheap early exit, and again inside the
            // lock because the device may have closed in between.
            if (!IsOpen)
                return false;

            lock (this)
            {
                if (!IsOpen)
                    return false;

                // The previous mask is kept so that the hardware is updated only when the net
                // result differs.
                var previousEnvelopes = m_envelopes;

                // A null list means every output: unmute sets m_envelopes to Envelopes.All and
                // mute sets it to 0.
                if (outputTypes == null)
                {
                    m_envelopes = (UInt16)(!mute ? Envelopes.All : 0);
                }
                else
                {
                    foreach (var outputType in outputTypes)
                    {
                        var output = outputType;

                        // An output for both sides sets or clears the envelope bits of its Left
                        // and Right pins separately. Any other output changes only its own pin's
                        // bits.
                        if (output.IsLikeBoth())
                        {
                            output = output.Output();

                            if (!mute)
                                m_envelopes |= GetEnvelopeBits(GetOutputPin(output | OutputType.Left));
                            else
                                m_envelopes &= ~GetEnvelopeBits(GetOutputPin(output | OutputType.Left));

                            if (!mute)
                                m_envelopes |= GetEnvelopeBits(GetOutputPin(output | OutputType.Right));
                            else
                                m_envelopes &= ~GetEnvelopeBits(GetOutputPin(output | OutputType.Right));
                        }
                        else
                        {
                            if (!mute)
                                m_envelopes |= GetEnvelopeBits(GetOutputPin(output));
                            else
                                m_envelopes &= ~GetEnvelopeBits(GetOutputPin(output));
                        }
                    }
                }

                // Muting an already muted output leaves the mask unchanged, so the result is false
                // and UpdateEnvelopes is not called. The wait flag only matters when something
                // changed.
                var result = previousEnvelopes != m_envelopes;

                if (result)
                    UpdateEnvelopes(wait);

                return result;
            }
        }

        /// <summary>
        /// Muted/unmutes the specified input.
        /// </summary>
        /// <param name="outputType">Type of the output.</param>
        /// <param name="inputType">Type of the input.</param>
        /// <param name="mute">If <see langword="true" /> mute, otherwise unmute.</param>
        /// <returns><see langword="true" /> if at least one mixer line reported success</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean MuteInput(OutputType outputType, InputType inputType, [MarshalAs(UnmanagedType.U1)] Boolean mute)
        {
            var result = false;

            // Each requested side is resolved to its own pin by removing the other side's flag, so
            // an output that has both flags mutes the input on two mixer lines.
            var input = GetInputPin(inputType);

            if ((outputType & OutputType.Left) != 0)
            {
                var mixer = GetMixerLine(GetOutputPin(outputType & ~OutputType.Right));

                // Sides without a mixer line are skipped. The result is true if either line
                // reports success, and false if neither side is requested. The method neither
                // checks IsOpen nor locks.
                if (mixer != null)
                    result |= mixer.MuteInput(input, mute);
            }

            if ((outputType & OutputType.Right) != 0)
            {
                var mixer = GetMixerLine(GetOutputPin(outputType & ~OutputType.Left));

                if (mixer != null)
                    result |= mixer.MuteInput(input, mute);
            }

            GC.KeepAlive(this);
            return result;
        }


        /// <summary>
        /// Gets the input gain range.
        /// </summary>
        /// <param name="inputType">Type of the input.</param>
        /// <param name="min">The minimum.</param>
        /// <param name="max">The maximum.</param>
        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean GetInputGainRange(InputType inputType, ref Double min, ref Double max)
        {
            // Only Mic1 and Mic2 report a range, 0 to 30. For any other input the method returns
            // false and leaves min and max as the caller passed them.
            switch (inputType)
            {
                case InputType.Mic1:
                case InputType.Mic2:
                    min = 0.0;
                    max = 30;
                    return true;
            }

            return false;
        }

        #endregion

		#region Overrides of BtAvantHardwareDevice

		/// <summary>
		/// Получает выходы устройства. Каждый выход имеет <see cref="OutputType" />. Каждый выход имеет свой уровень.
		/// </summary>
		/// <value></value>
		public sealed override IList<OutputType> Outputs { get { return m_supportedOutputs; } }

        /// <summary>
        /// Устанавливает фильтр верхних частот.
        /// </summary>
        /// <param name="outputType">Тип выхода, к которому будет применен фильтр.</param>
        /// <param name="frequency">Значение фильтра</param>
        /// <returns><see langword="true" /> если фильтр включен, иначе - <see langword="false" /> </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean SetHighPassFilter(OutputType outputType, Int32 frequency)
        {
            // Without either side bit the method returns false and leaves every switch unchanged.
            if (((Int32)outputType & 3) == 0)
            {
                return false;
            }

            var filter1 = false;
            var filter2 = false;

            // The two thresholds give three states. At 5000 both stages are cleared and the result
            // is false. At 7000 only the Zed1 stage is set. At 9000 both Zed1 and Zed2 are set.
            filter1 = frequency >= 6000;
            filter2 = frequency >= 8000;

            // The Left flag drives the RemloZed L switches and the Right flag drives the RemhiZed
            // R switches; an output with both flags updates all four. Only m_acSwitches changes
            // here, and nothing is sent to the device.
            if ((outputType & OutputType.Left) != 0)
            {
                if (filter2)
                    m_acSwitches |= (Int32)AcInSwitches.RemloZed2L;
                else
                    m_acSwitches &= ~(Int32)AcInSwitches.RemloZed2L;

                if (filter1)
                    m_acSwitches |= (Int32)AcInSwitches.RemloZed1L;
                else
                    m_acSwitches &= ~(Int32)AcInSwitches.RemloZed1L;
            }

            if ((outputType & OutputType.Right) != 0)
            {
                if (filter2)
                    m_acSwitches |= (Int32)AcInSwitches.RemhiZed2R;
                else
                    m_acSwitches &= ~(Int32)AcInSwitches.RemhiZed2R;

                if (filter1)
                    m_acSwitches |= (Int32)AcInSwitches.RemhiZed1R;
                else
                    m_acSwitches &= ~(Int32)AcInSwitches.RemhiZed1R;
            }

            // The result reports only the first stage, so it is true for any frequency of 6000 or
            // more on a valid side.
            return filter1;
        }

        #endregion
        /// <summary>
		/// Gets the talk microphone number. Returns 0, if talk microphone doesn't exist.
		/// </summary>
		public override Int32 TalkMicrophoneNumber { get { return 1; } }

		/// <summary>
		/// Gets the rem microphone number. Returns 0, if rem microphone doesn't exist.
		/// </summary>
		public override Int32 RemMicrophoneNumber { get { return 2; } }

        /// <summary>
        /// Gets the number of cores.
        /// </summary>
        public virtual Int32 CoreNumber { get { return 2; } }


        /// <summary>
        /// Gets the probe number.
        /// </summary>
        public virtual Int32 ProbeNumber { get { return 2; } }

        /// <summary>
        /// Gets the list of available gain indexes for probes.
        /// </summary>
        public virtual IList<double> ProbeGains { get { return null; } }

        /// <summary>
        /// Gets the reference gains list.
        /// </summary>
        public virtual IList<double> ReferenceGains { get { return null; } }

        /// <summary>
        /// Gets or sets the current hint.
        /// </summary>
        public virtual GainHintType ProbeGainHint { get { return m_probeGainHint; } set { } }

        /// <summary>
        ///  Устанавливает выходной импеданс
        /// </summary>
        /// <param name="outputType">Тип выхода.</param>
        /// <param name="impedance">Значение импеданса; <see langword="null" /> удаляет заданное значение.</param>
        public override void SetImpedance(OutputType outputType, Int32? impedance)
        {
            lock (this)
            {
                // Impedances are keyed by GetOutputPin(outputType).Output(). A null impedance
                // removes the entry instead of storing a value, and removing a missing key does
                // nothing.
                var pin = GetOutputPin(outputType).Output();

                if (impedance != null)
                {
                    m_impedance[pin] = impedance.Value;
                }
                else
                {
                    m_impedance.Remove(pin);
                }
            }

            GC.KeepAlive(this);
        }

		/// <summary>
		/// Gets the interface with specified type. Returns null, if IRemHardwareDevice doesn't implement such interface.
		/// </summary>
		/// <typeparam name="T">Type of interface.</typeparam>
		/// <returns>Specified interface or <see langword="null" /> if such interface not exists</returns>
		public override unsafe T GetInterface<T>()
        {
            // Each requested interface type is tested in turn. The first match returns, and
            // unmatched types fall through to the base class.
            if (typeof(T) == typeof(IAudHardwareDevice))
            {
                GC.KeepAlive(this);
                return (T)(object)this;
            }

			if (typeof(T) == typeof(IRemHitHardwareDevice))
			{
				GC.KeepAlive(this);
				return (T)(object)this;
			}

			// The sound monitor is created on first request and cached, so later requests return
			// the same instance.
			if (typeof(T) == typeof(IHardwareMonitor))
            {
                if (m_monitor == null)
                    m_monitor = new ALNOZOSoundMonitor(this);

                return (T)(object)m_monitor;
			}

            if (typeof(T) == typeof(IAudiometer))
            {
                if (m_audiometer == null)
				{
					// The audiometer, playback control and output control are each built once,
					// over m_hardware and the main window handle resolved from the configuration
					// service, and then cached.
					var handle = SeldavexServiceProvider.Resolve<IConfiguration>().MainWindowHandle;
					m_audiometer = new BaseAudiometer(m_hardware, handle);
				}

				GC.KeepAlive(this);
				return (T)(object)m_audiometer;
            }

            if (typeof(T) == typeof(IHardwarePowerMonitor))
            {
                if (m_hardwarePowerMonitor == null)
                    m_hardwarePowerMonitor = new HardwarePowerMonitor((IHardwarePower)m_hardwarePower, 5);

                return (T)(object)m_hardwarePowerMonitor;
            }

            if (typeof(T) == typeof(IPlaybackControl))
            {
                if (m_playbackControl == null)
				{
					var mainWindowHandle = SeldavexServiceProvider.Resolve<IConfiguration>().MainWindowHandle;
					m_playbackControl = new AudPlaybackControl(this.m_hardware, mainWindowHandle, false);
				}

				GC.KeepAlive(this);
				return (T)(object)m_playbackControl;
            }

			if (typeof(T) == typeof(IOutputControl))
			{
				if (m_outputControl == null)
				{
					var mainWindowHandle = SeldavexServiceProvider.Resolve<IConfiguration>().MainWindowHandle;
					m_outputControl = new OutputControl(m_hardware, mainWindowHandle);
				}

				GC.KeepAlive(this);
				return (T)(object)m_outputControl;
            }

			if (typeof(T) == typeof(IFftControl))
			{
				if (m_fftControl == null)
					m_fftControl = new ALNOZOFftControl(m_hardware, GetInterface<IRemHitCalibration>());

				return (T)(object)m_fftControl;
			}

			if (typeof(T) == typeof(IAudiometerCalibrationStorage))
            {
				// Storage is created only when m_modeSwitch is set; otherwise null is returned.
				// CloseEx nulls this field, so a request after reopening builds new storage.
				if ((m_epromStorage == null) && m_modeSwitch != null)
					m_epromStorage = new AudiometerEpromStorage(Hardware, m_modeSwitch, 4096);

                return (T)(object)m_epromStorage;
			}

			if (typeof(T) == typeof(IRemCalibration) || typeof(T) == typeof(IRemHitCalibration))
			{
				// IRemCalibration and IRemHitCalibration share one instance, built over the probe
				// state monitor cast to ALNOZORemProbeStateMonitor.
				if ((m_remCalibration == null) && (m_modeSwitch != null))
					m_remCalibration = new ALNOZORemCalibration((ALNOZORemProbeStateMonitor)GetInterface<IRemProbeStateMonitor>());

				return (T)(object)m_remCalibration;
			}

			if (typeof(T) == typeof(IRemProbeStateMonitor))
			{
				GC.KeepAlive(this);
				return (T)(object)m_remProbeStateMonitor;
			}

			if (typeof (T) == typeof(IProbeMonitor))
			{
				// The probe monitor is created only when FirmwareUpdate.FirmwareVersion is at
				// least 214 and m_modeSwitch is set. Until then the request returns null, and a
				// later request retries creation.
				if ((FirmwareUpdate.FirmwareVersion >= 214) && (m_probeMonitor == null) && (m_modeSwitch != null))
					m_probeMonitor = new ProbeMonitor(this);

				return (T) (object) m_probeMonitor;
			}

			if (typeof(T) == typeof(IFirmwareUpdate))
			{
				// NeedUpdate runs on every request and its result is not cached.
				var result = FirmwareUpdate.NeedUpdate(m_hardware, m_configuration);

				GC.KeepAlive(this);
				return (T)(object)result;
			}

			return base.GetInterface<T>();
		}

		/// <summary>
		/// The attribute lets this method observe corrupted-state exceptions, which the runtime
		/// would otherwise not deliver to managed code. Here they only pass through the finally
		/// blocks.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
		{
			// Both branches release unmanaged resources first; the managed branch does it through
			// DisposeManagedResources. Each branch calls base.Dispose from a finally block, so the
			// base cleanup still runs if the release throws.
			if (disposing)
			{
				try
				{
					DisposeManagedResources();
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
					ReleaseUnmanagedResources();
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}
    }
}
