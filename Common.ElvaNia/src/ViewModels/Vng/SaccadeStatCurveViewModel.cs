/*
 * Pairs one saccade result curve with an optional display color; the base class keeps the curve
 * data and hands it to the chart, and ColorCurve stays null unless a color is passed.
 */
using  Common.Data.Vng.Caloric;
using  Common.Data.Vng.Saccade;
using  Common.Interfaces.Enums;
using  Common.ElvaNia.Module.Helpers;
using  Common.ElvaNia.Module.ViewModels.Common;
using  Common.ElvaNia.Module.Views.Vng;
using System.Windows;
using System.Windows.Media;

namespace  Common.ElvaNia.Module.ViewModels.Vng
{
    public class SaccadeStatCurveViewModel : VngStatCurveViewModel<SaccadeResultCurveData>
    {
        public SaccadeStatCurveViewModel(SaccadeResultCurveData curveData, Color? colorCurve)
            : base(curveData)
        {
            ColorCurve = colorCurve;
        }

        public Color? ColorCurve { get; set; }
    }
}
