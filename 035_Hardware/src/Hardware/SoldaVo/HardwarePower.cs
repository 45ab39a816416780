using Common.Interfaces.Hardware;
using Hardware.CommonHardware;

namespace Hardware.SoldaVo
{
    internal class HardwarePower : BaseHardwarePower
    {

        /// <summary>
        /// Returns false when UpdatePower fails or the type has no case. PortableBt counts as
        /// connected on any successful update. Network needs Power[0] above 10.0, so 12.0 passes
        /// and 9.5 fails.
        /// </summary>
        public override bool IsConnected(PowerType power)
        {
            if (m_device.UpdatePower(this))
            {
                switch (power)
                {
                case PowerType.PortableBt:
                    return true;

                case PowerType.PortableInt:
                    return m_device.Power[2] > 2.0;

                case PowerType.Network:
                    return m_device.Power[0] > 10.0;
                }
            }

            return false;
        }

        /// <summary>
        /// Null means no reading. Both portable types report Power[1].
        /// </summary>
        public override double? GetVoltage(PowerType power)
        {
            if (m_device.UpdatePower(this))
            {
                switch (power)
                {
                case PowerType.PortableBt:
                case PowerType.PortableInt:
                    return m_device.Power[1];

                case PowerType.Network:
                    return m_device.Power[0];
                }
            }

            return null;
        }
    }
}
