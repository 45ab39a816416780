/*
 * Exposes an observable collection of target curves for a Hit graph, without change notification.
 */
using Common.ElvaNia.Module.ViewModels.Rem;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.ElvaNia.Module.ViewModels.Hit
{
    public interface IHitTargetViewModel
    {
        IObservableCollection<ITargetCurveViewModel> Targets { get; }
    }
}
