using System.Windows.Threading;
using Common.Data.Helpers;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Impedance.Reflex
{
	/// <summary>
	/// Represents results of several reflex tests lines
	/// </summary>
	[JsonObject]
	public class ReflexDataLine : AsyncObservableDataCollection<ReflexCurveData>
	{
		#region Private Fields

		private int m_frequency;

		private ImpOutputType m_outputType;

		private ImpSignalType m_signalType;

		private int m_probeFrequency;

		private int m_pressure;

		private double? m_volume;

		#endregion

		#region Ctors

		public ReflexDataLine (Dispatcher dispatcher) : base (dispatcher)
		{
		}

		public ReflexDataLine()
		{
		}

		#endregion

		/// <summary>
		/// Creates a new reflex curve data.
		/// </summary>
		public ReflexCurveData CreateCurve()
		{
			// The new curve shares this line's dispatcher but is not added to the line; the caller
			// must add it.
			return new ReflexCurveData (Dispatcher);
		}

		#region Properties

		/// <summary>
		/// Test Frequency
		/// </summary>
		public int Frequency
		{
			get => m_frequency;
			set => SetProperty (value, ref m_frequency);
		}

		/// <summary>
		/// Stimulus type
		/// </summary>
		public ImpOutputType OutputType
		{
			get => m_outputType;
			set => SetProperty (value, ref m_outputType);
		}

		/// <summary>
		/// Stimulus signal type
		/// </summary>
		public ImpSignalType SignalType
		{
			get => m_signalType;
			set => SetProperty (value, ref m_signalType);
		}

		/// <summary>
		/// Probing frequency
		/// </summary>
		public int ProbeFrequency
		{
			get => m_probeFrequency;
			set => SetProperty (value, ref m_probeFrequency);
		}

		/// <summary>
		/// Measured pressure
		/// </summary>
		public int Pressure
		{
			get => m_pressure;
			set => SetProperty (value, ref m_pressure);
		}

		/// <summary>
		/// Private write-only alias that the serializer can still fill from the "Pessure" JSON key;
		/// it forwards to Pressure so older stored data still loads. CloneIgnore keeps cloning from
		/// copying it twice.
		/// </summary>
		[CloneIgnore]
		[JsonProperty]
		int Pessure
		{
			set => Pressure = value;
		}

		/// <summary>
		/// Measured volume
		/// </summary>
		public double? Volume
		{
			get => m_volume;
			set => SetProperty (value, ref m_volume);
		}

		#endregion

		/// <summary>
		/// Returns string representation of the object
		/// </summary>
		public override string ToString()
		{
			// The "Freq" label is followed by OutputType, not Frequency; Volume prints empty when
			// null.
			return $"Freq: {OutputType}, {Volume:N2}cc, {Frequency}Hz, {Pressure}daPa";
		}
	}
}
