/*
 * Tone audiometry curve: a masked audiometry curve that also records which kind of threshold it
 * holds.
 */
using Common.Data.Aud.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Data.Aud.Audiometry
{
    public interface IToneAudiometryCurveData : IBaseAudiometryMaskedCurveData
    {
        ThresholdType ThresholdType { get; set; }
    }
}
