/*
 * Draws gaze statistics on the inherited graph. When the view model carries data with a saccade
 * set, Build clears the graph and draws one horizontal bar per eye whose length is that eye's mean
 * SPV. The left eye is drawn at y = 1 in dark blue and the right eye at y = -1 in dark red. The
 * remaining helpers turn gain points into lines or dots. BuildPoints merges gains that round to
 * the same multiple of 3 into one larger dot.
 */
using Common.Data.Vng;
using Common.Data.Vng.Gaze;
using Common.ElvaNia.Module.ViewModels.Vng;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Common.ElvaNia.Module.Views.Vng
{
    public class GazeStatCurve : VngStatCurve
    {
        private const double DotWidth = 2.0;
        private const double GroupThreshold = 3.0;
        private const double GroupGrow = 0.5;

        /// <summary>
        /// The cast yields null for any other view model type, which makes CurveData null and stops
        /// Build right after clearing.
        /// </summary>
        private GazeStatCurveViewModel ViewModel { get { return VngStatCurveViewModel as GazeStatCurveViewModel; } }

        private GazeResultCurveData CurveData { get { return ViewModel?.Data; } }

        public GazeStatCurve()
        {

        }

        protected override void Build()
        {
            ClearGraph();

            if (CurveData == null) return;

            if (CurveData.Saccades != null)
                BuildSpvHV();
        }
        private double Round(double value, double step = 3.0)
        {
            // Snaps to the nearest multiple of step; for example 4.4 becomes 3 and 4.6 becomes 6.
            // Math.Round uses banker's rounding, so 1.5 steps (4.5) round to 6 and 7.5 rounds to
            // 6.
            return Math.Round(value / step) * step;
        }

        private void BuildSpvHV()
        {
            if (CurveData.Saccades.LeftEyeSaccades != null && CurveData.Saccades.LeftEyeSaccades.Count > 0)
            {
                // The Count > 0 guard matters because Average throws on an empty sequence.
                // Example: SPVs of 4, 6 and 8 give a bar from x = 0 to x = 6.
                var spv = CurveData.Saccades.LeftEyeSaccades.Average(x => x.SPV);
                // Both points share the same y, so the curve is a horizontal segment. A negative
                // mean extends it to the left of zero.
                AddCurve(new List<Seldavex.WpfGraph.GraphPoint>
                {
                    new Seldavex.WpfGraph.GraphPoint(0.0, 1.0),
                    new Seldavex.WpfGraph.GraphPoint(spv, 1.0)
                }, 7.0, Colors.DarkBlue);
            }

            if (CurveData.Saccades.RightEyeSaccades != null && CurveData.Saccades.RightEyeSaccades.Count > 0)
            {
                // Same as the left eye, but drawn at y = -1 so the two bars never overlap.
                var spv = CurveData.Saccades.RightEyeSaccades.Average(x => x.SPV);
                AddCurve(new List<Seldavex.WpfGraph.GraphPoint>
                {
                    new Seldavex.WpfGraph.GraphPoint(0.0, -1.0),
                    new Seldavex.WpfGraph.GraphPoint(spv, -1.0)
                }, 7.0, Colors.DarkRed);
            }
        }

        private void BuildResponse(IList<GazeResultGainPoint> points, EyeSide side, Color? color = null)
        {
            if (points != null && points.Count > 0)
            {
                // Only the first gain of the chosen eye is used for each point, so every point's
                // list for that eye needs at least one entry. The x value is the unsigned Speed.
                var graphPoints = points.Select(point => new Seldavex.WpfGraph.GraphPoint(point.Speed, side == EyeSide.Left? point.LeftEyeGains[0]: point.RightEyeGains[0])).ToList();
                AddCurve(graphPoints, color);
            }
        }

        private void BuildSpvGains(IList<GazeResultGainPoint> points)
        {
            foreach (var point in points)
            {
                // Direction signs the speed so that the two directions land on opposite sides of x
                // = 0. Both eyes share the same x and differ only in color and in the ±3.0 last
                // argument.
                BuildPoints(point.Speed * point.Direction, point.LeftEyeGains, Colors.DarkBlue, 3.0);
                BuildPoints(point.Speed * point.Direction, point.RightEyeGains, Colors.DarkRed, -3.0);
            }

        }

        private void BuildPoints(double frequency, IList<double> points, Color color, double offsetX)
        {
            // Gains are grouped by their value rounded to a multiple of 3. Each group becomes one
            // dot at the rounded value, widened by 0.5 per extra member. Example: gains of 4.4,
            // 2.0 and 9.1 round to 3, 3 and 9, giving a 2.5-wide dot at 3 and a 2.0-wide dot at 9.
            var grouping = points.GroupBy(p => Round(p));
            foreach (var group in grouping)
            {
                var groupGrow = group.Count() - 1;
                AddDot(frequency, group.Key, DotWidth + groupGrow * GroupGrow, color, offsetX);
            }
        }

        /// <summary>
        /// Unlike BuildPoints, this plots every gain as its own fixed-width dot at its exact value,
        /// so equal values are drawn on top of each other.
        /// </summary>
        private void Build(IList<GazeResultGainPoint> points)
        {
            foreach (var point in points)
            {
                foreach (var gain in point.LeftEyeGains)
                {
                    AddDot(point.Speed * point.Direction, gain, DotWidth, Colors.DarkBlue, 3.0);
                }

                foreach (var gain in point.RightEyeGains)
                {
                    AddDot(point.Speed * point.Direction, gain, DotWidth, Colors.DarkRed, -3.0);
                }
            }

        }
    }
}
