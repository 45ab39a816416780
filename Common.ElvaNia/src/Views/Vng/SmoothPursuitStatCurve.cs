/*
 * Plots smooth pursuit statistics. Build clears the graph and, when data exists, uses the view
 * model's Type to pick what to draw. Gain points are drawn as merged dots, and asymmetry or phase
 * points as one dot per value. X is the point's Frequency times Direction. Left-eye values are
 * dark blue with 3.0 as the last AddDot argument, and right-eye values are dark red with -3.0.
 */
using Common.Data.Vng.SmoothPursuit;
using Common.ElvaNia.Module.ViewModels.Vng;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Common.ElvaNia.Module.Views.Vng
{
    class SmoothPursuitStatCurve : VngStatCurve
    {
        private const double DotWidth = 5.0;
        private const double GroupThreshold = 3.0;
        private const double GroupGrow = 0.5;

        private SmoothPursuitStatCurveViewModel ViewModel { get { return VngStatCurveViewModel as SmoothPursuitStatCurveViewModel; } }

        private SmoothPursuitResultCurveData CurveData { get { return ViewModel?.Data; } }

        protected override void Build()
        {
            ClearGraph();

            if (CurveData == null) return;

            // Each case only checks that its list is not null. A Type without a case leaves the
            // graph empty.
            switch (ViewModel.Type)
            {
                case SmoothPursuitStatType.Gain:
                    if (CurveData.GainPoints != null)
                        BuildGains(CurveData.GainPoints);
                    break;
                case SmoothPursuitStatType.Asymmetry:
                    if (CurveData.AsymmetryPoints != null)
                        Build(CurveData.AsymmetryPoints);
                    break;
                case SmoothPursuitStatType.Phase:
                    if (CurveData.PhasePoints != null)
                        Build(CurveData.PhasePoints);
                    break;
            }
        }

        private double Round(double value, double step = 3.0)
        {
            return Math.Round(value / step) * step;
        }

        private void BuildPoints(double frequency, IList<double> points, Color color, double offsetX)
        {
            // Values in the same multiple-of-3 bin merge. With DotWidth 5.0, gains of 7.0 and 5.0
            // both round to 6 and become one 5.5-wide dot.
            var grouping = points.GroupBy(p => Round(p));
            foreach (var group in grouping)
            {
                var groupGrow = group.Count() - 1;
                AddDot(frequency, group.Key, DotWidth + groupGrow * GroupGrow, color, offsetX);
            }
        }

        private void BuildGains(IList<SmoothPursuitResultGainPoint> points)
        {
            foreach (var point in points)
            {
                // Null entries in the list are skipped rather than stopping the whole plot.
                if (point == null) continue;

                BuildPoints(point.Frequency * point.Direction, point.LeftEyeGains, Colors.DarkBlue, 3.0);
                BuildPoints(point.Frequency * point.Direction, point.RightEyeGains, Colors.DarkRed, -3.0);
            }

        }

        /// <summary>
        /// Shared by asymmetry and phase data. Every gain becomes its own 5.0-wide dot, and null
        /// points are skipped.
        /// </summary>
        private void Build(IList<SmoothPursuitResultGainPoint> points)
        {
            foreach (var point in points)
            {
                if (point == null) continue;

                foreach (var gain in point.LeftEyeGains)
                {
                    AddDot(point.Frequency * point.Direction, gain, DotWidth, Colors.DarkBlue, 3.0);
                }

                foreach (var gain in point.RightEyeGains)
                {
                    AddDot(point.Frequency * point.Direction, gain, DotWidth, Colors.DarkRed, -3.0);
                }
            }

        }
    }
}
