/*
 * Maps the ARC board's mixer inputs to channel numbers and sends mixer data for one output line
 * through the board's mode switch. The base class receives the output type and input list at
 * construction and supplies the output index. This type fixes a nine-channel layout, translates
 * each input type to its channel, and forwards raw bytes to native HidSwitchWrite with the output
 * index as the target.
 */
using System;
using System.Collections.Generic;
using Hardware.CommonHardware;
using Common.Interfaces.Hardware;

namespace Hardware.ARCHardware
{
    internal partial class MixerLine : BaseMixerLine
    {
        #region Member Variables

        /// <summary>
        /// Unmanaged pointer stored by the constructor and passed to native code on every Write;
        /// nothing here frees it, so the native object must outlive this line.
        /// </summary>
        private unsafe CModeSwitch* m_modeSwitch; // The Cap Boards HidSwitch object

        #endregion

        /// <summary>
        /// Nine channels, matching the indices 0 to 8 that InputIndex returns.
        /// </summary>
        protected override int Count => 9;

        /// <summary>
        /// Several input types share a channel (PC and PCAudio on 1, TT and AnalogPhone on 5, Comm
        /// and StreamingAudioBridge on 8, among others), while Mic4, UCS2, UCS3 and any unlisted
        /// type fall through to -1.
        /// </summary>
        protected override int InputIndex(InputPinType inputType)
        {

            switch (inputType)
            {
                case InputPinType.Mic1:
                    return 3;
                case InputPinType.Mic2:
                    return 4;
                case InputPinType.Mic3:
                    return 2;
                case InputPinType.Mic4:
                    break;
                case InputPinType.PC:
                    return 1;
                case InputPinType.PC1:
                    return 0;
                case InputPinType.PCAudio:
                    return 1;
                case InputPinType.PC2:
                    return 2;
                case InputPinType.UCS1:
                    return 7;
                case InputPinType.UCS2:
                    break;
                case InputPinType.UCS3:
                    break;
                case InputPinType.InterfaceAudio:
                    return 6;
                case InputPinType.TT:
                    return 5;
                case InputPinType.AnalogPhone:
                    return 5;
                case InputPinType.WirelessPhone:
                    return 6;
                case InputPinType.Comm:
                    return 8;
                case InputPinType.StreamingAudioBridge:
                    return 8;
                case InputPinType.Dongle:
                    return 0;
                case InputPinType.UsbAudioLine1:
                    return 7;
            }
            return -1;
        }

        /// <summary>
        /// The output index is narrowed to ushort, so it must fit 0 to 65535, and the bool result
        /// of the native write is discarded.
        /// </summary>
        protected override unsafe void Write(byte* data, uint size)
        {
            CModeSwitch* pMS = m_modeSwitch;
            ushort input = (ushort)OutputIndex();

            Module1.HidSwitchWrite((CHidSwitch*)pMS, 0x44, input, 1, data, (int)size, false);

            GC.KeepAlive(this); // Ensure that this object does not get collected, and thus call finalize, while unamanged code is still making use of the CHidSwitch pointer originally passed in.
        }

        public unsafe MixerLine(OutputPinType outputType, CModeSwitch* modeSwitch, List<InputPinType> inputs)
            : base(outputType, inputs)
        {
            m_modeSwitch = modeSwitch;
        }
    }
}
