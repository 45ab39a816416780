/*
 * Wraps one optokinetic result curve together with the statistic type it belongs to; the base
 * class keeps the curve data and exposes it to the chart.
 */
using  Common.Data.Vng.Optokinetic;
using  Common.Interfaces.Enums;
using  Common.ElvaNia.Module.Helpers;
using  Common.ElvaNia.Module.ViewModels.Common;
using  Common.ElvaNia.Module.Views.Vng;
using System;
using System.Windows;

namespace  Common.ElvaNia.Module.ViewModels.Vng
{
    public class OptokineticStatCurveViewModel : VngStatCurveViewModel<OptokineticResultCurveData>
    {
        public OptokineticStatCurveViewModel(OptokineticStatType type, OptokineticResultCurveData curveData)
            : base(curveData)
        {
            Type = type;
        }

        public OptokineticStatType Type { get; set; }
    }
}
