/*
 * FFT reader bound to one hardware core that adjusts the probe gain after each FFT or sample block
 * the base class handles, stepping through the device's list of probe gains. The constructor takes
 * the ear side from the core number, copies the FFT control's Dispatcher and seeds both gain
 * slots. RangeGain reads the level from the native gain-control filter and moves one list entry up
 * or down, depending on the control mode flags. m_gain is shared with the base class, so ProbeGain
 * and GainRight name the same slot.
 */
namespace Cores.RemHit
{
	using System;
	using System.Windows.Threading;

	using Common.Interfaces.Core.Common;
	using Common.Interfaces.Core.RemHit;
	using Common.Interfaces.Enums;
	using Common.Interfaces.Hardware;

	using msclr;

	public abstract partial class BaseFftReader : FftMeasurement
	{
		protected int m_core;

		protected IFftControl m_fft;
		protected IRoutedHardwareDevice m_device;
		protected IRemHitHardwareDevice m_remHitDevice;

		protected double m_nextGainUpStep;
		protected DateTime m_gainRangeUpTime;
		protected DateTime m_gainSwitchingTime;

		protected unsafe CGainControlFilter* m_gainControlFilter;
		protected unsafe CIIRFilter* m_iirFilter;

		public unsafe BaseFftReader(int core, IFftControl fft, IRoutedHardwareDevice device, IRemHitHardwareOffsets offsets)
		{
			m_core = core;
			m_fft = fft;
			m_device = device;
			m_gainControlFilter = null;
			m_iirFilter = null;
			// If any step below throws, the finally block disposes the base before the exception
			// leaves the constructor.
			bool doneCtor = false;
			try
			{
				m_remHitDevice = m_device.GetInterface<IRemHitHardwareDevice>();
				m_earside = (Earside)core;
				m_offsets = offsets;
				Dispatcher = m_fft.Dispatcher;
				// Index 1 holds the probe gain and index 0 the reference gain, matching how
				// ProbeGain and ReferenceGain read them.
				m_gain[1] = -1.0;
				m_gain[0] = 0.0;
				doneCtor = true;
			}
			finally { if (!doneCtor) base.Dispose(true); }
		}

		#region Start/Stop

		public override unsafe void Stop()
		{
			base.Stop();

			// The IIR filter state is cleared only after the base has stopped the worker thread,
			// so a later start does not carry over old filter history.
			var iir = m_iirFilter; if(iir != null) Module1.IirFilterReset(iir);

			GC.KeepAlive(this);
		}

		#endregion

		#region Gain

		public virtual double ProbeGain { get { return m_gain[1]; } set { SetProbeGain(value); } }

		public virtual double ReferenceGain { get { return m_gain[0]; } set { /*Nothing to do at the moment*/ } }

		#endregion

		#region Funktion

		protected override void CreateControls()
		{

		}

		protected override void DestroyControls()
		{

		}

		#region OnNewData

		protected override void OnNewFftData()
		{
			base.OnNewFftData();

			RangeGain();
		}

		protected override void OnNewSampleData()
		{
			base.OnNewSampleData();

			RangeGain();
		}

		#endregion

		protected unsafe void RangeGain()
		{
			using (new @lock(this))
			{
				var remHit = m_remHitDevice; if (remHit == null || remHit.ProbeGains == null) { GC.KeepAlive(this); return; }

				// At least half an input buffer must pass since the last gain switch: with the
				// default InputBufferLength of 125, the integer division gives 62 ms.
				if ((DateTime.Now - m_gainSwitchingTime).TotalMilliseconds >= InputBufferLength / 2)
				{
					double gain = Module1.GainControlGetGain(m_gainControlFilter, 1);
					// A level below 0.3 moves the probe gain to the next list entry when
					// AutoIncrease is set; at the last entry nothing changes.
					if (gain < 0.3)
					{
						if (0 != (m_fft.ProbeGainControlMode & GainControlMode.AutoIncrease))
						{
							int index = remHit.ProbeGains.IndexOf(m_gain[1]);
							if (index < remHit.ProbeGains.Count - 1)
							{
								ProbeGain = remHit.ProbeGains[index + 1];
							}
						}
					}
					else if (gain < (m_nextGainUpStep + 6.0))
					{
						// A level below m_nextGainUpStep + 6 counts as in range and restarts the
						// one-second timer that gates stepping down.
						m_gainRangeUpTime = DateTime.Now;
					}
					else if (0 != (m_fft.ProbeGainControlMode & GainControlMode.AutoDecrease) && (DateTime.Now - m_gainRangeUpTime).TotalMilliseconds > 1000.0)
					{
						int index = remHit.ProbeGains.IndexOf(m_gain[1]);
						// Stepping down needs all of these: AutoDecrease set, more than 1000 ms
						// without an in-range reading, a lower entry above zero, and
						// InternalProbeGainControl not set.
						if (index > 0 && remHit.ProbeGains[index - 1] > 0 && 0 == (m_fft.ProbeGainControlMode & GainControlMode.InternalProbeGainControl))
						{
							ProbeGain = remHit.ProbeGains[index - 1];
						}
					}
				}
				GC.KeepAlive(this);
			}
		}

		protected override void InvokeError(uint code, string message)
		{
			if (Dispatcher != null)
			{
				// Device errors are queued to the dispatcher; without a dispatcher the error is
				// not forwarded.
				Dispatcher.BeginInvoke(new Action<uint, string>(m_device.InvokeDeviceError), new object[] { code, message });
			}
			GC.KeepAlive(this);
		}

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try { /*Nothing to do at the moment*/ }
				finally { base.Dispose(true); }
			}
			else
			{
				try { /*Nothing to do at the moment*/ }
				finally { base.Dispose(false); }
			}
		}

		#endregion
	}
}
