/*
 * Maps an MPO level to one of three fixed colours by threshold.
 */
using System.Windows.Media;

namespace Common.Data.Rem.Mpo
{
	public class MpoCurveData
    {
		private static readonly Color[] MpoColors =
		{
			Color.FromRgb (164, 0, 72),
			Color.FromRgb (128, 0, 64),
			Color.FromRgb (100, 0, 72)
		};

		public static Color GetMpoColor (double level)
		{
			// Level 87 returns the second colour; anything below 85 gets the third.
			if (level >= 90)
				return MpoColors[0];
			if (level >= 85)
				return MpoColors[1];
			return MpoColors[2];
		}
	}
}
