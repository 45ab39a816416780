/*
 * Draws spontaneous-test statistics onto the inherited graph from the view model's result data.
 * Build clears the graph and, when saccade data exists, draws one horizontal bar per eye whose
 * length is that eye's average SPV: the left eye at y = 1 in dark blue and the right eye at y = -1
 * in dark red. The other helpers plot gains against signed speed. They place the two eyes at
 * opposite x offsets and merge near-equal gains into larger dots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Common.ElvaNia.Module.ViewModels.Vng;
using Common.Data.Vng.Spontaneous;
using Seldavex.WpfGraph;

namespace Common.ElvaNia.Module.Views.Vng
{
    public class SpontaneousStatCurve : VngStatCurve
    {
        /// <summary>
        /// Base dot size; bars add 5 to it, and merged dots add GroupGrow for each extra member.
        /// </summary>
        private const double DotWidth = 2;
        /// <summary>
        /// Passed as the x offset for left-eye dots and negated for right-eye dots, so the two eyes
        /// sit apart at the same speed.
        /// </summary>
        private const double GroupThreshold = 3.0;
        private const double GroupGrow = 0.5;

        /// <summary>
        /// Null when the inherited view model is not a SpontaneousStatCurveViewModel, which makes
        /// CurveData null so Build draws nothing.
        /// </summary>
        private SpontaneousStatCurveViewModel ViewModel => VngStatCurveViewModel as SpontaneousStatCurveViewModel;
        private SpontaneousResultCurveData CurveData => ViewModel?.Data;


        protected override void Build()
        {
            ClearGraph();

            if (CurveData == null) { return; }

            if (CurveData.Saccades != null) { BuildSpvHV(); }
        }

        /// <summary>
        /// Snaps to the nearest multiple of step, e.g. 4.4 with step 3 gives 3 and 4.6 gives 6.
        /// </summary>
        private double Round(double value, double step = 3.0)
        {
            // Math.Round rounds exact midpoints to even, so 4.5 gives 6 and 7.5 also gives 6.
            return Math.Round(value / step) * step;
        }

        private void BuildSpvHV()
        {
            // Empty lists are skipped because Average throws on an empty sequence.
            if (CurveData.Saccades.LeftEyeSaccades != null && CurveData.Saccades.LeftEyeSaccades.Count > 0)
            {
                var avgSPV = CurveData.Saccades.LeftEyeSaccades.Average(x => x.SPV);
                var lPoints = new List<GraphPoint>
		        {
		            new GraphPoint(0, 1),
                    new GraphPoint(avgSPV, 1)
		        };
                AddCurve(lPoints, DotWidth + 5, Colors.DarkBlue);
            }

            if (CurveData.Saccades.RightEyeSaccades != null && CurveData.Saccades.RightEyeSaccades.Count > 0)
            {
                var avgSPV = CurveData.Saccades.RightEyeSaccades.Average(x => x.SPV);
                var rPoints = new List<GraphPoint>
		        {
                    new GraphPoint(0, -1),
                    new GraphPoint(avgSPV, -1)
		        };
                AddCurve(rPoints, DotWidth + 5, Colors.DarkRed);
            }
        }

        private void BuildResponse(IList<SpontaneousResultGainPoint> points, Color? color = null)
        {
            if (points != null && points.Count > 0)
            {
                // Only the first left-eye gain of each point is plotted, so each point needs at
                // least one left-eye gain.
                var graphPoints = points.Select(point => new GraphPoint(point.Speed, point.LeftEyeGains[0])).ToList();
                AddCurve(graphPoints, color);
            }
        }

        private void BuildSpvGains(IList<SpontaneousResultGainPoint> points)
        {
            foreach (var point in points)
            {
                // Speed times Direction gives a signed x, so opposite directions fall on opposite
                // sides of zero.
                BuildPoints(point.Speed * point.Direction, point.LeftEyeGains, Colors.DarkBlue, GroupThreshold);
                BuildPoints(point.Speed * point.Direction, point.RightEyeGains, Colors.DarkRed, -GroupThreshold);
            }
        }

        private void BuildPoints(double frequency, IList<double> points, Color color, double offsetX)
        {
            // Gains are bucketed to the nearest multiple of 3; for example 4.4, 2.0 and 3.9 all
            // fall in bucket 3.
            var groups = points.GroupBy(p => Round(p));
            foreach (var group in groups)
            {
                // Each extra gain in a bucket grows the dot by 0.5, so a bucket of three gives
                // size 2 + 1 = 3, drawn at the bucket value rather than the raw gains.
                var yOffset = (group.Count() - 1) * GroupGrow;
                AddDot(frequency, group.Key, DotWidth + yOffset, color, offsetX);
            }
        }

        private void Build(IList<SpontaneousResultGainPoint> points)
        {
            foreach (var point in points)
            {
                foreach (var gain in point.LeftEyeGains)
                {
                    AddDot(point.Speed * point.Direction, gain, DotWidth, Colors.DarkBlue, GroupThreshold);
                }
                foreach (var gain in point.RightEyeGains)
                {
                    AddDot(point.Speed * point.Direction, gain, DotWidth, Colors.DarkRed, -GroupThreshold);
                }
            }
        }
    }
}
