using Common.Interfaces.Hardware;

namespace Hardware.ARCHardware
{
    internal partial class MixerLine
    {
        /// <summary>
        /// The line's number on the device, which the mixer write sends: two per output, left then
        /// right, in the order of the output bits (AC1 left 0, AC1 right 1, AC2 left 2, ...).
        /// </summary>
        protected override int OutputIndex()
        {
            int output = (int)(m_outputType & ~OutputPinType.Both);
            int index = 0;
            while (output > 1)
            {
                output >>= 1;
                ++index;
            }
            return 2 * index + ((m_outputType & OutputPinType.Right) != 0 ? 1 : 0);
        }
    }
}
