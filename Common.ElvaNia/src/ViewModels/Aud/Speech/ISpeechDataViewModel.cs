/*
 * Supplies a speech result view with the test id of its data, the audiometry settings, and
 * observable collections of speech recognition curves and of word recognition curves, the word
 * curves in main and overlay sets.
 */
using System.ComponentModel;
using Common.Config.TestSettings.Aud;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Aud.ACT;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.ElvaNia.Module.ViewModels.Aud.Speech
{
    public interface ISpeechDataViewModel : INotifyPropertyChanged
    {
        TestId DataTestId { get; }
        AudSettings AudSettings { get; }
        IObservableCollection<SpeechRecognitionCurveViewModel> SpeechRecognitionCurveViewModels { get; }
        IObservableCollection<WordRecognitionCurveViewModel> WordRecognitionCurveViewModels { get; }
        IObservableCollection<WordRecognitionCurveViewModel> OverlayWordRecognitionCurveViewModels { get; }
    }
}
