/*
 * A legend entry that passes its curve and delete command to the REM legend and keeps the curve
 * with its percentile type.
 */
using System.Windows.Input;
using Common.ElvaNia.Module.ViewModels.Percentile;
using Modules.RemModule.ViewModels.RemCommon;

namespace Modules.LsmModule.ViewModels.Percentile
{
    /// <summary>
    /// Legend entry of a percentile curve.
    /// </summary>
    public class PercentileLegendViewModel : RemLegendViewModel
    {
        public PercentileLegendViewModel(PercentileCurveViewModel percentileCurveViewModel, ICommand deleteCurveCommand)
            : base(percentileCurveViewModel, deleteCurveCommand)
        {
            // The base keeps the curve as a general REM curve; this property gives it with its
            // percentile type.
            PercentileCurveViewModel = percentileCurveViewModel;
        }

        public PercentileCurveViewModel PercentileCurveViewModel { get; }
    }
}
