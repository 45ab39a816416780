/*
 * Lets a curve carry an optional WPF Color, which may be null.
 */
using System.Windows.Media;

namespace Common.Interfaces.Data
{
	public interface ICurveDataColor
	{
		Color? Color { get; set; }
	}
}
