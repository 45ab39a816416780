/*
 * Drives a native FFT filter chain from a dedicated worker thread and hands the results to the
 * event paths of BaseFftMeasurement. PrepareStart creates the controls and filters, applies the
 * enabled flag, lets the subclass add its filters, and builds the thread without starting it.
 * Start resets the FFT and sample events and starts that thread, preparing first if needed. Stop
 * signals the stop event and clears the prepared flag, so each run gets a new thread. Band
 * settings, sample interval and delay are sent to the native filters when those exist and are kept
 * in fields either way.
 */
namespace Cores.RemHit
{
	using System;
	using System.Runtime.ExceptionServices;
	using System.Runtime.InteropServices;
	using System.Threading;

	using Common.Interfaces.Core.RemHit;
	using Common.Interfaces.Enums;
	using Common.Interfaces.Hardware;

	using msclr;

	public abstract partial class FftMeasurement : BaseFftMeasurement, IFftMeasurement, ISampleStreamProperties, IDisposable
	{
		#region Field

		protected int m_minFrequency;
		protected int m_maxFrequency;
		protected int m_octaveDivider;
		protected bool m_fillEmptyBins;

		protected int m_fftsPerSecond;

		protected int m_channel;

		protected Earside m_earside;

		/// <summary>
		/// Two slots: index 0 backs GainLeft and index 1 backs GainRight.
		/// </summary>
		protected double[] m_gain;

		#region Unmanaged

		protected unsafe CPixMultiFilter* m_multiFilter;

		protected unsafe CPixFFTFilter* m_fftFilter;

		protected unsafe CRMSStreamFilter* m_rmsStreamFilter;

		protected unsafe CPixSampleFilter* m_sampleStreamFilter;

		protected unsafe CEvent* m_fftEvent;
		protected unsafe CEvent* m_sampleEvent;
		protected unsafe CEvent* m_stopEvent;

		#endregion
		#region Thread

		protected Thread m_fftThread;

		#endregion
		#region State

		protected bool m_isPrepared;
		protected bool m_isRunning;
		protected bool m_isEnabled;

		#endregion
		#region Link

		protected IRemHitHardwareOffsets m_offsets;

		#endregion

		#region Sample

		protected double m_sampleStreamLength;
		protected double m_sampleStreamDelay;

		#endregion

		#endregion

		#region Konstruktion

		public FftMeasurement() : this(2) { }
		private unsafe void FinalizerAction() { _DisposeAction(); }

		#endregion

		#region Eigenschaft

		public virtual int TransformsPerSecond { get { return m_fftsPerSecond; } set { m_fftsPerSecond = value; } }

		/// <summary>
		/// The band setters call UpdateFftBins only when the value actually changes.
		/// </summary>
		public virtual int MinFrequency { get { return m_minFrequency; } set { if (m_minFrequency != value) { m_minFrequency = value; UpdateFftBins(); } } }

		public virtual int MaxFrequency { get { return m_maxFrequency; } set { if (m_maxFrequency != value) { m_maxFrequency = value; UpdateFftBins(); } } }

		public virtual int OctaveDivider { get { return m_octaveDivider; } set { if (m_octaveDivider != value) { m_octaveDivider = value; UpdateFftBins(); } } }

		public virtual bool FillEmptyBins { [return: MarshalAs(UnmanagedType.U1)] get { return m_fillEmptyBins; } [param: MarshalAs(UnmanagedType.U1)] set { if (m_fillEmptyBins != value) { m_fillEmptyBins = value; UpdateFftBins(); } } }

		public Earside Earside { get { return m_earside; } set { m_earside = value; } }

		public virtual int Channel { get { return m_channel; } set { m_channel = value; } }

		#region State

		public virtual unsafe void PrepareStart()
		{
			using (new @lock(this))
			{
				// Runs once per start cycle under the instance lock; a call while already prepared
				// or running does nothing.
				if (m_isPrepared || m_isRunning) return;
				CreateControls();
				CreateFilters();
				// If filter creation left either pointer null, the method returns with
				// m_isPrepared still false.
				if (m_multiFilter == null || m_fftFilter == null) return;
				Module1.MultiFilterEnable(m_multiFilter, m_isEnabled);
				AddFilters(m_multiFilter);
				// A stop signal left over from the previous Stop is cleared before the new thread
				// is created.
				Module1.ResetEvent(m_stopEvent->m_handle);
				Thread thread = new Thread(FftThread);
				m_fftThread = thread;
				thread.Name = "FFTMeasurement Thread";
				m_isPrepared = true;
			}
		}

