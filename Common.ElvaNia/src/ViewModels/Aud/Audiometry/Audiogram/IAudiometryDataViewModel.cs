/*
 * Collects what an audiogram view draws: the main and overlay audiogram curve collections, the
 * tinnitus points, and the audiometry and display settings. All collections are observable, so the
 * view follows additions and removals.
 */
using System.ComponentModel;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Tinnitus;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram
{
    public interface IAudiometryDataViewModel : INotifyPropertyChanged
    {
        IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels { get; }
        IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels { get; }
        IObservableCollection<TinnitusPoint> TinnitusPoints { get; }
        AudSettings AudSettings { get; }
        AudiometryViewSettings AudiometryViewSettings { get; }
    }
}
