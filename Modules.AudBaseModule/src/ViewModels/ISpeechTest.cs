/*
 * Describes the observable state of a speech test: an editable presentation level plus a read-only
 * second level, the ear side, transducer and aided flag, and the audiometry and speech norm curve
 * settings it works with.
 */
using System.ComponentModel;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.Speech;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Modules.AudBaseModule.ViewModels
{
    public interface ISpeechTest : INotifyPropertyChanged
    {
        int Level { get; set; }

        int Level2 { get; }

        Earside Earside { get; }

        ITransducer Transducer { get; }

        bool IsAided { get; }

        AudSettings AudSettings { get; }

        SpeechNormCurveSettings SpeechNormCurveSettings { get; }
    }
}
