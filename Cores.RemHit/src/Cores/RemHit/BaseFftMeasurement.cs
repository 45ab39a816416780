/*
 * Base class for measurements that publish FFT, RMS-stream and sample-stream results as events.
 * Subclasses call the protected Invoke methods from their worker code. When a Dispatcher is set,
 * each call is queued onto it with BeginInvoke; otherwise the matching raise method runs on the
 * calling thread. The raise methods deliver only while IsRunning is true, and they check it when
 * the call is delivered, so results queued before a stop are dropped when they reach the
 * dispatcher.
 */
namespace Cores.RemHit
{
	using System;
	using System.Runtime.InteropServices;
	using System.Windows.Threading;

	using Common.Interfaces.Core.Common;
	using Common.Interfaces.Core.RemHit;
	using Common.Interfaces.Enums;
	using Common.Interfaces.Hardware;

	public abstract class BaseFftMeasurement : IMeasurement, IRmsStreamMeasurement, ISampleStreamMeasurement
	{
		#region Char

		private Dispatcher m_dispatcher;

		#endregion
		#region Field

		protected NewMeasurementDataDelegate m_fftNewDataDelegate;
		protected RmsStreamDataDelegate m_rmsStreamDataDelegate;
		protected SampleStreamDataDelegate m_sampleStreamDataDelegate;

		#endregion

		#region Ereignisse

		public abstract bool IsRunning { [return: MarshalAs(UnmanagedType.U1)] get; }

		public virtual Dispatcher Dispatcher { get { return m_dispatcher; } set { m_dispatcher = value; } }

		/// <summary>
		/// Each event keeps its subscribers in one multicast delegate field, which the raise
		/// methods read; GC.KeepAlive keeps the instance reachable until the accessor finishes.
		/// </summary>
		public virtual event NewMeasurementDataDelegate NewDataAvailable { add { m_fftNewDataDelegate = (NewMeasurementDataDelegate)Delegate.Combine(m_fftNewDataDelegate, value); GC.KeepAlive(this); } remove { m_fftNewDataDelegate = (NewMeasurementDataDelegate)Delegate.Remove(m_fftNewDataDelegate, value); GC.KeepAlive(this); } }

		public virtual event RmsStreamDataDelegate NewRmsDataAvailable { add { m_rmsStreamDataDelegate = (RmsStreamDataDelegate)Delegate.Combine(m_rmsStreamDataDelegate, value); GC.KeepAlive(this); } remove { m_rmsStreamDataDelegate = (RmsStreamDataDelegate)Delegate.Remove(m_rmsStreamDataDelegate, value); GC.KeepAlive(this); } }

		public virtual event SampleStreamDataDelegate NewSampleDataAvailable { add { m_sampleStreamDataDelegate = (SampleStreamDataDelegate)Delegate.Combine(m_sampleStreamDataDelegate, value); GC.KeepAlive(this); } remove { m_sampleStreamDataDelegate = (SampleStreamDataDelegate)Delegate.Remove(m_sampleStreamDataDelegate, value); GC.KeepAlive(this); } }

		public virtual void raise_NewDataAvailable(Earside earside, ProbePoint[] points)
		{
			// Delegate.Remove returns null once the last handler is gone, so the null test covers
			// the case with no subscribers; IsRunning is read at delivery time, not when the call
			// was queued.
			if (IsRunning && m_fftNewDataDelegate != null && m_fftNewDataDelegate.GetInvocationList().Length > 0)
			{
				m_fftNewDataDelegate(earside, points);
			}
			GC.KeepAlive(this);
		}

		public virtual void raise_NewRmsDataAvailable(Earside earside, StreamRmsPoint[] points)
		{
			if (IsRunning && m_rmsStreamDataDelegate != null && m_rmsStreamDataDelegate.GetInvocationList().Length > 0)
			{
				m_rmsStreamDataDelegate(earside, points);
			}
			GC.KeepAlive(this);
		}

		public virtual void raise_NewSampleDataAvailable(Earside earside, SampleStreamPoint[] points)
		{
			if (IsRunning && m_sampleStreamDataDelegate != null && m_sampleStreamDataDelegate.GetInvocationList().Length > 0)
			{
				m_sampleStreamDataDelegate(earside, points);
			}
			GC.KeepAlive(this);
		}

		#endregion

		#region Funktion

		protected void InvokeNewDataAvailable(Earside earside, ProbePoint[] data)
		{
			// Unlike the RMS and sample paths, FFT data is queued without first checking IsRunning
			// or subscribers; raise_NewDataAvailable filters it later.
			if (Dispatcher != null)
			{
				Dispatcher.BeginInvoke(new Action<Earside, ProbePoint[]>(raise_NewDataAvailable), new object[] { earside, data });
			}
			else
			{
				raise_NewDataAvailable(earside, data);
			}
		}

		protected void InvokeNewRmsStreamData(Earside earside, StreamRmsPoint[] data)
		{
			// Checking here avoids queueing a dispatcher call that would deliver nothing; the
			// raise method repeats both checks because the state can change before the queued call
			// runs.
			if (IsRunning && (m_rmsStreamDataDelegate != null))
			{
				if (Dispatcher != null)
				{
					Dispatcher.BeginInvoke(new Action<Earside, StreamRmsPoint[]>(raise_NewRmsDataAvailable), new object[] { earside, data });
				}
				else
				{
					raise_NewRmsDataAvailable(earside, data);
				}
			}
		}

		protected void InvokeNewSampleStreamData(Earside earside, SampleStreamPoint[] data)
		{
			if (IsRunning && (m_sampleStreamDataDelegate != null))
			{
				if (Dispatcher != null)
				{
					Dispatcher.BeginInvoke(new Action<Earside, SampleStreamPoint[]>(raise_NewSampleDataAvailable), new object[] { earside, data });
				}
				else
				{
					raise_NewSampleDataAvailable(earside, data);
				}
			}
		}

		#endregion
	}
}
