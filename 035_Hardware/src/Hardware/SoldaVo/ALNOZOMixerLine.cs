using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using Hardware.CommonHardware;
using Common.Interfaces.Hardware;
using Common.Utility;
using Common.ErrorHandling.Must;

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
                case InputPinType.AnalogueLine_1L:
                    return 6;

                case InputPinType.AnalogueLine_1R:
                    return 7;

                case InputPinType.DopInput:
                    return 1;

                case InputPinType.AudioLan:
                    return 0;

                case InputPinType.AesInput:
                    return 2;

                case InputPinType.Hdmi_1:
                    return 3;

                case InputPinType.Hdmi_2:
                    return 4;

                case InputPinType.Hdmi_3:
                    return 5;
            }

            throw new System.ArgumentException("InputPinType unknown");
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
