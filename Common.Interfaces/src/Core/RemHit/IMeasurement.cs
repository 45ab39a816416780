/*
 * Declares a measurement that raises an event passing an earside and an array of probe points.
 */
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.RemHit
{
	public delegate void NewMeasurementDataDelegate(Earside earside, ProbePoint[] points);

	public interface IMeasurement
	{
		event NewMeasurementDataDelegate NewDataAvailable;
	}
}
