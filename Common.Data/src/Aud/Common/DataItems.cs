/*
 * Interfaces for audiometry curve data: a base curve with ear side, signal, audio mode, pulsing,
 * aiding and transducer, and a masked extension adding the masking ear side, signal and
 * transducer.
 */
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Data.Aud.Common
{
    public interface IBaseAudiometryCurveData : ICurveData
    {
        Earside Earside { get; set; }
        SignalType Signal { get; set; }
        AudioMode AudioMode { get; set; }
        bool IsPulsed { get; set; }
        bool IsAided { get; set; }
        TransducerData TransducerData { get; set; }
    }

    public interface IBaseAudiometryMaskedCurveData : IBaseAudiometryCurveData
    {
        /// <summary>
        /// The interface gives only a getter, so each implementer decides how this is derived.
        /// </summary>
        bool HaveMasked { get; }
        Earside MaskingEarside { get; set; }
        SignalType MaskingSignal { get; set; }
        TransducerData MaskingTransducerData { get; set; }
    }
}
