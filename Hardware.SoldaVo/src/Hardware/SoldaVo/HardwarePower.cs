using Common.Interfaces.Hardware;
using Hardware.CommonHardware;

namespace Hardware.SoldaVo
{
    internal class HardwarePower : BaseHardwarePower
    {
        public HardwarePower(BaseHardwareDevice device) : base(device)
        {
        }

        /// <summary>
        /// Returns false when UpdatePower fails or the type has no case. External counts as
        /// connected on any successful update. Main needs Power[0] above 10.0, so 12.0 passes
        /// and 9.5 fails.
        /// </summary>
        public override bool IsConnected(PowerType power)
        {
            if (m_device.UpdatePower(this))
            {
                switch (power)
                {
                case PowerType.External:
                    return true;

                case PowerType.USB3:
                    return ((BtAvantHardwareDevice)m_device).Power[2] > 2.0;

                case PowerType.Main:
                    return ((BtAvantHardwareDevice)m_device).Power[0] > 10.0;
                }
            }

            return false;
        }

        /// <summary>
        /// Null means no reading. External and USB3 both report Power[1].
        /// </summary>
        public override double? GetVoltage(PowerType power)
        {
            if (m_device.UpdatePower(this))
            {
                switch (power)
                {
                case PowerType.External:
                case PowerType.USB3:
                    return ((BtAvantHardwareDevice)m_device).Power[1];

                case PowerType.Main:
                    return ((BtAvantHardwareDevice)m_device).Power[0];
                }
            }

            return null;
        }
    }
}
