/*
 * Plots optokinetic statistics. Build clears the graph, returns if there is no data, and then uses
 * the view model's Type to pick what to draw. Gain points are shown as grouped dots, and asymmetry
 * points as one dot per value. In both cases x is Speed times Direction. The left eye is dark blue
 * with 3.0 as the last AddDot argument, and the right eye is dark red with -3.0.
 */
using Common.Data.Vng.Optokinetic;
using Common.ElvaNia.Module.ViewModels.Vng;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Common.ElvaNia.Module.Views.Vng
{
    public class OptokineticStatCurve : VngStatCurve
    {
        private const double DotWidth = 5.0;
        private const double GroupThreshold = 3.0;
        private const double GroupGrow = 0.5;

        public OptokineticStatCurve()
        {

        }

        private OptokineticStatCurveViewModel ViewModel { get { return VngStatCurveViewModel as OptokineticStatCurveViewModel; } }

        private OptokineticResultCurveData CurveData { get { return ViewModel?.Data; } }

        protected override void Build()
        {
            ClearGraph();

            if (CurveData == null) return;

            switch (ViewModel.Type)
            {
                case OptokineticStatType.Gain:
                    // A null list draws nothing, and a Type value without a case leaves the graph
                    // empty.
                    if (CurveData.GainPoints != null)
                        BuildGains(CurveData.GainPoints);
                    break;
                case OptokineticStatType.Asymmetry:
                    if (CurveData.AsymmetryPoints != null)
                        Build(CurveData.AsymmetryPoints);
                    break;
            }
        }

        private double Round(double value, double step = 3.0)
        {
            // Snaps to the nearest multiple of step. Negative values follow the same rule: -4.6 /
            // 3 ≈ -1.53 rounds to -2, giving -6.
            return Math.Round(value / step) * step;
        }

        private void BuildPoints(double frequency, IList<double> points, Color color, double offsetX)
        {
            // DotWidth is 5.0 here, so three gains that round to the same value give one dot of
            // width 5.0 + 2 × 0.5 = 6.0.
            var grouping = points.GroupBy(p => Round(p));
            foreach (var group in grouping)
            {
                var groupGrow = group.Count() - 1;
                AddDot(frequency, group.Key, DotWidth + groupGrow * GroupGrow, color, offsetX);
            }
        }

        /// <summary>
        /// Each point's left and right eye gain lists are grouped separately, so a left and a right
        /// value in the same bin are never merged with each other.
        /// </summary>
        private void BuildGains(IList<OptokineticResultGainPoint> points)
        {
            foreach (var point in points)
            {
                BuildPoints(point.Speed * point.Direction, point.LeftEyeGains, Colors.DarkBlue, 3.0);
                BuildPoints(point.Speed * point.Direction, point.RightEyeGains, Colors.DarkRed, -3.0);
            }

        }

        /// <summary>
        /// Asymmetry values are drawn without merging, one 5.0-wide dot per gain at its exact
        /// value.
        /// </summary>
        private void Build(IList<OptokineticResultGainPoint> points)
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
