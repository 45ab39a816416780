/*
 * Wraps a native product signature together with the mode-switch pointer used to reach the device,
 * and exposes its serial and code fields through IProductInfo. Each constructor takes a device id,
 * a mode switch, product types and preset features, and passes the last three to Initialize.
 * Writing the signature back needs both a mode switch and the supervisor key; the owning device
 * clears the mode switch while it is closed. Dispose frees the native signature and nulls the
 * pointer.
 */
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Core;
using Common.Interfaces.Core.Common;
using System;
using System.Runtime.InteropServices;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Common non-exclusive IProductInfo implementation. Can be used as instance method parameter.
    /// </summary>
    public partial class ProductInfo : IProductInfo, IDisposable
    {
        #region Attributes

        // device objects
        unsafe protected CModeSwitch*   m_modeSwitch;
        /// <summary>
        /// Native signature held by this object and freed in DeleteProductSignature; the licence
        /// object reads the same pointer through ProductSignature.
        /// </summary>
        unsafe protected CProductSignature* m_productSignature;
        protected string m_deviceId;
        protected ProductType[] m_productTypes;

        protected IFeatureControl m_featureControl;
        protected int m_presetFeatures;
        protected string m_licenseText;

        #endregion Attributes
        #region Construction
        
        unsafe public ProductInfo(string deviceId, CModeSwitch* modeSwitch, ProductType productType, int presetFeatures)
        {
            m_deviceId = deviceId;
            Initialize(modeSwitch, new ProductType[] { productType }, presetFeatures);
        }

        unsafe public ProductInfo(string deviceId, CModeSwitch* modeSwitch, ProductType[] productTypes, int presetFeatures)
        {
            m_deviceId = deviceId;
            Initialize(modeSwitch, productTypes, presetFeatures);
        }
        /// <summary>
        /// The char* overloads copy the native id into a managed string and then behave like the
        /// string overloads.
        /// </summary>
        unsafe public ProductInfo(char* deviceId, CModeSwitch* modeSwitch, ProductType productType, int presetFeatures)
            : this(new string(deviceId), modeSwitch, productType, presetFeatures)
        { }
        unsafe public ProductInfo(char* deviceId, CModeSwitch* modeSwitch, ProductType[] productTypes, int presetFeatures)
            : this(new string(deviceId), modeSwitch, productTypes, presetFeatures)
        { }

        #endregion Construction

        #region Properties

        unsafe public CProductSignature* ProductSignature
        {
            get { return m_productSignature; }
        }
        unsafe public CModeSwitch* ModeSwitch
        {
            get { return m_modeSwitch; }
            // Settable so the owning device can hand over or withdraw the pointer as it opens and
            // closes.
            set { m_modeSwitch = value; }
        }

        #endregion Properties

        #region IProductInfo

        public virtual string DeviceId
        {
            get { return m_deviceId; }
        }

        unsafe public virtual string Serial
        {
            // Returns null when there is no signature.
            get { return m_productSignature != null ? new string(m_productSignature->Serial) : null; }
        }

        unsafe public virtual uint ProductCode
        {
            get { return m_productSignature->ProductCode; }
        }

        unsafe public virtual uint Features
        {
            // The native fields are cast to uint for the interface.
            get { return (uint)m_productSignature->Features; }
        }

        unsafe public virtual uint Options
        {
            get { return (uint)m_productSignature->Options; }
        }

        unsafe public virtual uint OEM
        {
            get { return (uint)m_productSignature->OEM; }
        }

        unsafe public virtual uint Licensing
        {
            get { return (uint)m_productSignature->Licensing; }
        }
        public virtual string LicensingText
        {
            get { return m_licenseText; }
        }

        public static bool HaveSupervisorAccess
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return ToolsClr.SupervisorKey.HaveSupervisor; }
        }

        unsafe public IFeatureControl FeatureControl
        {
            get { return m_featureControl; }
        }

        unsafe public virtual bool CanWrite
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                // Checks the signature and the supervisor key but not the mode switch, so this can
                // be true while WriteProductInfo still returns false on a closed device.
                bool retVal = m_productSignature != null && ToolsClr.SupervisorKey.HaveSupervisor;
                GC.KeepAlive(this);
                return retVal;
            }
        }

        // for a derived class
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe protected virtual bool WriteProductInfo()
        {
            // Returns true only when a mode switch exists, the supervisor key is present and the
            // write succeeds; the update call runs only after a successful write.
            if (m_modeSwitch != null && ToolsClr.SupervisorKey.HaveSupervisor)
            {
                if (!m_modeSwitch->WriteProductSignature(m_productSignature))
                {
                    GC.KeepAlive(this);
                    return false;
                }

                m_modeSwitch->UpdateProductSignature(m_productSignature);
                GC.KeepAlive(this);
                return true;
            }
            GC.KeepAlive(this);
            return false;
        }
        #endregion IProductInfo

        #region IDisposable interface overrides
        void DestroyProductInfo()
        {
            DeleteProductSignature();
        }

        unsafe void DeleteProductSignature()
        {
            // Nulling the pointer after freeing turns a second Dispose into a no-op rather than a
            // second free.
            CProductSignature* signature = m_productSignature;
            if (signature != null)
            {
                CProductSignature.DeleteImpl((void*)signature);
                m_productSignature = null;
            }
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

        #endregion IDisposable
    } // class ProductInfo
} // namespace Hardware.CommonHardware
