/*
 * Wraps one speech curve data object for the curve view model base and builds a one-line
 * description of it. The object passed to the constructor is returned by both CurveData and
 * SpeechCurveData, and Description reads it on every access, so the text follows the object's
 * current state.
 */
using Common.Data.Aud.Common;
using Common.Data.Aud.Speech;
using Common.Interfaces.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Common;
using Seldavex.MvvmTools.Converters;
using System;

namespace Common.ElvaNia.Module.ViewModels.Aud.Speech
{
    /// <summary>
    /// Base speech audiometry curve for speech recognition and speech detection curves
    /// </summary>
    public class BaseSpeechCurveViewModel : BaseCurveViewModel
    {
        /// <summary>
        /// Set once by the constructor, with no null check, and readable but not replaceable by
        /// derived classes.
        /// </summary>
        protected readonly SpeechCurveData m_speechCurveData;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseSpeechCurveViewModel"/> class.
        /// </summary>
        /// <param name="speechCurveData"></param>
        public BaseSpeechCurveViewModel(SpeechCurveData speechCurveData)
        {
            m_speechCurveData = speechCurveData;
        }

        /// <summary>Speech data curve</summary>
        public override ICurveData CurveData { get { return m_speechCurveData; } }

        /// <summary>Speech curve data</summary>
        public SpeechCurveData SpeechCurveData { get { return m_speechCurveData; } }

        /// <summary>Verbose description of curve</summary>
        public override string Description
        {
            get
            {
                string desc = EnumLocalizationConverter.Convert(SpeechCurveData.Earside, null);
                // If the transducer data or transducer is null, only the separator ", " is
                // appended.
                desc += ", " + SpeechCurveData.TransducerData?.Transducer?.LocalName;

                // Threshold types other than the three listed add nothing beyond side and
                // transducer.
                switch (SpeechCurveData.ThresholdType)
                {
                    case ThresholdType.Threshold:
                        if (SpeechCurveData.IsAided)
                        {
                            desc += ", " + Resources.Aided_String;
                        }
                        break;
                    case ThresholdType.Discomfort:
                    case ThresholdType.Tolerance:
                        // The threshold type is written by its enum name, not localized like side
                        // and mode; level, dB unit and mode are joined by thin spaces.
                        if (SpeechCurveData?.CurrentDataPoint != null)
                        {
                            desc += string.Format(",{0}:\u2009{1}\u2009{2}\u2009{3}",
                                SpeechCurveData.ThresholdType, SpeechCurveData.CurrentDataPoint.Level, Resources.dB,
                                EnumLocalizationConverter.Convert(SpeechCurveData.AudioMode, null));
                        }
                        break;
                }

                return desc;
            }
        }
    }
}
