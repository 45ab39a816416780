/*
 * Extends the common curve view model with what a Hit graph plots: ear side, X and Y arrays, Hit
 * curve data, and rendering options such as line level, frequency bar, smoothing index,
 * interpolation and bars.
 */
using Common.Data.Hit.Common;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Common;

namespace Common.ElvaNia.Module.ViewModels.Hit
{
    public interface IHitCurveViewModel : ICurveViewModel
    {
        Earside Earside { get; set; }
        double[] X { get; }
        double[] Y { get; }

        double? LineLevel { get; set; }
        bool IsFrequencyBar { get; set; }
        IHitCurveData HitCurveData { get; }
        int SmoothIndex { get; set; }
        InterpolationMethod Interpolation { get; set; }
        bool ShowBars { get; set; }
        double BarWidth { get; set; }

        void Clear();
    }
}
