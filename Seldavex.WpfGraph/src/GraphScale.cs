using System;

namespace Seldavex.WpfGraph
{
    /// <summary>
    /// Maps one axis between graph units and screen units. The screen axis runs from 0 to length;
    /// min sits at 0 unless inverted (the Y axis, where min sits at the bottom). A logarithmic
    /// axis spaces equal ratios equally, e.g. 125..8000 puts 1000 in the middle.
    /// </summary>
    public static class GraphScale
    {
        public static double ToScreen(double value, double min, double max, double length, bool logarithmic, bool inverted)
        {
            if (logarithmic)
            {
                value = Math.Log(value);
                min = Math.Log(min);
                max = Math.Log(max);
            }

            // An empty range puts everything at the axis start.
            if (max == min)
                return inverted ? length : 0.0;

            var fraction = (value - min) / (max - min);
            return (inverted ? 1.0 - fraction : fraction) * length;
        }

        public static double ToGraph(double screen, double min, double max, double length, bool logarithmic, bool inverted)
        {
            // Before layout there is no length; the axis start stands for every position.
            if (length == 0.0)
                return min;

            var fraction = screen / length;
            if (inverted)
                fraction = 1.0 - fraction;

            if (!logarithmic)
                return min + fraction * (max - min);

            var logMin = Math.Log(min);
            return Math.Exp(logMin + fraction * (Math.Log(max) - logMin));
        }
    }
}
