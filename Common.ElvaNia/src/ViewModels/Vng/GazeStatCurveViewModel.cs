/*
 * Pairs one gaze result curve with an optional display color; the base class keeps the curve data
 * for the chart, and ColorCurve stays null when no color is passed.
 */
using  Common.Data.Vng.Gaze;
using  Common.Interfaces.Enums;
using  Common.ElvaNia.Module.Helpers;
using  Common.ElvaNia.Module.ViewModels.Common;
using  Common.ElvaNia.Module.Views.Vng;
using System.Windows;
using System.Windows.Media;

namespace  Common.ElvaNia.Module.ViewModels.Vng
{
    public class GazeStatCurveViewModel : VngStatCurveViewModel<GazeResultCurveData>
    {
        public GazeStatCurveViewModel(GazeResultCurveData curveData, Color? colorCurve)
            : base(curveData)
        {
            ColorCurve = colorCurve;
        }

        public Color? ColorCurve { get; set; }
    }
}
