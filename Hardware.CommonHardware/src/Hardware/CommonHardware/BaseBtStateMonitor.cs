// Stands in for device code not in the first commit: the monitor of the Bluetooth sub-devices
// (probes) of a Bluetooth Avant device. Polling the device's Bluetooth IO is device protocol and is
// not rebuilt: the states stay as the derived monitor and its callers set them, nothing connects.
using System;
using Common.Interfaces.Enums;

namespace Hardware.CommonHardware
{
    public interface IBtStateMonitor
    {
        /// <summary>
        /// The changes of a sub-device's state; the REM probe changes plus Calibration.
        /// </summary>
        enum StateChange
        {
            IsConnected,
            IsReady,
            Battery,
            Modified,
            HardwareError,
            LowBatteryShutdown,
            Calibration
        }

        bool IsActive { get; set; }
    }

    public abstract unsafe class BaseBtStateMonitor : IBtStateMonitor, IDisposable
    {
        protected IBtRemHardwareDevice m_device;
        protected int m_statusAddress;
        protected int m_baseAddress;
        private readonly BtDeviceState[] m_states;
        private bool m_isActive;

        protected BaseBtStateMonitor(int count, IBtRemHardwareDevice device)
        {
            m_device = device;
            m_states = new BtDeviceState[count];
        }

        public abstract int BtIoNumber { get; }

        public abstract int GetBtIndex(Earside earside);

        /// <summary>
        /// Where the Bluetooth IO of sub-device index is read: its Bluetooth index, the status
        /// address and the data address.
        /// </summary>
        public abstract bool GetBtIoParams(int index, int* btIndex, byte* statusAddress, byte* address);

        public virtual BtDeviceState CreateDeviceState(int index, int btIndex)
        {
            return new BtDeviceState(index, btIndex);
        }

        public virtual Earside? GetEarside(int index)
        {
            return null;
        }

        public virtual bool IsActive
        {
            get { return m_isActive; }
            set { m_isActive = value; }
        }

        public virtual bool IsPairingSupported => false;

        public virtual bool ShowPairing()
        {
            return false;
        }

        /// <summary>
        /// Pairing of the sub-devices in mask (bit per Bluetooth index); refused without the device protocol.
        /// </summary>
        public virtual bool EnablePairing(int mask, bool enable)
        {
            return false;
        }

        public bool IsConnected(int index) => GetBtDeviceState(index).IsConnected;

        public bool IsReady(int index) => GetBtDeviceState(index).IsReady;

        public string GetSerial(int index) => GetBtDeviceState(index).Serial;

        public void SetSerial(int index, string serial) => GetBtDeviceState(index).Serial = serial;

        public string GetLastConnectedSerial(int index) => GetBtDeviceState(index).LastConnectedSerial;

        public int? GetBatteryCharge(int index) => GetBtDeviceState(index).BatteryCharge;

        /// <summary>
        /// The state of sub-device index, made by CreateDeviceState on first use.
        /// </summary>
        protected BtDeviceState GetBtDeviceState(int index)
        {
            lock (m_states)
            {
                if (m_states[index] == null)
                {
                    int btIndex = index;
                    byte statusAddress, address;
                    GetBtIoParams(index, &btIndex, &statusAddress, &address);
                    m_states[index] = CreateDeviceState(index, btIndex);
                }
                return m_states[index];
            }
        }

        /// <summary>
        /// A disconnected sub-device loses what was read from it.
        /// </summary>
        protected virtual void OnConnectionChanged(int index)
        {
            var state = GetBtDeviceState(index);
            if (!state.IsConnected)
                state.Reset();
            InvokeStateChanged(IBtStateMonitor.StateChange.IsConnected, index, GetEarside(index), this);
        }

        protected virtual void InvokeStateChanged(IBtStateMonitor.StateChange change, int index, Earside? earside, object sender)
        {
        }

        /// <summary>
        /// The LED mode of a connected sub-device is device protocol: nothing is sent.
        /// </summary>
        protected virtual void SetLEDMode(int index)
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            m_isActive = false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
