/*
 * Exposes a settable switch for the HL speech banana and a settable speech banana transform, with
 * change notification.
 */
using System.ComponentModel;
using Common.ElvaNia.Module.Views.Aud.Audiometry.Audiogram.Curves;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public interface IRemSpeechBananaViewModel : INotifyPropertyChanged
    {
        bool ShowHLSpeechBanana { get; set; }
        ISpeechBananaTransform SpeechBananaTransform { get; set; }
    }
}
