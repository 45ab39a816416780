/*
 * Hit graph for one ear side that adds no behaviour of its own, passing the ear side and the data,
 * test and target view models to the base; test and target default to null.
 */
using Common.Data;
using Common.Data.Hit.Common;
using Common.Interfaces.Enums;

namespace Common.ElvaNia.Module.ViewModels.Hit
{
    public class HitGraphViewModel : BaseHitGraphViewModel, IHitGraphViewModel, IHitFrequencyGraphViewModel
    {
        #region Constructors/Destructors
        public HitGraphViewModel(Earside earside, IHitDataViewModel hitDataViewModel, IHitTestViewModel hitTestViewModel = null, IHitTargetViewModel hitTargetViewModel = null)
            : base(earside, hitDataViewModel, hitTestViewModel, hitTargetViewModel) { }
        #endregion
    }
}
