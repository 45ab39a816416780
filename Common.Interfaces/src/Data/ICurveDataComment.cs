/*
 * Lets curve data carry a settable comment string.
 */
namespace Common.Interfaces.Data
{
	public interface ICurveDataComment
	{
		string Comment { get; set; }
	}
}
