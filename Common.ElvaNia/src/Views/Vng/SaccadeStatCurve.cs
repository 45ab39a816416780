/*
 * Shows saccade statistics on the inherited graph. Build clears the graph first. When the view
 * model is a SaccadeStatCurveViewModel whose data includes a saccade set, it draws each eye's mean
 * SPV as a horizontal bar starting at x = 0. The left eye is drawn on y = 1 in dark blue and the
 * right eye on y = -1 in dark red. The other helpers plot gain points as lines, grouped dots or
 * single dots, using signed speed as x and telling the eyes apart by color and a ±3.0 last
 * argument.
 */
using Common.Data.Vng;
using Common.Data.Vng.Saccade;
using Common.ElvaNia.Module.ViewModels.Vng;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Common.ElvaNia.Module.Views.Vng
{
    public class SaccadeStatCurve : VngStatCurve
    {
        private const double DotWidth = 2.0;
        private const double GroupThreshold = 3.0;
        private const double GroupGrow = 0.5;

        /// <summary>
        /// Null for any other view model type. CurveData is then null as well, and Build stops
        /// after clearing.
        /// </summary>
        private SaccadeStatCurveViewModel ViewModel { get { return VngStatCurveViewModel as SaccadeStatCurveViewModel; } }

        private SaccadeResultCurveData CurveData { get { return ViewModel?.Data; } }

        public SaccadeStatCurve()
        {

        }

        protected override void Build()
        {
            ClearGraph();

            // With no data the graph is left empty.
            if (CurveData == null)
            {
                return;
            }

            if (CurveData.Saccades != null)
                BuildSpvHV();
        }

        /// <summary>
        /// Places fixed dots at x = ±15 and y = 50 for both eyes, without reading any data.
        /// </summary>
        private void BuildTest()
        {
            AddDot(15, 50, DotWidth, Colors.DarkBlue, 3.0);
            AddDot(15, 50, DotWidth, Colors.DarkRed, -3.0);

            AddDot(-15, 50, DotWidth, Colors.DarkBlue, 3.0);
            AddDot(-15, 50, DotWidth, Colors.DarkRed, -3.0);
        }

        private double Round(double value, double step = 3.0)
        {
            // Example with the default step: 10 / 3 ≈ 3.33 rounds to 3, giving 9.
            return Math.Round(value / step) * step;
        }

        private void BuildSpvHV()
        {
            // Each eye is checked on its own, so a missing or empty list for one eye still lets
            // the other eye's bar be drawn.
            if (CurveData.Saccades.LeftEyeSaccades != null && CurveData.Saccades.LeftEyeSaccades.Count > 0)
            {
                // Mean of the left-eye SPV values. Average would throw on an empty list, which is
                // why the Count check comes first.
                var spv = CurveData.Saccades.LeftEyeSaccades.Average(x => x.SPV);
                AddCurve(new List<Seldavex.WpfGraph.GraphPoint>
                {
                    new Seldavex.WpfGraph.GraphPoint(0.0, 1.0),
                    new Seldavex.WpfGraph.GraphPoint(spv, 1.0)
                }, 7.0, Colors.DarkBlue);
            }

            if (CurveData.Saccades.RightEyeSaccades != null && CurveData.Saccades.RightEyeSaccades.Count > 0)
            {
                // The right-eye bar is drawn at y = -1, below the left-eye bar at y = 1.
                var spv = CurveData.Saccades.RightEyeSaccades.Average(x => x.SPV);
                AddCurve(new List<Seldavex.WpfGraph.GraphPoint>
                {
                    new Seldavex.WpfGraph.GraphPoint(0.0, -1.0),
                    new Seldavex.WpfGraph.GraphPoint(spv, -1.0)
                }, 7.0, Colors.DarkRed);
            }
        }

        private void BuildResponse(IList<SaccadeResultGainPoint> points, EyeSide side, Color? color = null)
        {
            if (points != null && points.Count > 0)
            {
                // Takes the first gain of the chosen eye from each point and uses the unsigned
                // Speed as x. Each point must therefore carry at least one gain for that eye.
                var graphPoints = points.Select(point => new Seldavex.WpfGraph.GraphPoint(point.Speed, side == EyeSide.Left ? point.LeftEyeGains[0] : point.RightEyeGains[0])).ToList();
                AddCurve(graphPoints, color);
            }
        }

        private void BuildSpvGains(IList<SaccadeResultGainPoint> points)
        {
            foreach (var point in points)
            {
                // Multiplying by Direction puts the two movement directions on opposite sides of x
                // = 0. Left and right eyes use the same x.
                BuildPoints(point.Speed * point.Direction, point.LeftEyeGains, Colors.DarkBlue, 3.0);
                BuildPoints(point.Speed * point.Direction, point.RightEyeGains, Colors.DarkRed, -3.0);
            }

        }

        private void BuildPoints(double frequency, IList<double> points, Color color, double offsetX)
        {
            // With DotWidth 2.0, gains of 1.4 and 1.6 round to 0 and 3 and stay as two 2.0-wide
            // dots, while 4.0 and 5.0 both round to 6 and merge into one 2.5-wide dot.
            var grouping = points.GroupBy(p => Round(p));
            foreach (var group in grouping)
            {
                var groupGrow = group.Count() - 1;
                AddDot(frequency, group.Key, DotWidth + groupGrow * GroupGrow, color, offsetX);
            }
        }

        /// <summary>
        /// Every gain becomes its own 2.0-wide dot at its exact value, with no grouping.
        /// </summary>
        private void Build(IList<SaccadeResultGainPoint> points)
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
