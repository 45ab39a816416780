/*
 * Measures the RMS level of the audio input. Start builds a native chain: an input producer, an
 * IIR filter set up for the frequency, and an RMS filter. It opens a reader over that chain and
 * starts a 100 ms dispatcher timer whose ticks copy the RMS filter's level into Rms. Stop goes
 * through Deactivate, which stops the timer, deletes the reader, the IIR filter and the producer,
 * and resets Rms to -120.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Threading;
using Common.Interfaces.Core.Aud;

namespace Cores.AudCore
{
	// Reading the RMS level of the audio input: the input is filtered around the frequency (when
	// one is set) and measured by the engine's RMS filter, which is polled every 100 ms.
	public partial class AudiometerRmsReader
	{
		int IAudiometerRmsReader.Frequency
		{
			get { return m_frequency; }
			set
			{
				if (m_frequency != value)
				{
					m_frequency = value;
					unsafe
					{
						// The filter exists only between Start and Deactivate, and Start applies a
						// stored positive frequency itself; a value of 0 or below leaves the
						// filter as it was.
						if (m_iirFilter != null && value > 0)
							Module1.ConfigureNotch (m_iirFilter, value);
					}
					raise_PropertyChanged (this, new PropertyChangedEventArgs ("Frequency"));
				}
			}
		}

		public unsafe void Start ()
		{
			// Returning here keeps a second Start from replacing a running chain.
			if (m_isActive)
				return;

			CPixAudioFormat format;
			Module1.ConstructAudioFormat (&format);
			m_inputProducer = Module1.CreateInputProducer (m_audiometer.AudioApi, null, &format, 0, 0);
			m_iirFilter = Module1.CreateIirFilter ((CIIRFilter*)Module1.@new ((uint)sizeof (CIIRFilter)), false);
			if (m_frequency > 0)
				Module1.ConfigureNotch (m_iirFilter, m_frequency);
			m_rmsFilter = Module1.CreateRmsFilter ((CPixRMSFilter*)Module1.@new ((uint)sizeof (CPixRMSFilter)), false);
			m_pixAudioReader = OpenReader (m_inputProducer, (CPixAudioFilter*)m_iirFilter, (CPixAudioFilter*)m_rmsFilter);
			m_isActive = true;

			// The timer is made once and reused on later starts, so OnTick is attached only once.
			if (m_dispatchTimer == null)
			{
				m_dispatchTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds (100) };
				m_dispatchTimer.Tick += OnTick;
			}
			m_dispatchTimer.Start ();
			raise_PropertyChanged (this, new PropertyChangedEventArgs ("IsActive"));
		}

		public void Stop ()
		{
			Deactivate ();
		}

		unsafe void OnTick (object sender, EventArgs e)
		{
			// Deactivate clears this pointer, so a tick that arrives after stopping reads nothing.
			if (m_rmsFilter != null)
				Rms = GetRms (m_rmsFilter);
		}

		protected unsafe void Deactivate ()
		{
			m_dispatchTimer?.Stop ();
			if (m_pixAudioReader != null)
			{
				Module1.DeleteAudioReader (m_pixAudioReader);
				m_pixAudioReader = null;
			}
			if (m_iirFilter != null)
			{
				Module1.DeleteIirFilter (m_iirFilter);
				m_iirFilter = null;
			}
			if (m_inputProducer != null)
			{
				Module1.DeleteProducer ((CPixAudioProducer*)m_inputProducer, true);
				m_inputProducer = null;
			}
			// The reader owned the RMS filter.
			m_rmsFilter = null;
			if (m_isActive)
			{
				m_isActive = false;
				raise_PropertyChanged (this, new PropertyChangedEventArgs ("IsActive"));
			}
			Rms = -120.0;
		}

		[DllImport ("AudCore.dll", EntryPoint = "ASC__PixAudioReader_Open", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[SuppressUnmanagedCodeSecurity]
		static extern unsafe CPixAudioReader* OpenReader (CPixInputProducer* producer, CPixAudioFilter* filter, CPixAudioFilter* rmsFilter);

		[DllImport ("AudCore.dll", EntryPoint = "ASC__PixRMSFilter_Level", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
		[SuppressUnmanagedCodeSecurity]
		static extern unsafe double GetRms (CPixRMSFilter* filter);
	}
}
