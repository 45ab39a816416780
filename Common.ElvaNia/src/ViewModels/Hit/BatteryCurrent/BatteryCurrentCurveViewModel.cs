using Common.Data.Hit.Common;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Converters;

namespace Common.ElvaNia.Module.ViewModels.Hit.BatteryCurrent
{
    /// <summary>
    /// Battery current drain over frequency; the current (mA) is held in the points' output value.
    /// A curve without a colour takes the colour of its ear.
    /// </summary>
    public class BatteryCurrentCurveViewModel : HitCurveViewModel
    {
        public BatteryCurrentCurveViewModel(HitProbeCurveData hitCurveData, Earside earside, int smoothIndex = 0)
            : base(hitCurveData, HitCurveType.Current, earside, InterpolationMethod.Linear, smoothIndex)
        {
            m_color ??= earside.GetLineColor();
        }

        public override string Description => $"{TestId.BatteryCurrent.Convert()} ({Resources.mA})";
    }
}
