using Common.Data.Helpers.Calc;
using Common.Data.Rem.Common;
using Common.Interfaces.Core.Common;
using Seldavex.MvvmTools.Math;
using Newtonsoft.Json;
using System.Linq;

namespace Common.Data.Rem.Recd
{
	/// <summary>
	/// Holds ear and coupler responses; RECD is ear output minus coupler output per frequency, e.g.
	/// 95 dB ear and 88 dB coupler give 7 dB.
	/// </summary>
	public class RecdCurveData : BaseRemCurveData
	{
		#region Private Fields

		/// <summary>
		/// Fixed band set used when points are entered by hand in AddRecdPoint and DeleteRecdPoint.
		/// </summary>
		private static readonly int[] c_frequencies = AudConstants.Frequencies;

		private ProbePoint[] m_couplerPoints;
		private ProbePoint[] m_earPoints;
		/// <summary>
		/// When true, EarPoints already hold RECD values and CouplerPoints are ignored.
		/// </summary>
		private bool m_isCalculated;

		#endregion

		#region Properties
		
		/// <summary>
		/// Returns true in case if curve data contains coupler response
		/// OR if curve data has been calculated
		/// </summary>
		public bool HaveRecd => HaveEar && (HaveCoupler || IsCalculated);

		/// <summary>
		/// Returns true in case if curve data contains response
		/// measured in the ear simulator microphone.
		/// </summary>
		public bool HaveEar => m_earPoints != null && m_earPoints.Length != 0;

		/// <summary>
		/// Returns true in case if curve data contains response
		/// measured in the coupler microphone.
		/// </summary>
		public bool HaveCoupler => m_couplerPoints != null && m_couplerPoints.Length != 0;

		/// <summary>
		/// Returns true in case if both curves do not contain any data
		/// </summary>
		public bool IsEmpty => (m_couplerPoints == null || m_couplerPoints.Length == 0) && (m_earPoints == null || m_earPoints.Length == 0);
		
		/// <summary>
		/// Returns true if RECD data has been previously calculated. In
		/// this case, coupler response is already subtracted from
		/// ear response.
		/// </summary>
		public bool IsCalculated
		{
			get => m_isCalculated;
			set => SetProperty (value, ref m_isCalculated);
		}
		
		#endregion

		public RecdCurveData()
		{
		}
		
		/// <summary>
		/// Resets curve data to the initial empty state.
		/// </summary>
		public void Clear()
		{
			CouplerPoints = null;
			EarPoints = null;
			IsCalculated = false;
		}
		
		#region Point Accessors
		
		/// <summary>
		/// Gets or sets array of coupler measured points.
		/// </summary>
		public ProbePoint[] CouplerPoints
		{
			get => m_couplerPoints;
			set
			{
				// The derived flags are raised only when the array reference changes; editing
				// items in place raises nothing.
				if (SetProperty (value, ref m_couplerPoints))
				{
					OnPropertyChanged ("IsEmpty");
					OnPropertyChanged ("HaveCoupler");
					OnPropertyChanged ("HaveRecd");
				}
			}
		}

		/// <summary>
		/// Gets or sets ear simulator measured points.
		/// </summary>
		public ProbePoint[] EarPoints
		{
			get => m_earPoints;
			set
			{
				if (SetProperty (value, ref m_earPoints))
				{
					OnPropertyChanged ("IsEmpty");
					OnPropertyChanged ("HaveEar");
					OnPropertyChanged ("HaveRecd");
				}
			}
		}

		#endregion

