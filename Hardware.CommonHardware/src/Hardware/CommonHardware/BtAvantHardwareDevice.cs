using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common.Interfaces.Hardware;
using Common.Interfaces.Enums;
using System.Windows.Threading;
using System.Diagnostics;
using msclr;
using std;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Base class for Avant + Bluetooth hardware.
    /// </summary>
    public unsafe abstract partial class BtAvantHardwareDevice : AvantHardwareDevice, IRemHardwareDevice, IBtRemHardwareDevice
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="hardware">The underlying IHardware.</param>
        /// <param name="productType">The supported product type(s).</param>
        public BtAvantHardwareDevice(IHardware hardware, ProductType productType)
            : base(hardware, productType)
        {
            m_useProbeLeds = true;
            // Index 0 is read by IsFFPowered and index 2 by IsUSB3Powered. The array is sized to
            // three entries for those reads.
            m_power = new double[3];
            // While no product data is loaded the pointer stays null, and destruct frees it only
            // when it is non-null.
            m_productData = null;
            m_productDataAddress = 0xffffffff;
            // If anything in the try throws, the flag stays false and the base part is disposed
            // before the exception leaves the constructor.
            bool dispose = false;
            try
            {
                m_prevBtSwitches = 0;
                m_btSwitches = 0;
                dispose = true;
            }
            finally
            {
                if (!dispose)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="hardware">The underlying IHardware.</param>
        /// <param name="productTypes">The supported product type(s).</param>
        public BtAvantHardwareDevice(IHardware hardware, params ProductType[] productTypes)
            : base(hardware, productTypes)
        {
            m_useProbeLeds = true;
            m_power = new double[3];
            m_productData = null;
            m_productDataAddress = 0xffffffff;
            bool dispose = false;
            try
            {
                m_prevBtSwitches = 0;
                m_btSwitches = 0;
                dispose = true;
            }
            finally
            {
                if (!dispose)
                {
                    base.Dispose(true);
                }
            }
        }
        #endregion

        #region Destructor
        private void destruct()
        {
            // Device must be closed before unloading the firmware module
            CloseEx(true);
            // The pointer is freed once and then cleared, so a later destruct from either Dispose
            // path does not free it again.
            CBtRemProductData* productData = m_productData;
            if (productData != null)
            {
                Module1.delete(productData, 76);
                m_productData = null;
            }
        }

        private void finalize()
        {
            destruct();
        }
        #endregion

        #region Attributes

        internal bool m_useProbeLeds;
        /// <summary>
        /// Stores the desired state of BT switches: 0x00, or-able value containing switch operators (BAVANT_BTSWITCH_XXX)
        /// </summary>
        protected int m_btSwitches;

        /// <summary>
        /// Holds the previous state of BT switches: 0x000 as returned by GetBTSwitches(), or-able value containing switch states (BAVANT_BTSWITCH_XXX)
        /// </summary>
        protected int m_prevBtSwitches;

        /// <summary>
        /// Stores the last time the BT power was updated.
        /// </summary>
        protected DateTime m_lastPowerUpdate;

        /// <summary>
        /// Stores the power values. See IHardwarePower.
        /// </summary>
        protected double[] m_power;

        /// <summary>
        /// This native block is owned by this object and released in destruct, not by the garbage
        /// collector.
        /// </summary>
        protected CBtRemProductData* m_productData;
        protected uint m_productDataAddress;

        /// <summary>
        /// Timer used to shut down the BT after a delay.
        /// </summary>
        public DispatcherTimer m_btCloseTimer;
        #endregion



        #region Properties
        /// <summary>
        /// Gets if FF fibre is powered.
        /// </summary>
        protected bool IsFFPowered
        {
            get
            {
                // Each read calls UpdatePower(null) first. If that returns false, the property is
                // false regardless of the stored values; otherwise it is true when entry 0 exceeds
                // 1.0.
                return (UpdatePower(null) && m_power[0] > 1.0) ? true : false;
            }
        }

        /// <summary>
        /// Gets if USB3 cable is powered.
        /// </summary>
        protected bool IsUSB3Powered
        {
            get
            {
                // This is true when UpdatePower succeeds and entry 2 exceeds 1.0.
                return (UpdatePower(null) && m_power[2] > 1.0) ? true : false;
            }
        }

        #endregion


        #region IRemHardwareDevice

        #region Close
        /// <summary>
        /// Close the device.
        /// </summary>
        public override void Close()
        {
            // Call CloseEx to close regardless of BT state
            CloseEx(false);
        }
        #endregion

        #region RemMicrophoneNumber
        /// <summary>
        /// Gets the type of Avant with Bluetooth REM probes.
        /// </summary>
        /// <returns>Always 2.</returns>
        public override int RemMicrophoneNumber
        {
            get { return 2; }
        }
        #endregion

        #region ProbeGains
        /// <summary>
        /// Gets list of gain/losses for the microphone.
        /// </summary>
        public virtual IList<double> ProbeGains
        {
            get
            {
                return null;
            }
        }
        #endregion

        #region ReferenceGains
        /// <summary>
        /// Gets list of gain/losses for the reference.
        /// </summary>
        public virtual IList<double> ReferenceGains
        {
            get
            {
                return null;
            }
        }
        #endregion

        #region Power
        /// <summary>
        /// Gets the power supply values for this device.
        /// </summary>
        public double[] Power
        {
            get
            {
                // This returns the internal array itself, not a copy, so writes by callers change
                // m_power.
                return m_power;
            }
        }
        #endregion

        #endregion


        #region IBTRemHardwareDevice

        #region ShutdownBT
        /// <summary>
        /// Turn off BT chip power for this device's Avant unit.
        /// </summary>
        public void ShutdownBT()
        {
            lock (this)
            {
                // When the switches are already 0, nothing is sent and the device is not opened.
                // If the device cannot be opened, the desired state is left unchanged.
                if (m_btSwitches != 0)
                {
                    using (OpenDeviceHelper deviceHelper = new OpenDeviceHelper(this))
                    {
                        if (deviceHelper.IsOpen)
                        {
                            m_btSwitches = 0;
                            UpdateBtSwitches();
                        }
                    }
                }
            }
        }
        #endregion

        #region StopBTCloseTimer
        /// <summary>
        /// Stop the BT close timer. Does nothing if timer not started.
        /// </summary>
        /// <returns>True if timer was running and was stopped, otherwise false.</returns>
        public bool StopBTCloseTimer()
        {
            lock (this)
            {
                // The timer is stopped and cleared under the lock, so of two concurrent callers
                // only one gets true.
                DispatcherTimer btCloseTimer = m_btCloseTimer;
                if (btCloseTimer != null)
                {
                    btCloseTimer.Stop();
                    m_btCloseTimer = null;
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region OnBTCloseTimerTick
        /// <summary>
        /// Stop the BT close timer and shutdown the BT.
        /// </summary>
        public void OnBTCloseTimerTick(object sender, EventArgs eventArgs)
        {
            // A DispatcherTimer keeps ticking until stopped, so it is stopped before the shutdown
            // to avoid repeated shutdown calls.
            StopBTCloseTimer();
            ShutdownBT();
        }
        #endregion

        #region UseProbeLeds
        /// <summary>
        /// Should the connection status of BT probes be shown on Avant with BT LEDs.
        /// </summary>
        /// <remarks>
        /// Use this to disable showing BT probe connection state if multiple Avant BT instances
        /// are used. This is needed because UMC supports only one ProbeLedStrip object instance.
        /// </remarks>
        public override bool UseProbeLeds
        {
            get
            {
                return m_useProbeLeds;
            }
            set
            {
                m_useProbeLeds = value;
            }
        }
        #endregion

        #region ReadBTSector
        /// <summary>
        /// Read a 128 bytes block of firmware from a address and sector.
        /// </summary>
        /// <param name="address">Address to read from: 0x50..0x57</param>
        /// <param name="sector">Internal sector used depends on the address value. When reading from address 0x50 only 0..15 are valid.</param>
        /// <param name="data">Byte array of 128 byte for the read data.</param>
        /// <param name="readDataVector">DateVector to read the data from. Stored secuential in the data.</param>
        public virtual bool ReadBTSector(int address, int sector, byte* data, void* readDataVector)
        {
            // The cast selects the overload taking std.dd*. Passing the void* unchanged would call
            // this method again.
            return ReadBTSector(address, sector, data, (std.dd*)readDataVector);
        }
        #endregion

        #region WriteBTSector
        /// <summary>
        /// Write a 128 bytes block of firmware to a address and sector.
        /// </summary>
        /// <param name="address">Address to write to: 0x50..0x57</param>
        /// <param name="sector">Internal sector used depends on the address value. When writing to address 0x50 only 0..15 are valid.</param>
        /// <param name="data">Byte array of 128 byte to write.</param>
        /// <param name="readDataVector">DateVector to read the data from. Stored secuential in the data.</param>
        public virtual bool WriteBTSector(int address, int sector, byte* data, void* readDataVector)
        {
            return WriteBTSector(address, sector, data, (dd*)readDataVector);
        }
        #endregion


        #region ModeSwitch

        /// <summary>
        /// Gets pointer to Avant ModeSwitch data.
        /// </summary>
        public virtual CModeSwitch* ModeSwitch
        {
            get
            {
                return m_modeSwitch;
            }
        }
        #endregion

        #region ReadLastConnectedSerial
        /// <summary>
        /// Gets the serial number of the last connected BT REM Probes.
        /// </summary>
        /// <returns>The serial number or null if not found.</returns>
        public virtual string ReadLastConnectedSerial(Earside earside)
        {
            // A closed device returns null, the same result as an empty serial slot.
            if (!IsOpen)
            {
                return null;
            }
            // N.B. Bytes 2-3 comprise ID, but major/minor versions may differ between Laumas,
            // RemProbe and RemReference, so ignore them.
            int productOffset = (int)earside * 18;
            Debug.Assert(0 == productOffset % 2);
            // A zero first byte means no serial is stored. Otherwise String(sbyte*) reads up to
            // the next zero byte using the system default code page.
            return *(productOffset + (sbyte*)ProductData + 2 + 2) == 0x00
            ? null
            : new string(productOffset + (sbyte*)ProductData + 2 + 2);
        }
        #endregion

        #endregion



        #region IDisposable

        /// <summary> 
        /// Disposes the object
        /// </summary>
        /// <param name="disposeMask">True when called from Dispose, false when called during finalization.</param>
        protected override void Dispose(bool disposeMask)
        {
            if (disposeMask == true)
            {
                // destruct runs inside try, so base disposal still happens if closing the device
                // or freeing the product data throws.
                try
                {
                    destruct();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    destruct();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
        #endregion
    };
}

namespace msclr
{
    internal struct _detail_class
    {
        public static string _safe_true = dummy_struct.dummy_string;
        public static string _safe_false = null;

        public struct dummy_struct
        {
            public static readonly string dummy_string = "";
        };
    };

}
