using System;
using Common.Interfaces;
using Common.Interfaces.Hardware;

namespace Hardware.CommonHardware
{
    public partial class OpenDeviceHelper : IDisposable
    {
        #region Attributes

        /// <summary>
        /// Both the managed and the finalizer dispose paths end in DeleteOpenDeviceHelperlImpl.
        /// </summary>
        IHardwareDevice m_device;
        bool m_own;

        #endregion Attributes

        #region Construction

        public OpenDeviceHelper(IHardwareDevice device) : this(device, true) { }

        #endregion Construction

        #region IDisposable interface overrides

        void DestroyOpenDeviceHelper()
        {
            DeleteOpenDeviceHelperlImpl();
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool isManaged)
        {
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
                // Reports the device's state, not the helper's. GetProductInfo checks this right
                // after construction and returns null when false.
                bool retVal = m_device.IsOpen;
                GC.KeepAlive(this);
                return retVal;
            }
        }
        #endregion Properties
    }
}
