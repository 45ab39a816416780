/*
 * Plots caloric statistics on the inherited graph. Build clears the graph, returns if there is no
 * view model or no data, and then draws according to the view model's Type. For PodView it places
 * one dot per left-eye saccade, with x the seconds since the first eye sample and y the saccade's
 * SPV. For Butterfly it draws straight two-point lines between the peak SPV values of the view
 * model's LW/RW and RC/LC results. ViewModel and CurveData cast and read the shared base view
 * model on every access, so they always follow the current model.
 */
using Common.Data.Vng;
using Common.Data.Vng.Caloric;
using Common.ElvaNia.Module.ViewModels.Vng;
using System.Linq;
using System.Windows.Media;

namespace Common.ElvaNia.Module.Views.Vng
{
    public class CaloricStatCurve : VngStatCurve
    {
        private const double DotWidth = 5.0;

        /// <summary>
        /// Null when the base view model is not a CaloricStatCurveViewModel. CurveData is then null
        /// too, and Build treats that as nothing to draw.
        /// </summary>
        private CaloricStatCurveViewModel ViewModel { get { return VngStatCurveViewModel as CaloricStatCurveViewModel; } }

        private CaloricResultCurveData CurveData { get { return ViewModel?.Data; } }

        public CaloricStatCurve()
        {

        }

        protected override void Build()
        {
            ClearGraph();

            if (CurveData == null) return;

            switch (ViewModel.Type)
            {
                case CaloricStatType.PodView:
                    // PodView needs at least one left-eye saccade. With none, the graph stays
                    // cleared.
                    if(CurveData.Saccades!= null && CurveData.Saccades.LeftEyeSaccades.Count > 0)
                    {
                        BuildPodView();
                    }
                    break;
                case CaloricStatType.Butterfly:
                    // Each pair of results is checked for null here. BuildResponse then checks
                    // both pairs again and also requires their left-eye saccade lists to be
                    // non-empty.
                    if (ViewModel.LW != null && ViewModel.RW != null)
                    {
                        BuildResponse();
                    }
                    if (ViewModel.RC != null && ViewModel.LC != null)
                    {
                        BuildResponse();
                    }
                    break;
            }

            
        }

        private void BuildButterFly()
        {
        }

        private void BuildPodView()
        {
            // Every x value on the PodView is measured in seconds from this first eye sample's
            // time.
            var start = CurveData.EyesList.FirstOrDefault().DateTime;
            foreach (var saccade in CurveData.Saccades.LeftEyeSaccades)
            {
                // An SPV point whose DateTime has zero ticks carries no time of its own, so that
                // saccade is placed at the last eye sample instead. Example: an SPV point 12.5 s
                // after the first sample gives x = 12.5 before scaling.
                var end = saccade.SpvPoint.DateTime.Ticks > 0? saccade.SpvPoint.DateTime: CurveData.EyesList.LastOrDefault().DateTime;
                // Direction and UpDnSide multiply x and y, so a value of -1 mirrors the dots
                // across the y or x axis. ColorCurve is read through .Value, so it must hold a
                // color here.
                AddDot((end - start).TotalSeconds * ViewModel.Direction, saccade.SPV * ViewModel.UpDnSide, DotWidth, ViewModel.ColorCurve.Value, 3.0);
            }
        }

        /// <summary>
        /// Draws up to two lines. Each line is drawn only when both results of its pair exist and
        /// each has at least one left-eye saccade. Only the left-eye saccade lists are read.
        /// </summary>
        private void BuildResponse()
        {
            if (ViewModel.LW != null && ViewModel.RW != null
                && ViewModel.LW.Saccades.LeftEyeSaccades.Any() && ViewModel.RW.Saccades.LeftEyeSaccades.Any())
            {
                // One line from the peak left-ear SPV at x = 100 to the negated peak right-ear SPV
                // at x = -100. Skipped if either list is empty.
                var points = new System.Collections.Generic.List<Seldavex.WpfGraph.GraphPoint>
                {
                    new Seldavex.WpfGraph.GraphPoint(100, ViewModel.LW.Saccades.LeftEyeSaccades.Max(x => x.SPV)),
                    new Seldavex.WpfGraph.GraphPoint(-100, ViewModel.RW.Saccades.LeftEyeSaccades.Max(x => x.SPV) * -1)
                };
                AddCurve(points, Colors.Red);
            }

            // The second pair mirrors the first: the LC peak is negated and placed at x = 100, and
            // the RC peak keeps its sign at x = -100. Example: an LC peak of 12 and an RC peak of
            // 8 give a blue line from (100, -12) to (-100, 8).
            if (ViewModel.RC != null && ViewModel.LC != null
                && ViewModel.RC.Saccades.LeftEyeSaccades.Any() && ViewModel.LC.Saccades.LeftEyeSaccades.Any())
            {
                var points = new System.Collections.Generic.List<Seldavex.WpfGraph.GraphPoint>
                {
                    new Seldavex.WpfGraph.GraphPoint(100, ViewModel.LC.Saccades.LeftEyeSaccades.Max(x => x.SPV) * - 1),
                    new Seldavex.WpfGraph.GraphPoint(-100, ViewModel.RC.Saccades.LeftEyeSaccades.Max(x => x.SPV))
                };
                AddCurve(points, Colors.Blue);
            }
        }

        /// <summary>
        /// This overload first draws an LW/RW peak line at x = ±90 in the given color, with neither
        /// value negated. It then draws a line through the supplied points, using Speed as x and
        /// LeftEyeGains as y.
        /// </summary>
        private void BuildResponse(System.Collections.Generic.IList<CaloricResultGainPoint> points, Color? color = null)
        {
            if (ViewModel.LW != null && ViewModel.RW != null)
            {
                var graphPoints = new System.Collections.Generic.List<Seldavex.WpfGraph.GraphPoint>
                {
                    new Seldavex.WpfGraph.GraphPoint(90, ViewModel.LW.Saccades.LeftEyeSaccades.Max(x => x.SPV)),
                    new Seldavex.WpfGraph.GraphPoint(-90, ViewModel.RW.Saccades.LeftEyeSaccades.Max(x => x.SPV))
                };
                AddCurve(graphPoints, color);
            }

            // A null or empty point list adds no second line.
            if (points != null && points.Count > 0)
            {
                var graphPoints = points.Select(point => new Seldavex.WpfGraph.GraphPoint(point.Speed, point.LeftEyeGains)).ToList();
                AddCurve(graphPoints, color);
            }
        }

        /// <summary>
        /// Each gain point gives two dots at the same signed speed, Speed times Direction: the left
        /// eye in dark blue with 3.0 and the right eye in dark red with -3.0 as the last argument.
        /// </summary>
        private void Build(System.Collections.Generic.IList<CaloricResultGainPoint> points)
        {
            foreach (var point in points)
            {
                AddDot(point.Speed * point.Direction, point.LeftEyeGains, DotWidth, Colors.DarkBlue, 3.0);
                AddDot(point.Speed * point.Direction, point.RightEyeGains, DotWidth, Colors.DarkRed, -3.0);
            }

        }
    }
}
