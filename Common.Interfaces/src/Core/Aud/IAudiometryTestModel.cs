/*
 * Declares the observable state of one audiometry test. It covers ear side, transducer, frequency,
 * two levels, signal and masking settings, patient response and the audiometer behind it, and
 * raises changes through INotifyPropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
    public interface IAudiometryTestModel : INotifyPropertyChanged
    {
        AudStandard AudStandard { get; }
        Earside Earside { get; set; }

        ITransducer Transducer { get; }
        IList<ITransducer> Transducers { get; }

        int Frequency { get; set; }
        bool IsHighFrequencySupported { get; }

        /// <summary>
        /// Level and Level2 are both settable ints, while LevelUnits is get-only.
        /// </summary>
        int Level { get; set; }
        int Level2 { get; set; }
        int LevelUnits { get; }

        bool IsSignalPresented { get; set; }
        SignalType SignalType { get; set; }
        PulseType PulseType { get; set; }

        SignalType MaskingSignalType { get; set; }
        bool IsMaskingPresented { get; set; }
        Earside MaskingEarside { get; set; }

        bool IsSoundAudible { get; }
        IPatientResponse PatientResponse { get; }

        ThresholdType ThresholdType { get; set; }

        AudioMode AudioMode { get; set; }
        IAudiometer Audiometer { get; }
    }
}
