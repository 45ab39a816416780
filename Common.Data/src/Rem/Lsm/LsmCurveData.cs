/*
 * Holds the peak and LTAS probe-point arrays of a curve, raising a change notification whenever
 * either array is assigned.
 */
using Common.Data.Rem.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Rem.Lsm
{
	public class LsmCurveData : BaseRemCurveData
	{
		private ProbePoint[] m_peaks;
		private ProbePoint[] m_ltas;
		public ProbePoint[] Peaks
		{
			get => m_peaks;
			set
			{
				// both null, no change
				if (value == null && m_peaks == null)
					return;
				// Any other assignment notifies, even when the same non-null array is set again.
				m_peaks = value;
				OnPropertyChanged ("Peaks");
			}
		}
		public ProbePoint[] Ltas
		{
			get => m_ltas;
			set
			{
				// both null, no change
				if (value == null && m_ltas == null)
					return;
				m_ltas = value;
				OnPropertyChanged ("Ltas");
			}
		}
	}
}
