/*
 * Scoped guard that makes sure a device is open for the length of a using block and leaves it as
 * it found it afterwards. It remembers whether it did the opening itself; only then does Dispose
 * close the device, and only once.
 */
using System;
using Common.Interfaces;
using Common.Interfaces.Hardware;

namespace Hardware.CommonHardware
{
    public partial class OpenDeviceHelper : IDisposable
    {
        #region Attributes

        IHardwareDevice m_device;
        /// <summary>
        /// True only when the device was closed and Open succeeded here; an already open device or
        /// a failed open leaves it false.
        /// </summary>
        bool m_own;

        #endregion Attributes

        #region Construction

        /// <summary>
        /// The one-argument form opens quickly.
        /// </summary>
        public OpenDeviceHelper(IHardwareDevice device) : this(device, true) { }

        /// <summary>
        /// Opens the device when it is closed (quickly, touching no outputs, when quickOpen is set).
        /// Only a device opened here is closed again on Dispose.
        /// </summary>
        public OpenDeviceHelper(IHardwareDevice device, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool quickOpen)
        {
            m_device = device;
            // IsOpen is checked before Open, so this helper never closes a device that was opened
            // elsewhere.
            m_own = !device.IsOpen && device.Open(quickOpen);
        }

        #endregion Construction

        #region IDisposable interface overrides

        void DeleteOpenDeviceHelperlImpl()
        {
            // The flag is cleared before Close, so a second Dispose, or one after a throwing
            // Close, does not close the device again.
            if (m_own)
            {
                m_own = false;
                m_device.Close();
            }
        }

        void DestroyOpenDeviceHelper()
        {
            DeleteOpenDeviceHelperlImpl();
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool isManaged)
        {
            // Both paths end in the same close-if-owned step.
            if (isManaged)
                DestroyOpenDeviceHelper();
            else
                DeleteOpenDeviceHelperlImpl();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        #endregion IDisposable

        #region Properties

        public bool IsOpen 
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get {
                // Reads the device's live state, so after a failed open this is false and callers
                // should stop, as GetProductInfo does.
                bool retVal = m_device.IsOpen;
                GC.KeepAlive(this);
                return retVal;
            }
        }
        #endregion Properties
    }
}
