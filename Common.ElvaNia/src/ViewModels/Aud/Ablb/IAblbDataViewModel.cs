/*
 * Supplies an Ablb result view with its curve data, the observable audiogram curves shown with it,
 * and the audiometry settings, raising change notifications for binding.
 */
using System.ComponentModel;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Ablb;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.ElvaNia.Module.ViewModels.Aud.Ablb
{
    public interface IAblbDataViewModel : INotifyPropertyChanged
    {
        AblbCurveData AblbCurveData { get; }
        IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels { get; }
        AudSettings AudSettings { get; }
    }
}
