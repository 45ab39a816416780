/*
 * Tracks the Bluetooth state of a two-sided probe device, one slot per side, with each Earside
 * value used directly as the slot index. Per-side queries for connection, readiness, serial and
 * pairing take Earside, and for Both or any higher value they combine slots 0 and 1. Calibration
 * values live in each slot's BtProbeState; setters lock that state, mark it Changed and raise a
 * Calibration state change only when a value differs. Raw probe data blocks are checked by CRC and
 * version before being decoded into calibration values and a calibration date, and each new
 * connection sets the LED mode for its slot.
 */
using System;
using System.Runtime.InteropServices;
using Common.Interfaces;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Hardware.CommonHardware;

namespace Hardware.SoldaVo
{
    internal partial class ALNOZORemProbeStateMonitor : BaseBtStateMonitor, IRemProbeStateMonitor
    {
        public IBtRemHardwareDevice Device => (IBtRemHardwareDevice)m_device;

        public override int BtIoNumber => 2;

        public ALNOZORemProbeStateMonitor(IBtRemHardwareDevice device)
            : base(2, device)
        {
            // The status address is shared by every slot, while the base address is offset per
            // slot in GetBtIoParams.
            m_statusAddress = 114;
            m_baseAddress = 112;
            bool constructed = false;
            // If setting the initial probe gain throws, constructed stays false and the finally
            // block disposes the base before the exception propagates.
            try
            {
                m_probeGain = -1;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    base.Dispose(true);
                }
            }
        }

