/*
 * Wraps one smooth pursuit result curve together with the statistic type it belongs to; the base
 * class keeps the curve data and exposes it to the chart.
 */
using  Common.Data.Vng.SmoothPursuit;
using  Common.Interfaces.Enums;
using  Common.ElvaNia.Module.Helpers;
using  Common.ElvaNia.Module.ViewModels.Common;
using  Common.ElvaNia.Module.Views.Vng;
using System;
using System.Windows;

namespace  Common.ElvaNia.Module.ViewModels.Vng
{
    public class SmoothPursuitStatCurveViewModel : VngStatCurveViewModel<SmoothPursuitResultCurveData>
    {
        public SmoothPursuitStatCurveViewModel(SmoothPursuitStatType type, SmoothPursuitResultCurveData curveData)
            : base(curveData)
        {
            Type = type;
        }

        public SmoothPursuitStatType Type { get; set; }
    }
}
