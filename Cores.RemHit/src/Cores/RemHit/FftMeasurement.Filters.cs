namespace Cores.RemHit
{
	using System;
	using System.Runtime.InteropServices;

	using Common.Interfaces.Core.Common;
	using Common.Interfaces.Core.RemHit;

	using msclr;

	/// <summary>
	/// The filters, the worker thread and the data hand-over of the measurement: the FFT filter and the
	/// sample filter run inside the multi filter, signal their events, and the thread turns their
	/// results into points for the listeners.
	/// </summary>
	public abstract partial class FftMeasurement
	{
		/// <summary>
		/// INFINITE of WaitForMultipleObjects.
		/// </summary>
		private const uint WaitInfinite = 0xFFFFFFFF;

		/// <summary>
		/// Starts with 100 Hz to 10 kHz in octaves and one transform per input buffer (1000 / 125 ms).
		/// </summary>
		protected unsafe FftMeasurement(int channel)
		{
			m_channel = channel;
			m_gain = new double[2];
			m_minFrequency = 100;
			m_maxFrequency = 10000;
			m_octaveDivider = 1;
			m_fftsPerSecond = 1000 / InputBufferLength;
			// The data events reset themselves when the thread wakes; the stop event stays set until
			// PrepareStart clears it.
			m_fftEvent = Module1.EventConstruct(Module1.New<CEvent>(), 0, 0, null, null);
			m_sampleEvent = Module1.EventConstruct(Module1.New<CEvent>(), 0, 0, null, null);
			m_stopEvent = Module1.EventConstruct(Module1.New<CEvent>(), 0, 1, null, null);
		}

		/// <summary>
		/// Builds the multi filter with the FFT filter and the sample filter once; later calls keep them.
		/// </summary>
		protected virtual unsafe void CreateFilters()
		{
			if (m_multiFilter != null)
				return;

			m_multiFilter = Module1.MultiFilterConstruct(Module1.New<CPixMultiFilter>(), true);

			m_fftFilter = Module1.FFTFilterConstruct(Module1.New<CPixFFTFilter>());
			Module1.FFTFilterSetEvent(m_fftFilter, m_fftEvent);
			Module1.FFTFilterSetSize(m_fftFilter, m_fftsPerSecond);
			Module1.MultiFilterAdd(m_multiFilter, (CPixAudioFilter*)m_fftFilter, true);
			UpdateFftBins();

			m_sampleStreamFilter = Module1.SampleFilterConstruct(Module1.New<CPixSampleFilter>(), m_sampleStreamLength, (int)(m_sampleStreamDelay + 0.5));
			Module1.SampleFilterSetEvent(m_sampleStreamFilter, m_sampleEvent);
			Module1.MultiFilterAdd(m_multiFilter, (CPixAudioFilter*)m_sampleStreamFilter, true);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Waits for the stop event (first, so it wins over pending data) and the two data events until
		/// Stop sets the stop event or clears m_isRunning.
		/// </summary>
		protected unsafe void FftThread()
		{
			void** handles = stackalloc void*[3];
			handles[0] = m_stopEvent->m_handle;
			handles[1] = m_fftEvent->m_handle;
			handles[2] = m_sampleEvent->m_handle;

			while (m_isRunning)
			{
				uint result = Module1.WaitForMultipleObjects(3, handles, 0, WaitInfinite);
				if (result == 1)
					OnNewFftData();
				else if (result == 2)
					OnNewSampleData();
				else
					break;
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Reads the band levels of the reference (channel 0) and probe (channel 1) input and hands
		/// them on as one point per band, reference as Input and probe as Output.
		/// </summary>
		protected unsafe void HandleNewFftData()
		{
			ProbePoint[] points;
			using (new @lock(this))
			{
				if (m_fftFilter == null)
					return;

				// The bands are a std::vector<int> of frequencies: begin at +0, last at +4.
				std.i* bands = Module1.FFTFilterGetBands(m_fftFilter);
				int count = (*(int*)((nint)bands + 4) - *(int*)bands) / 4;
				int* frequencies = (int*)(nint)(*(int*)bands);
				double[] reference = new double[count];
				double[] probe = new double[count];
				fixed (double* r = reference, p = probe)
				{
					Module1.FFTFilterGetResult(m_fftFilter, 0, bands, r);
					Module1.FFTFilterGetResult(m_fftFilter, 1, bands, p);
				}

				points = new ProbePoint[count];
				for (int i = 0; i < count; i++)
					points[i] = new ProbePoint(frequencies[i], reference[i], probe[i]);
			}
			InvokeNewDataAvailable(m_earside, points);
		}

		/// <summary>
		/// Takes the level stream entries the stream filter collected (a std::vector of 24-byte
		/// CStreamData at +68: time, reference rms, probe rms) and empties it.
		/// </summary>
		protected unsafe void HandleRmsStreamData()
		{
			StreamRmsPoint[] points;
			using (new @lock(this))
			{
				if (m_rmsStreamFilter == null || !Module1.StreamFilterHasStreams(m_rmsStreamFilter))
					return;

				std.j* streams = (std.j*)((nint)m_rmsStreamFilter + 68);
				int first = *(int*)streams;
				int count = (*(int*)((nint)streams + 4) - first) / 24;
				points = new StreamRmsPoint[count];
				for (int i = 0; i < count; i++)
				{
					byte* data = (byte*)(nint)(first + i * 24);
					points[i] = new StreamRmsPoint(*(int*)data, *(double*)(data + 8), *(double*)(data + 16));
				}
				Module1.StreamVectorClear(streams);
			}
			InvokeNewRmsStreamData(m_earside, points);
		}

		/// <summary>
		/// Takes the reference and probe samples of one sample stream; the samples are spread evenly
		/// over SampleLength, starting at SampleDelay.
		/// </summary>
		protected unsafe void HandleSampleStreamData()
		{
			SampleStreamPoint[] points;
			using (new @lock(this))
			{
				if (m_sampleStreamFilter == null)
					return;

				// Two std::vector<double> on the stack (begin, last, end of storage).
				int* vectors = stackalloc int[6];
				std.k* reference = Module1.SampleVectorConstruct((std.k*)vectors);
				std.k* probe = Module1.SampleVectorConstruct((std.k*)(vectors + 3));
				try
				{
					Module1.SampleFilterGetSamples(m_sampleStreamFilter, reference, probe, true);
					int count = (vectors[1] - vectors[0]) / 8;
					double* r = (double*)(nint)vectors[0];
					double* p = (double*)(nint)vectors[3];
					points = new SampleStreamPoint[count];
					for (int i = 0; i < count; i++)
						points[i] = new SampleStreamPoint(m_sampleStreamDelay + i * m_sampleStreamLength / count, r[i], p[i]);
				}
				finally
				{
					Module1.SampleVectorDestruct(probe);
					Module1.SampleVectorDestruct(reference);
				}
			}
			InvokeNewSampleStreamData(m_earside, points);
		}

		/// <summary>
		/// Stops the thread and frees the filters (the multi filter owns the filters added to it) and the events.
		/// </summary>
		private unsafe void _DisposeAction()
		{
			Stop();
			using (new @lock(this))
			{
				if (m_multiFilter != null)
				{
					Module1.AudioFilterDestruct((CPixAudioFilter*)m_multiFilter);
					Module1.DeletePointer(m_multiFilter);
					m_multiFilter = null;
					m_fftFilter = null;
					m_sampleStreamFilter = null;
				}
				DeleteEvent(ref m_fftEvent);
				DeleteEvent(ref m_sampleEvent);
				DeleteEvent(ref m_stopEvent);
			}
			GC.KeepAlive(this);
		}

		private static unsafe void DeleteEvent(ref CEvent* e)
		{
			if (e == null)
				return;
			Module1.SyncObjectDestruct((CSyncObject*)e);
			Module1.DeletePointer(e);
			e = null;
		}
	}
}
