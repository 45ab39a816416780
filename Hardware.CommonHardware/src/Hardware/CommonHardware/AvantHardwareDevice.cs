/*
 * Base for devices that describe themselves through a native mode switch and product signature.
 * Product info is built on first request, opening the device if needed, and is then cached.
 * Feature control and the licence object are derived from it and cached too, and GetInterface,
 * DeviceData, GetText and LongSerial all read through that cache. Changing IsOpen hands the mode
 * switch to the cached product info or takes it away. Device errors are forwarded through
 * raise_DeviceError.
 */
using System;
using System.Runtime.InteropServices;
using Common.Interfaces.Core;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Hardware.CommonHardware
{
    //! HardwareDevice base for Avant devices
    public abstract class AvantHardwareDevice : BaseRoutedHardwareDevice, IHardwareDevice
        , IRoutedHardwareDevice, IAudioDevice
    {
        /// <summary>
        /// Product types passed on to each ProductInfo this device creates; with the params
        /// constructor this is the caller's array itself, not a copy.
        /// </summary>
        protected ProductType[] m_productTypes;
        /// <summary>
        /// Cache filled by GetProductInfo; it stays null until the device could be opened and had a
        /// mode switch.
        /// </summary>
        protected ProductInfo m_productInfo;
        /// <summary>
        /// Caches for GetFeatureControl and GetProductLicense; as with m_productInfo, a null result
        /// is not stored, so a later call tries again.
        /// </summary>
        protected IFeatureControl m_featureControl;
        protected IProductLicense m_productLicense;

        protected bool m_isQuickOpen = false;
        private bool m_isOpen = false;

        /// <summary>
        /// Native mode-switch object; the IsOpen setter gives this pointer to the cached
        /// ProductInfo on open and null on close.
        /// </summary>
        unsafe protected CModeSwitch*  m_modeSwitch;
        /// <summary>
        /// Passed unchanged to each ProductInfo created here; 0 unless a subclass sets it before
        /// product info is first built.
        /// </summary>
        protected int m_presetFeatures = 0;

        unsafe public AvantHardwareDevice(Common.Interfaces.Hardware.IHardware hardware, ProductType productType)
            : base(hardware)
        {
            // On failure the base part is disposed and the exception rethrown, so it is released
            // even though the caller never gets the object.
            try
            {
                m_productTypes = new ProductType[] { productType };
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        unsafe public AvantHardwareDevice(Common.Interfaces.Hardware.IHardware hardware, params ProductType[] productTypes)
            : base(hardware)
        {
            // Same release-on-failure pattern as the single-type constructor.
            try
            {
                m_productTypes = productTypes;
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        public override HardwareCaps Capabilities
        {
            get { return HardwareCaps.InstanceMethods; }
        }

        public virtual AudioFormat DefaultAudioFormat
        {
            // Null means no default format; subclasses with audio override this.
            get { return null; }
        }

        public override object DeviceData
        {
            get
            {
                // Getting product info may open the device; when that fails this returns null, so
                // callers must handle a null DeviceData.
                ProductInfo pi = GetProductInfo();
                if (pi==null)
                    return null;
                // A fresh object is filled on each read, so a copy handed out earlier does not
                // change with later reads.
                AvantDeviceData data = new AvantDeviceData();
                data.ProductCode = pi.ProductCode;
                data.Features = pi.Features;
                data.Options = pi.Options;
                data.OEM = pi.OEM;
                data.Licensing = pi.Licensing;
                // GC.KeepAlive keeps this object reachable up to this point, so it cannot be
                // finalized while data it holds is still being read; the same call recurs
                // throughout these files.
                GC.KeepAlive(this);
                return data;
            }
        }

        public sealed override unsafe bool IsOpen {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_isOpen; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { 
                // Only a real change does anything, so setting the same value twice leaves the
                // product info untouched.
                if (m_isOpen!=value)
                {
                    m_isOpen = value;
                    // With the device closed the product info loses the mode switch, so its
                    // WriteProductInfo returns false until the next open.
                    ProductInfo pi = m_productInfo;
                    if (pi != null)
                        pi.ModeSwitch = value ? m_modeSwitch : null;
                    GC.KeepAlive(this);
                }
            }
        }
        #region IHardwareDevice interface overrides

        unsafe public override T GetInterface<T>() 
        {
            // Each known interface is served from the lazily built caches; a null result is
            // returned as null, and any other type goes to the base class.
            if (typeof(T) == typeof(IProductInfo))
            {
                GC.KeepAlive(this);
                return (T)(IProductInfo)GetProductInfo();
            }
            if (typeof(T) == typeof(IFeatureControl))
            {
                GC.KeepAlive(this);
                return (T)(IFeatureControl)GetFeatureControl();
            }
            if (typeof(T) == typeof(IProductLicense))
            {
                GC.KeepAlive(this);
                return (T)(IProductLicense)GetProductLicense();
            }
            return base.GetInterface<T>();
        }

        #endregion IHardwareDevice interface overrides

        /// <summary>
        /// Virtual: CreateProductInfo and GetProductInfo read the pointer through here, so an
        /// override changes which pointer product info receives.
        /// </summary>
        unsafe public virtual CModeSwitch* ModeSwitch
        {
            get { return m_modeSwitch; }
        }

        /// <summary>
        /// Joins the product info text with GetExtraText. Long format puts the extra text on a new
        /// line, and short format appends it after a comma, so short text "A" with extra "B" gives
        /// "A, B". Returns null when there is no product info or it has no text; without extra text
        /// the product text is returned alone.
        /// </summary>
        public override string GetText([MarshalAs(UnmanagedType.U1)] bool longFormat)
        {
            ProductInfo pi = GetProductInfo();
            if (pi == null)
                return null;
            string text = pi.GetText(longFormat);
            if (text == null)
            {
                GC.KeepAlive(this);
                return null;
            }
            string maintext = GetExtraText(longFormat);
            if (maintext != null)
            {
                if (longFormat)
                    text += "\n";
                else
                    text += ", ";
                text += maintext;
            }
            GC.KeepAlive(this);
            return text;
        }

        public override string LongSerial
        {
            get 
            { 
                string serial;
                // Reports the short product-info text, not the Serial property, and only while the
                // hardware and its device object exist; otherwise null.
                if (m_hardware != null && m_hardware.Device != null)
                {
                    IProductInfo pi = this.GetInterface<IProductInfo>();
                    serial = (pi != null) ? pi.GetText(false) : null;
                    GC.KeepAlive(this);
                    return serial;
                }
                GC.KeepAlive(this);
                return null;
            }
        }

        //! Creates new instance of ProductInfo object derived from ProductInfo. If GetProductInfo override is used the override CreateProductInfo should be done too, relevant GetProductInfo and CreateProductInfo must have same return value.
        unsafe protected virtual ProductInfo CreateProductInfo()
        {
            return new ProductInfo(m_hardware.Id, ModeSwitch, m_productTypes, m_presetFeatures);
        }

        //! Common batch to obtain ProductInfo for the devices of this kind
        unsafe protected virtual ProductInfo GetProductInfo()
        {
            OpenDeviceHelper od = null;
            ProductInfo pi;
            // A cached result returns at once without touching the device.
            ProductInfo cached = m_productInfo;
            if (cached != null)
                return cached;

            // The helper opens the device only if it was closed and closes it again when the block
            // ends, so a caller that already had the device open keeps it open.
            using (od = new OpenDeviceHelper(this))
            {
                // Both failures return null without caching anything, so the next call retries.
                if (!od.IsOpen)
                    return null;
                if (ModeSwitch == null)
                    return null;
                // keep here for simplicity with only one object instance
                pi = CreateProductInfo();
                // Cached inside the block, before the helper may close the device; every later
                // caller gets this same instance.
                m_productInfo = pi;
            }
            return pi;
        }

        protected virtual IFeatureControl GetFeatureControl()
        {
            // Takes the feature control from the product info once and keeps it; with no product
            // info the result stays null.
            IFeatureControl fc = m_featureControl;
            if (fc != null)
                return fc;
            ProductInfo pi = GetProductInfo();
            if (pi!=null)
                m_featureControl = pi.FeatureControl;
            GC.KeepAlive(this);
            return m_featureControl;
        }

        protected virtual IProductLicense GetProductLicense()
        {
            IProductLicense pl = m_productLicense;
            if (pl!=null)
                return pl;
            // The licence reads its signature from the product info through GetInterface, which
            // hits the cache filled here, so it is created only once product info exists.
            if (GetProductInfo() != null)
                m_productLicense = new AvantProductLicense(this);
            return m_productLicense;
        }

        protected void OnDeviceChange([MarshalAs(UnmanagedType.U1)] bool addedOrRemoved)
        {
            // Only a removal (false) raises an error, with a fixed code and no message; an
            // addition is ignored.
            if (!addedOrRemoved)
                raise_DeviceError(1167u, null);
        }

        protected void OnDeviceError(uint code, string message)
        {
            raise_DeviceError(code, message);
        }

        protected virtual void OnError(uint code)
        {
            raise_DeviceError(code, null);
        }
        /// <summary>
        /// Hook for subclasses to add text to GetText; null adds nothing.
        /// </summary>
        protected virtual string GetExtraText([MarshalAs(UnmanagedType.U1)] bool longFormat)
        {
            return null;
        }

    } // class AvantHardwareDevice
} // namespace Hardware.CommonHardware
