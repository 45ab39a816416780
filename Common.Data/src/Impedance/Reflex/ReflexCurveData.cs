using System.Windows.Threading;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Data.Impedance.Reflex
{
	/// <summary>
	/// Represents results of a single reflex test from the given impedance device
	/// </summary>
	[JsonObject]
	public class ReflexCurveData : AsyncObservableDataCollection<ReflexDataPoint>, ICurveData
	{
		#region Private Fields

		/// <summary>
		/// Reflex stimulus level of this curve; the value is stored as given, with no range check
		/// here.
		/// </summary>
		private int m_level;

		private ReflexStatus m_status;

		private double m_maxImpedanceLevel;

		#endregion

		#region Properties

		public int Level
		{
			get => m_level;
			set => SetProperty (value, ref m_level);
		}

		public ReflexStatus Status
		{
			get => m_status;
			set => SetProperty (value, ref m_status);
		}

		public double MaxImpedanceLevel
		{
			get => m_maxImpedanceLevel;
			set => SetProperty (value, ref m_maxImpedanceLevel);
		}

        #endregion

        /// <summary>
        /// Parameterless constructor for JSON deserialization; the dispatcher one is used when
        /// points are added from the device thread.
        /// </summary>
        public ReflexCurveData()
		{
		}

		public ReflexCurveData (Dispatcher dispatcher) : base (dispatcher)
		{
		}

		/// <summary>
		/// Returns a <see cref="string" /> that represents this instance.
		/// </summary>
		public override string ToString()
		{
			// MaxImpedanceLevel is shown with two decimals, e.g. 1.234 prints as 1.23.
			return $"Level: {Level}, Status: {Status}, MaxImpedance: {MaxImpedanceLevel:N2}";
		}
	}
}
