/*
 * Holds the state of an audiometer RMS reader and exposes its signal type and Rms reading as
 * observable properties, raising PropertyChanged only when a value really changes. Pointers to
 * native producer, reader and filter objects start null. Dispose and both signal-type handlers
 * call Deactivate, so they share one teardown path.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Interfaces;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common;
using System.Runtime.ExceptionServices;


namespace Cores.AudCore
{
	public partial class AudiometerRmsReader : IAudiometerRmsReader, IDisposable
	{
        public virtual event PropertyChangedEventHandler PropertyChanged;

		protected BaseAudiometer m_audiometer;

		protected DispatcherTimer m_dispatchTimer;

		protected SignalType m_signalType;

		protected bool m_isActive;

		protected int m_frequency;

		protected unsafe CPixInputProducer * m_inputProducer;

		protected unsafe CPixAudioReader * m_pixAudioReader;

		protected unsafe CPixRMSFilter * m_rmsFilter;

		protected unsafe CIIRFilter * m_iirFilter;

		private double m_rms;


		public unsafe AudiometerRmsReader(BaseAudiometer audiometer)
		{
			m_audiometer		= audiometer;
			m_isActive			= false;
			m_frequency			= 0;
			m_inputProducer		= null;
			m_pixAudioReader	= null;
			m_rmsFilter			= null;
			m_iirFilter			= null;
			// Rms starts at -120.0 rather than zero, so the first reading that differs from it
			// raises a notification.
			m_rms				= -120.0;
		}


		//#EventHandlers #Begin

		protected virtual void raise_PropertyChanged (Object sender, PropertyChangedEventArgs e)
		{
		// When no handler is subscribed, the event is null, and calling it would throw.
		if (PropertyChanged != null) 
			PropertyChanged (sender, e);
		}

		public void OnPropertyChanged (string propertyName)
		{
			raise_PropertyChanged (this, new PropertyChangedEventArgs (propertyName));
		}

		//#EventHandlers #End


		//#Methods #Begin
		public bool IsActive
		{
			[return : MarshalAs (UnmanagedType.U1)] get { return m_isActive; }
		}

		public virtual SignalType SignalType
		{
			get { return m_signalType; }
			set
			{
				// Assigning the current signal type does nothing, so listeners are not notified
				// again.
				if (m_signalType != value)
				{
					m_signalType = value;
					raise_PropertyChanged (this, new PropertyChangedEventArgs ("SignalType"));
				}
			}
		}

		public virtual int Frequency
		{
			get { return m_frequency; }
		}

		public virtual double Rms
		{
			get { return m_rms; }
			private set
			{
				// The exact double comparison means any differing reading, however small, raises a
				// notification.
				if (m_rms != value)
				{
					m_rms = value;
					raise_PropertyChanged (this, new PropertyChangedEventArgs ("Rms"));
				}
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose (bool disposing)
		{
			// The disposing flag is not used, so teardown is the same however Dispose is reached.
			Deactivate();
		}

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}
		//#Methods #End

        //#Events #Begin

		void onGenerator_SignalTypeChanged()
		{
			// A change of signal type stops the reader rather than adjusting it in place.
			Deactivate();
		}

		void onRecGenerator_SignalTypeChanged()
		{
			Deactivate();
		}

        //#Events #End
	}
}
