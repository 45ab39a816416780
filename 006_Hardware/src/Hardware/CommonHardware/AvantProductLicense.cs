using System;
using System.Runtime.InteropServices;
using Common.Interfaces;
using Common.Interfaces.Core;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;


namespace Hardware.CommonHardware
{
    /// <summary>
    /// License view of a device's product signature. The pointer belongs to the device's
    /// ProductInfo.
    /// </summary>
    public class AvantProductLicense : IProductLicense
    {
        #region Attributes

        AvantHardwareDevice m_device;

        // device objects
        unsafe private CProductSignature* m_productSignature;

        #endregion Attributes
        #region Construction

        unsafe public AvantProductLicense(AvantHardwareDevice device)
        {
            m_device = device;
            // The cast requires the device's IProductInfo to be a ProductInfo. The signature
            // pointer is shared, not copied, and ProductInfo deletes it on its own Dispose.
            ProductInfo pi = (ProductInfo)device.GetInterface<IProductInfo>();
            m_productSignature = pi.ProductSignature;
            GC.KeepAlive(this);
        }

        #endregion Construction
        #region idisposable

        void DestroyProductLicense()
        {
            DeleteProductSignature();
        }

        /// <summary>
        /// Nothing is deleted here because the signature is owned by ProductInfo.
        /// </summary>
        void DeleteProductSignature()
        {
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool isManaged)
        {
            if (isManaged)
                DeleteProductSignature();
            else
                DeleteProductSignature();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        #endregion idisposable

    } // class AvantProductLicense
}
