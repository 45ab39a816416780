using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using Hardware.CommonHardware;
using Common.Interfaces.Hardware;

namespace Hardware.SoldaVo
{
    internal class ALNOZOMixerLine : BaseMixerLine
    {
        /// <summary>
        /// Maps each input pin to channel index 0 to 7. Any other pin type throws
        /// ArgumentException, so a new pin type needs a case here.
        /// </summary>
        protected override int InputIndex(InputPinType inputType)
        {
            switch (inputType)
            {
                case InputPinType.Usb1:
                    return 6;

                case InputPinType.Usb2:
                    return 7;

                case InputPinType.Mic1:
                    return 1;

                case InputPinType.Mic2:
                    return 0;

                case InputPinType.RefLeft:
                    return 2;

                case InputPinType.TubeLeft:
                    return 3;

                case InputPinType.RefRight:
                    return 4;

                case InputPinType.TubeRight:
                    return 5;
            }

            throw new System.ArgumentException("InputPinType unknown");
        }

        /// <summary>
        /// The line's number on the device, which the mixer write sends.
        /// </summary>
        protected override int OutputIndex()
        {
            return LineIndex(m_outputType);
        }

        /// <summary>
        /// The number of the line of pin: two per output, left then right, in the order of the
        /// output bits (AC1 left 0, AC1 right 1, AC2 left 2, ... ClientHeadset right 13); the
        /// envelope bit of a line is 1 shifted by this number.
        /// </summary>
        internal static int LineIndex(OutputPinType pin)
        {
            int output = (int)(pin & ~OutputPinType.Both);
            int index = 0;
            while (output > 1)
            {
                output >>= 1;
                ++index;
            }
            return 2 * index + ((pin & OutputPinType.Right) != 0 ? 1 : 0);
        }

        private unsafe CModeSwitch* m_modeSwitch = null;
        protected override unsafe void Write(byte* data, uint size)
        {
            Module1.mq((CHidSwitch*)m_modeSwitch,
                (byte)52, (UInt16)OutputIndex(), 
                  1, data, (int)size, false);
            // This keeps the line reachable until the native call returns, so it cannot be
            // collected while its pointer is in use.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The pointer is stored as given and must stay valid for as long as this line writes.
        /// </summary>
        public unsafe ALNOZOMixerLine(CModeSwitch* modeSwitch, OutputPinType outputType, List<InputPinType> inputTypes)
            : base(outputType, inputTypes)
        {
            m_modeSwitch = modeSwitch;
        }
    }
}
