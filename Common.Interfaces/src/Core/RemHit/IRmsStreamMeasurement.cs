/*
 * Declares one event that delivers arrays of RMS stream points per earside.
 */
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.RemHit
{
	public interface IRmsStreamMeasurement
	{
		event RmsStreamDataDelegate NewRmsDataAvailable;
	}
}
