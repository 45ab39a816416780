/*
 * Adds native audio reader, mixer and producer pointers to the gain-ranging reader, and attaches
 * the measurement's multi filter to the audio reader when filters are added. Disposal releases
 * these native parts first and then hands off to the base, on both the explicit and the finalizer
 * path.
 */
namespace Cores.RemHit
{
	using System;
	using System.Runtime.ExceptionServices;
	using System.Runtime.InteropServices;

	using Common.Interfaces.Core.Common;
	using Common.Interfaces.Core.RemHit;
	using Common.Interfaces.Enums;
	using Common.Interfaces.Hardware;

	using msclr;

	public partial class FftReader : BaseFftReader, IFftMeasurement
	{
		#region Non-managed

		protected unsafe CPixAudioDevice* m_pixAudioDevice;

		protected unsafe CPixAudio* m_pixAudioReader;

		protected unsafe CPixAudioMixer* m_audioMixer;
		protected unsafe CPixAudioProducer* m_inputProducer;

		#endregion

		/// <summary>
		/// The base constructor disposes the base if its setup throws, so the null assignments
		/// below run only on a fully set-up base.
		/// </summary>
		public unsafe FftReader(int core, IFftControl fft, IRoutedHardwareDevice device, IRemHitHardwareOffsets offsets) : base(core, fft, device, offsets)
		{
			m_pixAudioReader = null;
			m_audioMixer = null;
			m_inputProducer = null;
		}
		private unsafe void FinalizerAction() { _DisposeAction(); }

		#region Funktion

		protected override unsafe void AddFilters(CPixMultiFilter* filters)
		{
			// Does nothing while no audio reader exists.
			var reader = m_pixAudioReader; if (reader != null) Module1.AudioAddFilter(reader, (CPixAudioFilter*)filters, false);
			GC.KeepAlive(this);
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Releases this class's native parts first. The base is disposed in finally, so its
			// cleanup runs even if that release throws.
			if (disposing)
			{
				try
				{
					// FinalizerAction only calls _DisposeAction, so explicit and finalizer
					// disposal release the same native data here.
					FinalizerAction();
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
					_DisposeAction();
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}

		#endregion
	}
}
