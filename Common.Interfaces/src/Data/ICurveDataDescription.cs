/*
 * Exposes a read-only description string for curve data.
 */
namespace Common.Interfaces.Data
{
	public interface ICurveDataDescription
	{
		string Description { get; }
	}
}
