/*
 * Maps a speech banana setting to tone points for one ear and to phoneme points, and announces
 * changes through TransformChanged.
 */
using System;
using System.Collections.Generic;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Interfaces.Enums;

namespace Common.ElvaNia.Module.Views.Aud.Audiometry.Audiogram.Curves
{
    public interface ISpeechBananaTransform
    {
        event EventHandler TransformChanged;
        IList<TonePoint> Transform(SpeechBananaSetting banana, Earside earside);
        IList<PhonemePoint> TransformPhonemes(SpeechBananaSetting banana);
    }
}
