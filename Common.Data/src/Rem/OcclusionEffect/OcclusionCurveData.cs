using Common.Data.Rem.Common;
using Common.Interfaces.Core.Common;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Rem.OcclusionEffect
{
	/// <summary>
	/// Curve for OE test containing REUR and REOR points
	/// </summary>
	public class OcclusionCurveData : BaseRemCurveData
	{
		private ProbePoint[] m_reurPoints;
		private ProbePoint[] m_reorPoints;
		public OcclusionCurveData()
		{

		}
		/// <summary>
		/// Empty only when both REUR and REOR have no points.
		/// </summary>
		public bool IsEmpty => (m_reurPoints == null || m_reurPoints.Length == 0) && (m_reorPoints == null || m_reorPoints.Length == 0);

		/// <summary>
		/// Resets curve data to the initial empty state.
		/// </summary>
		public void Clear()
		{
			ReurPoints = null;
			ReorPoints = null;
		}

		#region Point Accessors

		/// <summary>
		/// Only IsEmpty is raised besides the property; item edits made in place raise nothing.
		/// </summary>
		public ProbePoint[] ReurPoints
		{
			get => m_reurPoints;
			set
			{
				if (SetProperty(value, ref m_reurPoints))
				{
					OnPropertyChanged("IsEmpty");
				}
			}
		}

		public ProbePoint[] ReorPoints
		{
			get => m_reorPoints;
			set
			{
				if (SetProperty(value, ref m_reorPoints))
				{
					OnPropertyChanged ("IsEmpty");
				}
			}
		}

		#endregion
	}
}
