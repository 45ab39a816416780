using Common.Interfaces.Enums;
using Common.Localization.Properties;

namespace Common.ElvaNia.Module.ViewModels.Hit.BatteryCurrent
{
    /// <summary>
    /// Frequency graph of battery current curves: the level axis is in mA and starts at zero.
    /// </summary>
    public class BatteryCurrentGraphViewModel : BaseHitGraphViewModel, IHitFrequencyGraphViewModel
    {
        public BatteryCurrentGraphViewModel(Earside earside, IHitDataViewModel hitDataViewModel, IHitTestViewModel hitTestViewModel = null)
            : base(earside, hitDataViewModel, hitTestViewModel)
        {
            OverrideStartY = 0;
            RangeY = 1;
            UnitsY = Resources.mA;
        }
    }
}
