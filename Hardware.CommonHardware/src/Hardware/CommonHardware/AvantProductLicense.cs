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
        #region IProductLicense

        /// <summary>
        /// The code the user quotes to have a licence issued: the serial of the device's product
        /// signature; null without a signature.
        /// </summary>
        unsafe public string UserCode
        {
            get { return m_productSignature != null ? new string(m_productSignature->Serial) : null; }
        }

        /// <summary>
        /// Hands the licence to the device's licence check, which tests it against the product
        /// signature and the user code; only a licence the check accepts is taken.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool SetLicense(string license)
        {
            CModeSwitch* modeSwitch = m_device.ModeSwitch;
            if (m_productSignature == null || modeSwitch == null || string.IsNullOrEmpty(license))
                return false;
            CProductInfoLicense productLicense;
            Module1.LicenseConstruct(&productLicense, m_productSignature, modeSwitch);
            bool accepted;
            fixed (char* userCode = UserCode)
            fixed (char* licenseText = license)
                accepted = Module1.LicenseCheck(&productLicense, userCode, licenseText);
            GC.KeepAlive(this);
            return accepted;
        }

        #endregion IProductLicense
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
