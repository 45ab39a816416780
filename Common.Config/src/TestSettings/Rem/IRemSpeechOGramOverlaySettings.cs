/*
 * Change-notifying overlay settings: a flag that shows or hides the SpeechOGram, plus a read-only
 * default SpeechOGram offset.
 */
using System.ComponentModel;
using Common.Config.Attributes;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Common;

namespace Common.Config.TestSettings.Rem
{
    public interface IRemSpeechOGramOverlaySettings : INotifyPropertyChanged
    {
        bool ShowSpeechOGram { get; set; }
        double DefaultSpeechOGramOffset { get; }

    }
}