		/// <summary>
		/// Performs RECD calculation and returns the result.
		/// Null is returned if curve data does not contain needed
		/// response points.
		/// </summary>
		public GainPoint[] CalcRecd()
		{
			// See whether curve has appropriate data
			if (!HaveRecd)
				return null;

			// If recd has been previously calculated, just return it
			if (IsCalculated || m_couplerPoints == null)
				return m_earPoints.Select (p => new GainPoint (p.Frequency, p.Output)).ToArray();

			// The coupler is resampled onto the ear frequencies, so both arrays are indexed alike
			// below.
			var normalizedCoupler = GetNormalizedCoupler();
			var result = new GainPoint[m_earPoints.Length];
			for (var i = 0; i < m_earPoints.Length; i++)
			{
				result[i] = new GainPoint (m_earPoints[i].Frequency, 
					m_earPoints[i].Output - normalizedCoupler[i].Output);
			}

			return result;
		}

		/// <summary>
		/// Performs RECD calculation and returns the result.
		/// Null is returned if curve data does not contain needed
		/// response points.
		/// Returns probe points for better accuracy
		/// </summary>
		public ProbePoint[] CalcRecdPoints()
		{
			// See whether curve has appropriate data
			if (!HaveRecd)
				return null;

			// If recd has been previously calculated, just return it
			if (m_couplerPoints == null)
				return m_earPoints.Select (p => new ProbePoint (p.Frequency, 0, p.Output)).ToArray();
			
			var normalizedCoupler = GetNormalizedCoupler();
			// Each result point puts the coupler output in Input and the raw ear output in Output,
			// so the caller can take the difference.
			var result = new ProbePoint[m_earPoints.Length];
			for (var i = 0; i < m_earPoints.Length; i++)
			{
				result[i] = new ProbePoint (m_earPoints[i].Frequency, 
					normalizedCoupler[i].Output, m_earPoints[i].Output);
			}

			return result;
		}
		
		/// <summary>
		/// Sets constant RECD points using RECD points obtained from alternative sources
		/// </summary>
		public void SetRecdPoints (ProbePoint[] points)
		{
			// An empty or null source clears the curve instead of storing an empty calculated
			// curve.
			if (points == null || points.Length == 0)
			{
				Clear();
				return;
			}

			SetPredictedRecd (points.Select (p => new GainPoint (p.Frequency, p.Gain)).ToArray());
		}
		
		/// <summary>
		/// Sets predicted RECD curve. In this case equal measurement values
		/// are set to ear and coupler microphones.
		/// This allows to stop calculations and make Ear simulator points
		/// look like pre-calculated RECD points.
		/// </summary>
		public void SetPredictedRecd (GainPoint[] points)
		{
			// The calculated flag is set before the points, so listeners of EarPoints already see
			// the curve as calculated.
			IsCalculated = true;
			CouplerPoints = null;
			if (points == null)
			{
				EarPoints = null;
				return;
			}
			EarPoints = points.Select (p => new ProbePoint (p.Frequency, 0, p.Gain)).ToArray();
		}
		
		/// <summary>
		/// Adds a single RECD point to the curve. 
		/// </summary>
		/// <param name="point"></param>
		public void AddRecdPoint (GainPoint point)
		{
			// The first manual edit turns measured data into stored RECD values, and the coupler
			// is then dropped.
			if (!IsCalculated)
			{
				NormalizeRecd();
				IsCalculated = true;
			}

			CouplerPoints = null;

			// Normalize frequencies
			if (m_earPoints == null || m_earPoints.Any (p => !c_frequencies.Contains (p.Frequency)))
				m_earPoints = MakeSameSize (c_frequencies, m_earPoints);
			
			// Points are written in place without a setter, so EarPoints is announced by hand
			// below.
			int idx = global::System.Array.FindIndex (m_earPoints, p => p.Frequency == point.Frequency);
			if (idx >= 0)
			{
				m_earPoints[idx].Output = point.Gain;
				m_earPoints[idx].Input = 0;
			}
			else
			{
				global::System.Array.Resize (ref m_earPoints, m_earPoints.Length + 1);
				m_earPoints[m_earPoints.Length - 1] = new ProbePoint (point.Frequency, 0, point.Gain);
				// Appended points are re-sorted so the array stays in ascending frequency order.
				global::System.Array.Sort (m_earPoints, (f1, f2) => f1.Frequency.CompareTo (f2.Frequency));
			}

			OnPropertyChanged ("EarPoints");
		}
		
