using Common.Interfaces.Enums;
using System;

namespace Common.Interfaces.Core.RemHit
{
	/// <summary>
	/// RMS measurement over one band or the whole spectrum, with its own averaging.
	/// </summary>
	public interface IRmsMeasurement
	{
		/// <summary>
		/// Interval between RMS samples, the basis for AverageTime and AverageCount.
		/// </summary>
		double SamplingInterval { get; set; }

		/// <summary>
		/// Get averaging time factor
		/// </summary>
		/// <exception cref="double?">null if property is not used ; double value</exception>
		double? AveragingTimeFactor { get; set; }

		/// <summary>
		/// Get or set averaging time
		/// </summary>
		/// <exception cref="double?">null if property is not used ; double value</exception>
		double AverageTime { get; set; }

		/// <summary>
		/// Get or set averaging count
		/// </summary>
		/// <exception cref="double?">null if property is not used ; double value</exception>
		double AverageCount { get; set; }

		/// <summary>
		/// Get or set weighting type
		/// </summary>
		/// <exception cref="WeightingType?">null if property is not used ; WeightingType value</exception>
		WeightingType WeightingType { get; set; }

		/// <summary>
		/// Get or set measurement frequency
		/// </summary>
		/// <exception cref="double?">null if property is not used ; double value</exception>
		/// If frequency and frequency bandwidth is set to null all frequenies are measured
		double? Frequency { get; set; }

		/// <summary>
		/// Get or set measurement frequency bandwidth
		/// </summary>
		/// <exception cref="double?">null if property is not used ; double value</exception>
		double? FrequencyBandwidth { get; set; }

		/// <value>the minimal frequency included in the result</value>
		double? MinFrequency { get; set; }

		/// <value>the maximal frequency included in the result</value>
		double? MaxFrequency { get; set; }

		/// <summary>
		/// Get measured reference RMS value
		/// </summary>
		/// <exception cref="double">RMS value</exception>
		double RefRms { get; }

		/// <summary>
		/// Get measured probe RMS value
		/// </summary>
		/// <exception cref="double">RMS value</exception>
		double ProbeRms { get; }

		/// <summary>
		/// Reference-only value, probe-only value, or both together, each with the earside.
		/// </summary>
		event Action<Earside, double> NewRefRmsValueAvailable;
		event Action<Earside, double> NewTubeRmsValueAvailable;
		event Action<Earside, double, double> NewRmsValuesAvailable;
	}
}
