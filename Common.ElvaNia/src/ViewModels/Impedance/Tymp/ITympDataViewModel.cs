/*
 * Supplies a Tymp graph with two observable curve collections: the main curves and the overlay
 * curves.
 */
using System.ComponentModel;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.ElvaNia.Module.ViewModels.Impedance.Tymp
{
    public interface ITympDataViewModel : INotifyPropertyChanged
    {
        IObservableCollection<TympCurveViewModel> TympCurveViewModels { get; }
        IObservableCollection<TympCurveViewModel> OverlayCurveViewModels { get; }
    }
}
