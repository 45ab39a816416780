/*
 * A factory that creates an FFT control for a given hardware object and earside.
 */
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Common.Interfaces.Core.RemHit
{
	public interface IMeasurementProvider
	{
		IFftControl CreateFftMeasurement(IHardware hardware, Earside earside);
	}
}
