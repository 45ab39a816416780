/*
 * Holds the ARC device passed at construction; it adds no other behaviour.
 */
using Hardware.CommonHardware;


namespace Hardware.ARCHardware
{
    internal partial class SoundMonitor : BaseSoundMonitor
    {
        #region Member Variables

        private ARC m_device;

        #endregion

        public SoundMonitor(ARC device)
        {
            m_device = device;
        }
    }
}