		/// <summary>
		/// Removes a single RECD point from the curve
		/// </summary>
		public bool DeleteRecdPoint (int frequency)
		{
			if (!IsCalculated)
			{
				NormalizeRecd();
				IsCalculated = true;
			}

			// Unlike AddRecdPoint, this throws when the ear points are null.
			CouplerPoints = null;

			// Normalize frequencies
			if (m_earPoints.Any (p => !c_frequencies.Contains (p.Frequency)))
				m_earPoints = MakeSameSize (c_frequencies, m_earPoints);
			
			int idx = global::System.Array.FindIndex (m_earPoints, p => p.Frequency == frequency);
			if (idx < 0)
				return false;

			// Frequencies are unique after the normalization above, so exactly one point is
			// removed.
			var newPoints = new ProbePoint[m_earPoints.Length - 1];
			var di = 0;
			for (var si = 0; si < m_earPoints.Length; si++)
			{
				if (m_earPoints[si].Frequency != frequency)
				{
					newPoints[di++] = m_earPoints[si];
				}
			}

			EarPoints = newPoints;
			return true;
		}
		
		/// <summary>
		/// Normalizes the coupler curve to have the same band selection.
		/// </summary>
		public ProbePoint[] GetNormalizedCoupler()
		{
			return MakeSameSize (m_earPoints, m_couplerPoints);
		}

		/// <summary>
		/// Enforces given set of frequencies in the curve points.
		/// Missing points are regenerated via interpolation, superfluous points are removed.
		/// </summary>
		private ProbePoint[] MakeSameSize (int[] frequencies, ProbePoint[] points)
		{
			if (frequencies == null)
				return null;
			if (points == null)
			{
				// With no points, the target frequencies are filled with zero-level points.
				return frequencies.Select (f => new ProbePoint (f, 0, 0))
					.ToArray();
			}
			// Points are returned unchanged when count and band density match the target; the
			// frequencies themselves are not compared.
			if (frequencies.Length == points.Length && Calc.BandsPerOctave (frequencies) == Calc.BandsPerOctave (points))
				return points;
			var retVal = new ProbePoint[frequencies.Length];
			double[] inFreq = points.Select (p => (double) p.Frequency).ToArray();
			// Missing bands are estimated by log-frequency interpolation of input and output
			// separately.
			var predictedInput = new LogInterpolator (inFreq, points.Select (p => p.Input).ToArray());
			var predictedOutput = new LogInterpolator (inFreq, points.Select (p => p.Output).ToArray());
			for (var i = 0; i < frequencies.Length; i++)
			{
				var f = frequencies[i];
				retVal[i] = new ProbePoint (f, predictedInput[f], predictedOutput[f]);
			}

			return retVal;
		}
		
		/// <summary>
		/// Enforces given set of frequencies in the curve points.
		/// Missing points are regenerated via interpolation, superfluous points are removed.
		/// </summary>
		private ProbePoint[] MakeSameSize (ProbePoint[] template, ProbePoint[] points)
		{
			if (template == null)
				return null;
			return MakeSameSize (template.Select (p => p.Frequency).ToArray(), points);
		}

		private void NormalizeRecd()
		{
			// The coupler is resampled onto the ear frequencies, so both arrays align by index.
			if (m_earPoints == null || m_couplerPoints == null)
				return;
			var coupler = GetNormalizedCoupler();
			for (int i = 0; i < m_earPoints.Length; i++)
			{
				// The ear output becomes the RECD value and the coupler is zeroed, so a later
				// difference stays the same.
				m_earPoints[i].Output -= coupler[i].Output;
				coupler[i].Output = 0;
				coupler[i].Input -= coupler[i].Input;
				coupler[i].Input = 0;
			}
		}
	}

}
