/*
 * Holds an equalization object together with native equalizer pointers and releases them through
 * the dispose pattern. Dispose(true) disposes the equalization when it implements IDisposable,
 * clears the field and then runs _DisposeAction; Dispose(false) runs only _DisposeAction and
 * leaves the managed object untouched.
 */
namespace Cores.RemHit
{
	using System;
	using System.Runtime.ExceptionServices;
	using System.Runtime.InteropServices;

	using Common.Interfaces.Core.Common;
	using Common.Interfaces.Enums;

	public partial class EqualizationCalculator : IEqualizationCalculator, IDisposable
	{
		private IEqualization m_equalization;

		private unsafe CPixEqualizer* m_equalizerFilter;

		private unsafe CPixEqualizer.CEqData* m_eqData;

		#region Konstruktion

		public unsafe EqualizationCalculator()
		{
			m_equalizerFilter = null;
			m_eqData = null;
		}

		private void FinalizerAction()
		{
			if (m_equalization != null)
			{
				IDisposable disposable = m_equalization as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
				m_equalization = null;
			}
			_DisposeAction();
		}

		#endregion

		#region Eigenschaft

		public IEqualization Equalization { get { return m_equalization; } set { SetEqualization(value); } }

		#endregion

		#region Funktion

		#region Schnittstelle

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				FinalizerAction();
			}
			else
			{
				_DisposeAction();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// After an explicit dispose, finalization is suppressed so the cleanup does not run a
			// second time.
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		#endregion

		#endregion
	}
}
