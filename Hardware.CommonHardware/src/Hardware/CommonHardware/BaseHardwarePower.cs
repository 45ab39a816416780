/*
 * Holds the power setup of a simple device: which power types it supports, maps from each power
 * type to the outputs that require or use it, and a connected flag per type. Before a flag is
 * read, the owning device is asked to refresh this object through UpdatePower, so connection state
 * is pulled when it is needed.
 */
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using System.Collections.Generic;

namespace Hardware.CommonHardware
{
    //! Implementation of IHardwarePower for simple devices
    public class BaseHardwarePower : IHardwarePower
    {
        #region Attributes

        protected BaseHardwareDevice m_device;
        protected PowerType[] m_supportedPower;
        protected IDictionary<PowerType, OutputType[]> m_reqPower;
        protected IDictionary<PowerType, OutputType[]> m_usePower;
        protected IDictionary<PowerType, bool> m_isConnected;

        #endregion Attributes

        #region Construction

        public BaseHardwarePower(BaseHardwareDevice device)
        {
            m_device = device;
        }

        public BaseHardwarePower()
        {
        }

        #endregion Construction

        public virtual PowerType[] SupportedPower
        {
            get { return m_supportedPower; }
            set { m_supportedPower = value; }
        }

        public virtual IDictionary<PowerType, OutputType[]> RequirePower
        {
            get { return m_reqPower; }
            set { m_reqPower = value; }
        }

        public virtual IDictionary<PowerType, OutputType[]> UsePower
        {
            get { return m_usePower; }
            set { m_usePower = value; }
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool IsConnected(PowerType power)
        {
            // Without a device, as after the parameterless constructor, no refresh happens and
            // only flags set through SetConnected count.
            if (m_device != null)
                m_device.UpdatePower(this);
            bool ret;
            IDictionary<PowerType, bool> ic = m_isConnected;
            // A type that was never set is reported as connected; with no flags at all,
            // IsConnected returns true for every type.
            if ((ic == null) || !ic.TryGetValue(power, out ret))
                ret = true;
            System.GC.KeepAlive(this);
            return ret;
        }

        public virtual void SetConnected(PowerType power, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool isConnected)
        {
            // The map is created on the first write, so IsConnected before any SetConnected falls
            // back to the default.
            if (m_isConnected == null)
                m_isConnected = new Dictionary<PowerType, bool>();
            m_isConnected[power] = isConnected;
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// No voltage is known here; null for every type unless a subclass overrides this.
        /// </summary>
        public virtual double? GetVoltage(PowerType power)
        {
            return null;
        }
    } // class BaseHardwarePower
} // namespace Hardware.CommonHardware
