/*
 * Supplies a Rem graph with a settable ear side, observable collections of visible and live
 * curves, targets, audiograms and Mpo curves, and a command for toggling the curve type that a
 * view can bind to.
 */
using System.ComponentModel;
using System.Windows.Input;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public interface IRemDataViewModel : INotifyPropertyChanged
    {
        Earside Earside { get; set; }

        IObservableCollection<IRemCurveViewModel> VisibleRemCurves { get; }
        IObservableCollection<IRemCurveViewModel> LiveRemCurves { get; }
        IObservableCollection<ITargetCurveViewModel> Targets { get; }
        IObservableCollection<AudiogramCurveViewModel> Audiograms { get; }
        IObservableCollection<IRemCurveViewModel> MpoCurves { get; }
        ICommand ToggleCurveTypeCommand { get; }
    }
}
