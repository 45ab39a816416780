/*
 * Extends the common curve view model with switches for lines and dots, and the underlying Vng
 * statistic curve data.
 */
using Common.Data.Vng;
using Common.ElvaNia.Module.ViewModels.Common;

namespace Common.ElvaNia.Module.ViewModels.Vng
{
    public interface IVngStatCurveViewModel : ICurveViewModel
    {
        bool ShowLines { get; set; } 
        bool ShowDots { get; set; }

        IVngStatCurveData VngStatCurveData { get; }
    }
}
