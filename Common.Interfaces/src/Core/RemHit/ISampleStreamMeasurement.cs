/*
 * Declares one event that delivers arrays of sample stream points per earside.
 */
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.RemHit
{
	public interface ISampleStreamMeasurement
	{
		event SampleStreamDataDelegate NewSampleDataAvailable;
	}
}
