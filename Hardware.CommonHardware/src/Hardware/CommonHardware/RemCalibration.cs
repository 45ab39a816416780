using System;
using System.Linq;
using System.Runtime.InteropServices;
using Common.Interfaces;
using Common.Interfaces.Enums;
using Common.Interfaces.Core;

namespace Hardware.CommonHardware
{
    public unsafe class RemCalibration : Cores.Core.RemHit.BaseRemHitCalibration, Common.Interfaces.Hardware.IRemCalibration
    {
        CModeSwitch* m_modeSwitch;
        CRemProductData3* m_remProductData;

        Common.Interfaces.Hardware.IHardware m_hardware;
        bool m_isValid;
        // may need this if we choose to keep compatibility with saved hacFile
        int m_epromOffset;


        #region from BaseRemHitCalibration
        public override bool SupportSerial => true;

        public override bool Export(string path)
        {
            int pos = 0;
            for (int i = 0; i < 2; i++)
            {
                // Each probe's record is 140 bytes and its serial is a null-terminated ANSI string
                // 16 bytes in, so left is read at byte 16 and right at byte 156.
                string serial = Marshal.PtrToStringAnsi((IntPtr)(((byte*)m_remProductData) + pos + sizeof(int) * 4));
                // Loop index 0 and 1 are cast straight to Earside, so this relies on those two
                // values mapping to the two probes.
                SetDeviceSerial((Earside)i, serial);
                pos += 140;
            }
            // The serials must be set before the base export writes them out.
            return base.Export(path);

        }
        #endregion

        #region IDispose pattern
        void DisposeMonitoredResources()
        {

            // dispose the CRemProductData unmanaged memory
            DisposeCRemProductData();
        }

        void DisposeCRemProductData()
        {
            if (m_remProductData != null)
            {
                // The 556 passed here must match the size the product data block was allocated
                // with.
                Module1.delete((void*)m_remProductData, 556u);
                // Nulling the pointer makes a second call a no-op, so Dispose followed by the
                // finalizer cannot free it twice.
                m_remProductData = null;
            }
        }

        /// <summary>
        /// Default Finalize method; releases the unmanaged product data
        /// </summary>
        ~RemCalibration()
        {
            // only release the unmanaged resources because we are being called non-deterministically
            Dispose(false);
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeMonitoredResources();

            }
            else
            {
                // the base finalizer runs after this when called from the finalizer
                DisposeCRemProductData();
            }
        }

        public sealed override void Dispose()
        {
            Dispose(true);

            // Native memory is already released at this point, so the finalizer is not needed.
            GC.SuppressFinalize(this);

        }

        public RemCalibration()
        {

        }
        #endregion

        #region Default Curve 
        static Common.Interfaces.Core.Common.GainPoint[] m_defaultReferenceCurve;
        #endregion
    }

}
