/*
 * Combines sample length and delay settings with an array of sample stream measurements.
 */
namespace Common.Interfaces.Core.RemHit
{
	public interface ISampleStreamControl : ISampleStreamProperties
	{
		ISampleStreamMeasurement[] SampleStreamMeasurement { get; }

	}
}
