/*
 * Supplies a battery current graph with its ear side and two observable collections of Hit curves:
 * general curves and measurement curves.
 */
using System.ComponentModel;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.ElvaNia.Module.ViewModels.Hit.BatteryCurrent
{
    public interface IBatteryCurrentDataViewModel : INotifyPropertyChanged
    {
        IObservableCollection<IHitCurveViewModel> HitCurveViewModels { get; }
        IObservableCollection<IHitCurveViewModel> MeasurementCurves { get; }
        Earside Earside { get; }
    }
}
