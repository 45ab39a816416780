/*
 * Holds one sample of a reflex measurement: a time value with its impedance and phase, all kept as
 * observable properties and printed with two decimals by ToString.
 */
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Impedance.Reflex
{
	public class ReflexDataPoint : ObservableData
	{
		#region Private Fields

		private int m_time;

		private double m_impedance;

		private double m_phase;

		#endregion

		#region Properties

		public int Time
		{
			get => m_time;
			set => SetProperty (value, ref m_time);
		}

		public double Impedance
		{
			get => m_impedance;
			set => SetProperty (value, ref m_impedance);
		}

		public double Phase
		{
			get => m_phase;
			set => SetProperty (value, ref m_phase);
		}

		#endregion

		public ReflexDataPoint()
		{
		}

		/// <summary>
		/// Constructors write the fields directly instead of going through the property setters.
		/// </summary>
		public ReflexDataPoint (int time, double impedance, double phase)
		{
			m_time = time;
			m_impedance = impedance;
			m_phase = phase;
		}

		/// <summary>
		/// Phase is not set here, so it stays at its default of 0.
		/// </summary>
		public ReflexDataPoint (int time, double impedance)
		{
			m_time = time;
			m_impedance = impedance;
		}

		/// <summary>
		/// Returns a <see cref="string" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="string" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return $"Time: {Time}, Impedance: {Impedance:N2}, Phase: {Phase:N2}";
		}
	}
}
