/*
 * Supplies a Stenger result view with its curve data, the observable audiogram curves drawn with
 * it, and audiometry settings, with change notification for binding.
 */
using System.ComponentModel;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Stenger;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.ElvaNia.Module.ViewModels.Aud.Stenger
{
    public interface IStengerDataViewModel : INotifyPropertyChanged
    {
        StengerCurveData StengerCurveData { get; }
        IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels { get; }
        AudSettings AudSettings { get; }
    }
}
