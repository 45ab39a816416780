/*
 * Tracks the state of two Bluetooth REM probes, one per ear side, where an Earside value maps
 * straight to a probe index (0 or 1) and any value from Earside.Both upward stands for both
 * probes. It gives the base monitor each probe's IO addresses and a probe state object, and it
 * checks and decodes the data block read from a probe into calibration values and a calibration
 * date. The calibration setters change that state under a lock on the probe state, mark it as
 * written and raise a Calibration state change. Each time a probe connects, the stored gain and
 * the LED mode are sent to it again.
 */
using System;
using System.Runtime.InteropServices;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Hardware.CommonHardware;
using Hardware.HardwareUI;

namespace Hardware.SoldaVo
{
	internal class ALNOZORemProbeStateMonitor : BaseBtStateMonitor, IRemProbeStateMonitor, IDisposable
	{
		public ALNOZORemProbeStateMonitor(IBtRemHardwareDevice device)
			: base(2, device)
		{
			// All probes share status address 114; each probe's data address is 112 plus its
			// index, so index 1 reads from 113.
			m_statusAddress = 114;
			m_baseAddress = 112;
			bool flag = false;
			try
			{
				// This value is passed to SetProbeGain each time a probe connects.
				m_probeGain = -1;
				flag = true;
			}
			finally
			{
				// If the assignment did not complete, the base part is disposed before the
				// exception leaves the constructor.
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		public IBtRemHardwareDevice Device => (IBtRemHardwareDevice)m_device;

		public override int BtIoNumber => 2;

		public override int GetBtIndex(Earside earside)
		{
			return (int)earside;
		}

		public override unsafe bool GetBtIoParams(int index, int* btIndex, byte* statusAddress, byte* address)
		{
			*btIndex = index;
			*statusAddress = (byte)m_statusAddress;
			*address = (byte)(m_baseAddress + index);
			return true;
		}

		/// <summary>
		/// Each probe gets its own new ALNOZOBtData object, and the cast in GetBtProbeState depends
		/// on this method creating a BtProbeState.
		/// </summary>
		public override BtDeviceState CreateDeviceState(int index, int btIndex)
		{
			BtProbeState btProbeState = new BtProbeState(index, btIndex);
			btProbeState.Data = new ALNOZOBtData();
			GC.KeepAlive(this);
			return btProbeState;
		}

		public override bool IsActive
		{
			set
			{
				base.IsActive = value;
				// The FFT interface is fetched only on the first activation that finds it null,
				// and deactivating does not clear it.
				if (value && m_fftControl == null)
				{
					m_fftControl = m_device.GetInterface<IFftControl>();
				}
				GC.KeepAlive(this);
			}
		}

		public virtual bool IsConnected(Earside earside)
		{
			int num;
			// A value of Both or above counts as connected only when indices 0 and 1 are both
			// connected.
			if (earside >= Earside.Both)
			{
				num = (base.IsConnected(0) && base.IsConnected(1)) ? 1 : 0;
			}
			else
			{
				int index = (int)earside;
				num = (base.IsConnected(index) ? 1 : 0);
			}
			return (byte)num != 0;
		}

		public virtual bool IsReady(Earside earside)
		{
			int num;
			if (earside >= Earside.Both)
			{
				num = (base.IsReady(0) && base.IsReady(1)) ? 1 : 0;
			}
			else
			{
				int index = (int)earside;
				num = (base.IsReady(index) ? 1 : 0);
			}
			return (byte)num != 0;
		}

		/// <summary>
		/// Returns null while the probe is not ready, and false when the device has no calibration
		/// interface.
		/// </summary>
		public virtual bool? IsCalibrated(Earside earside)
		{
			if (!IsReady(earside))
			{
				return null;
			}
			ALNOZORemCalibration remCalibration = (ALNOZORemCalibration)m_device.GetInterface<IRemHitCalibration>();
			if (remCalibration == null)
			{
				GC.KeepAlive(this);
				return false;
			}
			bool value = remCalibration.IsValid(earside);
			GC.KeepAlive(this);
			return value;
		}

		public virtual string GetSerial(Earside earside)
		{
			return GetSerial(GetBtIndex(earside));
		}

		public void SetSerial(Earside earside, string serial)
		{
			SetSerial(GetBtIndex(earside), serial);
		}

		public override Earside? GetEarside(int index)
		{
			return (Earside)index;
		}

		public virtual string GetLastConnectedSerial(Earside earside)
		{
			return GetLastConnectedSerial(GetBtIndex(earside));
		}

		public virtual int? GetBatteryCharge(Earside earside)
		{
			return GetBatteryCharge((int)earside);
		}

		/// <summary>
		/// Returns (0, 0) when no calibration has been read or set yet.
		/// </summary>
		public (double refValue, double probe) GetCalibration(Earside earside)
		{
			BtProbeState btProbeState = GetBtProbeState((int)earside);
			using (msclr.@lock @lock = new msclr.@lock(btProbeState))
			{
				if (btProbeState.Calibration == null)
				{
					GC.KeepAlive(this);
					return default;
				}
				double probe = btProbeState.Calibration.Probe;
				double reference = btProbeState.Calibration.Reference;
				GC.KeepAlive(this);
				return (reference, probe);
			}
		}

		public void SetRefCalibration(Earside earside, double value)
		{
			BtProbeState btProbeState = GetBtProbeState((int)earside);
			using (msclr.@lock @lock = new msclr.@lock(btProbeState))
			{
				if (btProbeState.Calibration == null)
				{
					btProbeState.Calibration = new BtProbeState.CalibrationData();
				}
				// An unchanged value returns early, so the time is not updated and no event is
				// raised.
				if (btProbeState.Calibration.Reference == value)
				{
					return;
				}
				btProbeState.Calibration.Reference = value;
				btProbeState.CalibrationTime = DateTime.Now;
				btProbeState.DataStatus = BtDeviceState.DataStates.Written;
				Earside? earside2 = earside;
				InvokeStateChanged(IBtStateMonitor.StateChange.Calibration, (int)earside, earside2, this);
			}
		}

		public void SetProbeCalibration(Earside earside, double value)
		{
			BtProbeState btProbeState = GetBtProbeState((int)earside);
			using (msclr.@lock @lock = new msclr.@lock(btProbeState))
			{
				if (btProbeState.Calibration == null)
				{
					btProbeState.Calibration = new BtProbeState.CalibrationData();
				}
				object value2 = value;
				double probe = btProbeState.Calibration.Probe;
				// Boxed Equals treats NaN as equal to NaN, so setting NaN again is a no-op here,
				// while the == check in SetRefCalibration counts NaN as a change every time.
				if (object.Equals(probe, value2))
				{
					return;
				}
				btProbeState.Calibration.Probe = value;
				btProbeState.CalibrationTime = DateTime.Now;
				btProbeState.DataStatus = BtDeviceState.DataStates.Written;
				Earside? earside2 = earside;
				InvokeStateChanged(IBtStateMonitor.StateChange.Calibration, (int)earside, earside2, this);
			}
		}

		public DateTime GetCalibrationTime(Earside earside)
		{
			DateTime calibrationTime = GetBtProbeState((int)earside).CalibrationTime;
			GC.KeepAlive(this);
			return calibrationTime;
		}

		/// <summary>
		/// This locks the monitor rather than the probe state, and it raises the event even when
		/// the time is unchanged.
		/// </summary>
		public void SetCalibrationTime(Earside earside, DateTime time)
		{
			using (msclr.@lock @lock = new msclr.@lock(this))
			{
				GetBtProbeState((int)earside).CalibrationTime = time;
				InvokeStateChanged(IBtStateMonitor.StateChange.Calibration, (int)earside, earside, this);
			}
		}

		public override bool IsPairingSupported => true;

		public virtual bool EnablePairing(Earside earside, [MarshalAs(UnmanagedType.U1)] bool enable)
		{
			// This builds a probe bit mask: Both gives 3 (bits 0 and 1), and a single side gives 1
			// << index, so index 1 gives 2.
			int num = ((earside >= Earside.Both) ? 3 : (1 << GetBtIndex(earside)));
			return EnablePairing(num, enable);
		}

		public override bool ShowPairing()
		{
			ProbePairingViewModel.Show(this);
			return true;
		}

		protected virtual int EarsideToBtIndex(Earside earside)
		{
			return (int)earside;
		}

		/// <summary>
		/// After a connect, the stored gain and the LED mode are sent to the probe again.
		/// </summary>
		protected override void OnConnectionChanged(int index)
		{
			base.OnConnectionChanged(index);
			if (IsConnected(index))
			{
				SetProbeGain(false, index, m_probeGain);
				SetLEDMode(index);
			}
		}

		/// <summary>
		/// Layout of the block: byte 0 must be 1; bytes 1–2 and 3–4 hold the reference and probe
		/// values as signed tenths; bytes 5–6, 7 and 8 hold the year, month and day; bytes 14–15
		/// hold a CRC over bytes 0–13.
		/// </summary>
		protected unsafe bool ParseProbeData(byte* data, BtProbeState probeState)
		{
			using (msclr.@lock @lock = new msclr.@lock(probeState))
			{
				// A block that was already read or written is not parsed again; the method then
				// returns true only if the status is Error or higher.
				if (probeState.DataStatus != default(BtDeviceState.DataStates))
				{
					byte b = ((probeState.DataStatus >= BtDeviceState.DataStates.Error) ? ((byte)1) : ((byte)0));
					GC.KeepAlive(this);
					return b != 0;
				}
				ushort num = Module1.CalcCRC(data, 14, 0, true);
				if (*(ushort*)(data + 14) != num || *data < 1 || *data > 1)
				{
					probeState.DataStatus = BtDeviceState.DataStates.ReadError;
					GC.KeepAlive(this);
					return false;
				}
				probeState.Calibration = new BtProbeState.CalibrationData();
				// A raw value of 235 gives 23.5.
				double value = (double)(*(short*)(data + 1)) / 10.0;
				probeState.Calibration.Reference = value;
				double value2 = (double)(*(short*)(data + 3)) / 10.0;
				probeState.Calibration.Probe = value2;
				// A month or a day of zero makes this constructor throw after Calibration has
				// already been replaced, and DataStatus is not changed.
				DateTime calibrationTime = new DateTime(*(ushort*)(data + 5), *(data + 7), *(data + 8));
				probeState.CalibrationTime = calibrationTime;
				probeState.DataStatus = BtDeviceState.DataStates.Read;
				GC.KeepAlive(this);
				return true;
			}
		}

		protected void SaveLastConnectedSerial(Earside earside, string serial)
		{
			// A null or empty serial is ignored, so the last stored serial is kept.
			if (string.IsNullOrEmpty(serial))
			{
				GC.KeepAlive(this);
				return;
			}
			Device.SetLastConnectedSerial((int)earside, serial);
			GC.KeepAlive(this);
		}

		protected BtProbeState GetBtProbeState(int index)
		{
			return (BtProbeState)GetBtDeviceState(index);
		}
	}
}