		public virtual unsafe void Start()
		{
			if (m_isRunning)
			{
				return;
			}
			if (!m_isPrepared)
			{
				PrepareStart();
			}
			// Clearing both data events drops signals left over from an earlier run.
			Module1.ResetEvent(m_fftEvent->m_handle);
			Module1.ResetEvent(m_sampleEvent->m_handle);
			m_isRunning = true;
			if (m_fftThread != null)
			{
				m_fftThread.Start();
			}
			GC.KeepAlive(this);
		}

		public virtual unsafe void Stop()
		{
			if (m_isRunning)
			{
				// Clearing m_isPrepared makes the next Start call PrepareStart, which creates a
				// fresh Thread, because a started thread cannot be started again.
				m_isPrepared = false;
				m_isRunning = false;
				Thread thread;
				if ((thread = m_fftThread) != null)
				{
					Module1.SetEvent(m_stopEvent->m_handle);
					// The worker gets 3000 ms to exit after the stop event is set; after that it
					// is aborted.
					if (!thread.Join(3000))
					{
						thread.Abort();
					}
				}
				GC.KeepAlive(this);
			}
		}

		public override bool IsRunning { [return: MarshalAs(UnmanagedType.U1)] get { return m_isRunning; } }

		public virtual unsafe bool IsEnabled
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_isEnabled; }
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				if (m_isEnabled != value)
				{
					m_isEnabled = value;
					if (m_multiFilter != null)
					{
						Module1.MultiFilterEnable(m_multiFilter, value);
					}
					GC.KeepAlive(this);
				}
			}
		}

		#endregion

		/// <summary>
		/// Sends the current minimum frequency, maximum frequency, octave divider and fill mode to
		/// the FFT filter in one call; with no filter, nothing is sent.
		/// </summary>
		public virtual unsafe void UpdateFftBins()
		{
			using (new @lock(this))
			{
				if (m_fftFilter != null)
				{
					Module1.FFTFilterSetBands(m_fftFilter, MinFrequency, MaxFrequency, OctaveDivider,
						(int)(FillEmptyBins ? CPixFFTFilter.TFillEmptyBins.FillEmpty : CPixFFTFilter.TFillEmptyBins.LeaveEmpty));
				}
			}
			GC.KeepAlive(this);
		}

		#region Gain

		public virtual double GainLeft { get { return m_gain[0]; } set { m_gain[0] = value; } }

		public virtual double GainRight { get { return m_gain[1]; } set { m_gain[1] = value; } }

		#endregion

		public virtual unsafe double Latency
		{
			get
			{
				using (new @lock(this))
				{
					if (m_fftFilter != null)
					{
						// Latency is read from the FFT filter; with no filter it is 0.
						double result = Module1.qy(m_fftFilter);
						GC.KeepAlive(this);
						return result;
					}
				}
				GC.KeepAlive(this);
				return 0.0;
			}
		}

		public virtual unsafe double SampleLength { get { return m_sampleStreamLength; } set { m_sampleStreamLength = value; if (m_sampleStreamFilter != null) { Module1.SampleFilterSetInterval(m_sampleStreamFilter, value); } GC.KeepAlive(this); } }

		/// <summary>
		/// The delay is rounded to the nearest whole number before it reaches the filter: 2.6 + 0.5
		/// = 3.1 truncates to 3, while 2.4 becomes 2.
		/// </summary>
		public virtual unsafe double SampleDelay { get { return m_sampleStreamDelay; } set { m_sampleStreamDelay = value; if (m_sampleStreamFilter != null) { Module1.qp(m_sampleStreamFilter, (int)(value + 0.5)); } GC.KeepAlive(this); } }

		/// <summary>
		/// In derived readers, RangeGain uses half of this value as the minimum time between gain
		/// switches.
		/// </summary>
		protected virtual int InputBufferLength { get { return 125; } }

		#endregion

		#region Funktion

		#region Filter

		protected abstract unsafe void AddFilters(CPixMultiFilter* filters);

		#endregion

		#region Control

		protected virtual void CreateControls()
		{

		}

		protected virtual void DestroyControls()
		{

		}

		protected virtual unsafe bool IsActive { [return: MarshalAs(UnmanagedType.U1)] get { return m_fftFilter != null; } }

		#endregion

		#region OnNewData

		/// <summary>
		/// FFT notifications feed both the FFT and RMS stream handlers; sample notifications feed
		/// only the sample handler.
		/// </summary>
		protected virtual void OnNewFftData()
		{
			HandleNewFftData();
			HandleRmsStreamData();
		}

		protected virtual void OnNewSampleData()
		{
			HandleSampleStreamData();
		}

		#endregion

		#region Schnittstelle

		protected virtual void InvokeError(uint code, string message)
		{

		}

		#endregion

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Both dispose flags lead to the same _DisposeAction.
			_DisposeAction();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		#endregion
	}
}