        public override int GetBtIndex(Earside earside)
        {
            return (int)earside;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override unsafe bool GetBtIoParams(int index, int* btIndex, byte* statusAddress, byte* address)
        {
            *btIndex = index;
            *statusAddress = (byte)m_statusAddress;
            *address = (byte)(index + m_baseAddress);
            return true;
        }

        /// <summary>
        /// Every state this monitor creates is a BtProbeState with ALNOZOBtData attached, which
        /// lets GetBtProbeState cast the base state without a type check.
        /// </summary>
        public override BtDeviceState CreateDeviceState(int index, int btIndex)
        {
            BtProbeState probeState = new BtProbeState(index, btIndex)
            {
                Data = new ALNOZOBtData()
            };
            GC.KeepAlive(this);
            return probeState;
        }

        public override bool IsActive
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return base.IsActive;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                base.IsActive = value;
                if (value && m_fftControl == null)
                {
                    m_fftControl = ((IHardwareDevice)m_device).GetInterface<IFftControl>();
                }
                GC.KeepAlive(this);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsConnected(Earside earside)
        {
            // Any value from Both upward counts as both sides, so the device reports connected
            // only if slots 0 and 1 both are.
            if (earside >= Earside.Both)
            {
                return base.IsConnected(0) && base.IsConnected(1);
            }
            return base.IsConnected((int)earside);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsReady(Earside earside)
        {
            if (earside >= Earside.Both)
            {
                return base.IsReady(0) && base.IsReady(1);
            }
            return base.IsReady((int)earside);
        }

        /// <summary>
        /// Returns null while the side is not ready, false when the device exposes no calibration
        /// interface, and otherwise the calibration's own validity for that side.
        /// </summary>
        public virtual bool? IsCalibrated(Earside earside)
        {
            if (!IsReady(earside))
            {
                return null;
            }
            ALNOZORemCalibration calibration = (ALNOZORemCalibration)((IHardwareDevice)m_device).GetInterface<IRemHitCalibration>();
            if (calibration == null)
            {
                GC.KeepAlive(this);
                return false;
            }
            bool isValid = calibration.IsValid(earside);
            GC.KeepAlive(this);
            return isValid;
        }

        public virtual string GetSerial(Earside earside)
        {
            return base.GetSerial(GetBtIndex(earside));
        }

        public void SetSerial(Earside earside, string serial)
        {
            base.SetSerial(GetBtIndex(earside), serial);
        }

        /// <summary>
        /// Casts the index straight back to Earside with no range check, mirroring GetBtIndex.
        /// </summary>
        public override Earside? GetEarside(int index)
        {
            return (Earside)index;
        }

        public virtual string GetLastConnectedSerial(Earside earside)
        {
            return base.GetLastConnectedSerial(GetBtIndex(earside));
        }

        public virtual int? GetBatteryCharge(Earside earside)
        {
            return base.GetBatteryCharge((int)earside);
        }

        /// <summary>
        /// A slot that has never been calibrated or parsed reports (0.0, 0.0) instead of null.
        /// </summary>
        public (double RefCalibration, double ProbeCalibration) GetCalibration(Earside earside)
        {
            BtProbeState btProbeState = GetBtProbeState((int)earside);
            lock (btProbeState)
            {
                if (btProbeState.Calibration != null)
                {
                    double probe = btProbeState.Calibration.Probe;
                    double reference = btProbeState.Calibration.Reference;
                    GC.KeepAlive(this);
                    return (RefCalibration: reference, ProbeCalibration: probe);
                }
                GC.KeepAlive(this);
                return (RefCalibration: 0.0, ProbeCalibration: 0.0);
            }
        }

        public void SetRefCalibration(Earside earside, double value)
        {
            BtProbeState btProbeState = GetBtProbeState((int)earside);
            lock (btProbeState)
            {
                if (btProbeState.Calibration == null)
                {
                    btProbeState.Calibration = new BtProbeState.CalibrationData();
                }
                // An unchanged value leaves the timestamp, data status and listeners untouched.
                if (btProbeState.Calibration.Reference != value)
                {
                    btProbeState.Calibration.Reference = value;
                    btProbeState.CalibrationTime = DateTime.Now;
                    btProbeState.DataStatus = BtDeviceState.DataStates.Changed;
                    InvokeStateChanged(IBtStateMonitor.StateChange.Calibration, (int)earside, earside, this);
                }
            }
        }

        public void SetProbeCalibration(Earside earside, double value)
        {
            BtProbeState btProbeState = GetBtProbeState((int)earside);
            lock (btProbeState)
            {
                if (btProbeState.Calibration == null)
                {
                    btProbeState.Calibration = new BtProbeState.CalibrationData();
                }
                // object.Equals on boxed doubles treats NaN as equal to NaN, so setting NaN again
                // raises no second change.
                if (!object.Equals(btProbeState.Calibration.Probe, value))
                {
                    btProbeState.Calibration.Probe = value;
                    btProbeState.CalibrationTime = DateTime.Now;
                    btProbeState.DataStatus = BtDeviceState.DataStates.Changed;
                    InvokeStateChanged(IBtStateMonitor.StateChange.Calibration, (int)earside, earside, this);
                }
            }
        }

        public DateTime GetCalibrationTime(Earside earside)
        {
            DateTime calibrationTime = GetBtProbeState((int)earside).CalibrationTime;
            GC.KeepAlive(this);
            return calibrationTime;
        }

        /// <summary>
        /// This locks the monitor itself, not the slot's state object, and raises a Calibration
        /// change even when the time is unchanged.
        /// </summary>
        public void SetCalibrationTime(Earside earside, DateTime time)
        {
            lock (this)
            {
                GetBtProbeState((int)earside).CalibrationTime = time;
                InvokeStateChanged(IBtStateMonitor.StateChange.Calibration, (int)earside, earside, this);
            }
        }

        public override bool IsPairingSupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return true;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool EnablePairing(Earside earside, [MarshalAs(UnmanagedType.U1)] bool enable)
        {
            // Single sides give a one-bit mask from their index, e.g. index 1 gives 1 << 1 = 2;
            // Both or higher gives 3, covering bits 0 and 1.
            int mask = ((earside < Earside.Both) ? (1 << GetBtIndex(earside)) : 3);
            return base.EnablePairing(mask, enable);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool ShowPairing()
        {
            HardwareUI.ProbePairingViewModel.Show(this);
            return true;
        }

        public void SetProbeGain([MarshalAs(UnmanagedType.U1)] bool isReference, int side, int gainStep)
        {
        }

        protected virtual int EarsideToBtIndex(Earside earside)
        {
            return (int)earside;
        }

        protected override void OnConnectionChanged(int index)
        {
            // The base handler runs first so the connection state is up to date before the LED
            // mode is set for a newly connected slot.
            base.OnConnectionChanged(index);
            if (base.IsConnected(index))
            {
                SetLEDMode(index);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected unsafe bool ParseProbeData(byte* data, BtProbeState probeState)
        {
            lock (probeState)
            {
                // Data already handled is not parsed again; the result reflects whether the
                // existing status is Writing or later.
                if (probeState.DataStatus != BtDeviceState.DataStates.None)
                {
                    bool result = probeState.DataStatus >= BtDeviceState.DataStates.Writing;
                    GC.KeepAlive(this);
                    return result;
                }
                CProbeData* probeData = (CProbeData*)data;
                // The CRC covers the first 14 bytes of the block; a mismatch marks the slot Error
                // without touching its calibration.
                if (probeData->crc != Module1.CalcCRC(probeData, 14, 0, true))
                {
                    probeState.DataStatus = BtDeviceState.DataStates.Error;
                    GC.KeepAlive(this);
                    return false;
                }
                // Only version 1 is accepted; versions below and above both mark the slot Error.
                if (probeData->version < 1)
                {
                    probeState.DataStatus = BtDeviceState.DataStates.Error;
                    GC.KeepAlive(this);
                    return false;
                }
                if (probeData->version > 1)
                {
                    probeState.DataStatus = BtDeviceState.DataStates.Error;
                    GC.KeepAlive(this);
                    return false;
                }
                probeState.Calibration = new BtProbeState.CalibrationData();
                // Stored values are tenths, so a raw reference of 235 becomes 23.5.
                probeState.Calibration.Reference = probeData->reference / 10.0;
                probeState.Calibration.Probe = probeData->probe / 10.0;
                // The DateTime constructor throws ArgumentOutOfRangeException for an impossible
                // year, month or day; that happens inside the lock, leaving DataStatus unchanged.
                probeState.CalibrationTime = new DateTime(probeData->year, probeData->month, probeData->day);
                probeState.DataStatus = BtDeviceState.DataStates.Valid;
                GC.KeepAlive(this);
                return true;
            }
        }

        protected void SaveLastConnectedSerial(Earside earside, string serial)
        {
            // A null or empty serial is ignored, so an earlier stored serial is not overwritten by
            // a blank one.
            if (string.IsNullOrEmpty(serial))
            {
                GC.KeepAlive(this);
                return;
            }
            Device.WriteLastConnectedSerial(earside, serial);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The cast holds because CreateDeviceState builds every slot as a BtProbeState.
        /// </summary>
        protected BtProbeState GetBtProbeState(int index)
        {
            return (BtProbeState)base.GetBtDeviceState(index);
        }
    }
}
