/*
 * Supplies a Hit graph with its ear side, the visible and live curve collections, the current
 * curve type, the list of available curve types and a method that toggles the type.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.ElvaNia.Module.ViewModels.Hit
{
    public interface IHitDataViewModel : INotifyPropertyChanged
    {
        Earside Earside { get; }
        IObservableCollection<IHitCurveViewModel> VisibleHitCurves { get; }
        IObservableCollection<IHitCurveViewModel> LiveHitCurves { get; }
        HitCurveType CurveType { get; }
        void ToggleCurveType();
        IList<HitCurveType> CurveTypes { get; }
    }
}
