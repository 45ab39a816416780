using System;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using std;

namespace Hardware.CommonHardware
{
    // The device-facing members of BtAvantHardwareDevice that the first commit does not hold. The
    // Bluetooth and sector protocol of the device is not rebuilt: sector and serial transfers report
    // failure, and the switch state is only recorded.
    public unsafe abstract partial class BtAvantHardwareDevice
    {
        protected GainHintType m_probeGainHint;

        /// <summary>
        /// The product data block read from the device, or null while none is loaded.
        /// </summary>
        protected CBtRemProductData* ProductData
        {
            get { return m_productData; }
        }

        /// <summary>
        /// Closes the device; with shutdown the Bluetooth part is switched off too.
        /// </summary>
        public virtual void CloseEx(bool shutdown)
        {
            lock (this)
            {
                if (shutdown)
                {
                    StopBTCloseTimer();
                    m_btSwitches = 0;
                    UpdateBtSwitches();
                }
                IsOpen = false;
            }
        }

        /// <summary>
        /// Takes the desired Bluetooth switches (m_btSwitches) as the device's state.
        /// </summary>
        protected void UpdateBtSwitches()
        {
            if (m_btSwitches != m_prevBtSwitches)
                m_prevBtSwitches = m_btSwitches;
        }

        public virtual bool ReadBTSector(int address, int sector, byte* data, dd* readDataVector)
        {
            return false;
        }

        public virtual bool WriteBTSector(int address, int sector, byte* data, dd* readDataVector)
        {
            return false;
        }

        public virtual bool WriteLastConnectedSerial(Earside earside, string serial)
        {
            return false;
        }

        public virtual GainHintType ProbeGainHint
        {
            get { return m_probeGainHint; }
            set { m_probeGainHint = value; }
        }
    }
}
