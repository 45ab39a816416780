/*
 * Audio FFT measurement that exposes the base class's multi-filter pointer and adds no filters of
 * its own during preparation; the parameterless constructor passes channel 2.
 */
namespace Cores.RemHit
{
	using Common.Interfaces.Core.RemHit;

	public class AudioFftMeasurement : FftMeasurement, IFftMeasurement
	{
		public AudioFftMeasurement(int channel) : base(channel) { }

		public AudioFftMeasurement() : base(2) { }

		#region Meldungen

		public virtual unsafe CPixMultiFilter* Filter { get { return m_multiFilter; } }

		#endregion

		protected override unsafe void AddFilters(CPixMultiFilter* filters)
		{
			
		}
	}
}
