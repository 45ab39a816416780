/*
 * Builds the printable result text for one speech-test row. The row is fixed to one ear side and
 * one masked or unmasked state, and it reads from the audiometry session it is given. Update
 * clears the row's SpeechResultData and then, if a session is set, searches it for matching speech
 * and word recognition curves. Each curve found is fed to the shared SrtCalculator or
 * WrCalculator, and its formatted SRT, SDT, WR, aided WR, MCL and UCL strings are written into the
 * data object. Since the data object is created only when some field gets a value, a row with no
 * matching results keeps null SpeechData and is hidden.
 */
using System;
using System.Linq;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.SpeechRecognition;
using Common.Data.Aud.Speech.SpeechRecognition;
using Common.Data.Aud.WordRecognition;
using Common.Data.Helpers.Calc;
using Common.Interfaces;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Print.ViewModels.Aud.Speech
{

    // Inside the namespace, so Resources names the suite strings, not the namespace Common.Print.Resources.
    using Resources = Common.Localization.Properties.Resources;

    /// <summary>
    /// One row of the speech results table. The calculators are passed in rather than owned, so
    /// several rows can share them; each use sets CurveData and reads the results straight away.
    /// </summary>
    public class SpeechResultLineViewModel : SimpleBaseViewModel
    {
        #region Fields

        private SpeechResultData m_speechData;
        private const string ShortSpace = "\u2009";
        /// <summary>
        /// Despite its name, this holds a line break, which splits the bilateral word recognition
        /// text over two lines.
        /// </summary>
        private const string NbSpace = "\n";

        private readonly Earside m_earside;
        private readonly SrtCalculator m_srtCalculator;
        private readonly WrCalculator m_wrCalculator;
        private ISession m_audSession;
        private bool m_isVisible;
        private double m_width;
        private double m_height;
        private bool m_isMasked;
        private AudioMode m_audioMode;

        #endregion

        public SpeechResultLineViewModel(SrtCalculator srtCalculator, WrCalculator wrCalculator, Earside earside, bool isMasked, AudioMode audioMode)
        {
            m_srtCalculator = srtCalculator;
            m_wrCalculator = wrCalculator;
            m_earside = earside;
            m_isMasked = isMasked;
            m_isVisible = true;
            m_audioMode = audioMode;
        }

        /// <summary>
        /// Clears the row first, so a missing session leaves it empty. Without a session,
        /// visibility is not recalculated and keeps its previous value. The row's own IsMasked flag
        /// picks which curves match.
        /// </summary>
        public void Update()
        {
            ResetData();
            if (m_audSession == null)
            {
                return;
            }

            Update(IsMasked);
        }

        /// <summary>
        /// Creates the data object lazily, so SpeechData stays null until some result is written.
        /// Visibility depends on that null.
        /// </summary>
        private SpeechResultData EnsureData()
        {
            return m_speechData ?? (m_speechData = new SpeechResultData());
        }

        private void Update(bool masked = false)
        {
            #region Local methods

            // Formats a level, an optional masking level and the audio mode. Appending to a null
            // string acts as appending to an empty one. For example, level 45.4 with masking 60
            // gives "45", a thin space, "(60)", a thin space, the dB text, a thin space and the
            // localized mode name, because N0 rounds to a whole number.
            string _LevelStr(double level, double? maskingLevel, AudioMode audioMode)
            {
                string ret = null;
                ret += String.Format("{0:N0}", level);
                if (maskingLevel.HasValue)
                {
                    ret += String.Format("{0}({1:N0})", ShortSpace, maskingLevel.Value);
                }
                ret += ShortSpace + Resources.dB + ShortSpace + EnumLocalizationConverter.Convert(audioMode, null);
                return ret;
            }

            #endregion

            #region Speech Data

            // Speech data is taken from the first speech recognition data set in the session. The
            // cast gives null for any other type, and then the whole speech section is skipped.
            var speechDataSet = m_audSession.FirstOrDefault(n => n.TestId == TestId.SpeechRecognition) as SpeechRecognitionDataSet;
            if (speechDataSet != null)
            {
                // A curve matches only if it has the same ear side, audio mode and masked flag as
                // this row. The first threshold-like curve is used.
                var srtCurveData = speechDataSet.FirstOrDefault(n => n.ThresholdType.IsLikeThreshold() && n.Earside == Earside && n.MatchAudioMode(AudioMode) && n.IsMasked == masked);
                if (srtCurveData != null)
                {
                    // CurveData must be set before Srt and Status are read, because the calculator
                    // is shared with the other rows.
                    m_srtCalculator.CurveData = srtCurveData;
                    if (m_srtCalculator.Srt != null)
                    {
                        string text = string.Empty;
                        if (m_srtCalculator.Status.IsInvalid())
                        {
                            // An invalid status is printed as its short localized form, followed
                            // by a comma and a thin space, before the level.
                            text += EnumLocalizationConverter.Convert(m_srtCalculator.Status, "short") + ",\u2009";
                        }

                        text += _LevelStr(m_srtCalculator.Srt.Level, m_srtCalculator.Srt.MaskingLevel, srtCurveData.AudioMode);
                        EnsureData().Srt = text;
                    }
                }

                var sdtCurveData = speechDataSet.FirstOrDefault(n => n.ThresholdType.IsSDT() && n.Earside == Earside && n.MatchAudioMode(AudioMode) && n.IsMasked == masked);
                if (sdtCurveData != null)
                {
                    // Only the first point of the SDT curve is printed.
                    var sdt = sdtCurveData.FirstOrDefault();
                    if (sdt != null)
                    {
                        EnsureData().Sdt = _LevelStr(sdt.Level, sdt.MaskingLevel, sdtCurveData.AudioMode);
                    }
                }
            }

            #endregion

            #region Word Data

            var wordDataSet = m_audSession.FirstOrDefault(n => n.TestId == TestId.WordRecognition) as WordRecognitionDataSet;
            if (wordDataSet != null)
            {
                var withoutAid = wordDataSet.FirstOrDefault(n => n.Earside == Earside && n.IsAided == false && n.ThresholdType.IsThreshold()
                     && n.MatchAudioMode(AudioMode) && n.IsMasked == masked );

                // The unaided curve can be null when nothing matches; Status is still read after
                // the assignment.
                m_wrCalculator.CurveData = withoutAid;
                // The calculator reports a found score as Valid.
                if (m_wrCalculator.Status == AudStatus.Valid || m_wrCalculator.Status.IsValid())
                {
                    // The score is printed as a whole-number percent.
                    var scoreText = $"{Convert.ToInt32(m_wrCalculator.Score)}%";
                    if (withoutAid.Earside == Earside.Both && m_wrCalculator.Level2 != null)
                    {
                        // Bilateral result with two levels: the score, "@", a line break, then
                        // each ear's label, level and dB. Here the mode appears as the enum's own
                        // text, not the localized name used by _LevelStr.
                        EnsureData().Wr = $"{scoreText} @ {NbSpace} {SuiteProps.ResourceEnumString(Earside.Left, true)}:{m_wrCalculator.Level}{Resources.dB}{ShortSpace}{withoutAid.AudioMode}{ShortSpace}"
                        + $"{SuiteProps.ResourceEnumString(Earside.Right, true)}:{m_wrCalculator.Level2}{Resources.dB}{ShortSpace}{withoutAid.AudioMode}";
                    }
                    else
                    {
                        EnsureData().Wr = scoreText + ShortSpace + "@" + ShortSpace + _LevelStr(m_wrCalculator.Level.Value, m_wrCalculator.MaskingLevel, withoutAid.AudioMode);
                    }
                }
                else if (m_wrCalculator.Status.IsInvalid())
                {
                    // Even an empty status text calls EnsureData, so the row gets data and becomes
                    // visible.
                    EnsureData().Wr = SuiteProps.ResourceEnumString(m_wrCalculator.Status, true) ?? "";
                }

                var withAid = wordDataSet.FirstOrDefault(n => n.Earside == Earside && n.IsAided && n.ThresholdType.IsThreshold()
                    && n.MatchAudioMode(AudioMode) && n.IsMasked == masked );

                // Reusing the calculator replaces the unaided results. The unaided text must
                // therefore be finished before this line.
                m_wrCalculator.CurveData = withAid;
                if (m_wrCalculator.Level != null)
                {
                    var scoreText = $"{Convert.ToInt32(m_wrCalculator.Score)}%";
                    if (withAid.Earside == Earside.Both && m_wrCalculator.Level2 != null)
                    {
                        EnsureData().WrAided = $"{scoreText}{ShortSpace}@{ShortSpace}{NbSpace}{ShortSpace}{SuiteProps.ResourceEnumString(Earside.Left, true)}:{m_wrCalculator.Level}{Resources.dB}{ShortSpace}{withAid.AudioMode}{ShortSpace}"
                        + $"{SuiteProps.ResourceEnumString(Earside.Right, true)}:{m_wrCalculator.Level2}{Resources.dB}{ShortSpace}{withAid.AudioMode}";
                    }
                    else
                    {
                        EnsureData().WrAided = scoreText + ShortSpace + "@" + ShortSpace + _LevelStr(m_wrCalculator.Level.Value, m_wrCalculator.MaskingLevel, withAid.AudioMode);
                    }
                }
                else if (m_wrCalculator.Status.IsInvalid())
                {
                    EnsureData().WrAided = SuiteProps.ResourceEnumString(m_wrCalculator.Status, true) ?? "";
                }

                // The MCL lookup does not filter by aided state or threshold type, only by the
                // UCL/MCL type, ear, mode and masked flag.
                var mcl = wordDataSet.FirstOrDefault(n => n.Earside == Earside && n.ThresholdType == ThresholdType.MCL && n.MatchAudioMode(AudioMode) && n.IsMasked == masked);
                if (mcl != null)
                {
                    var mclPoint = mcl?.FirstOrDefault();
                    if (mclPoint != null)
                    {
                        EnsureData().Mcl = _LevelStr(mclPoint.Level, mclPoint.MaskingLevel, mcl.AudioMode) ?? "";
                    }
                }

                var ucl = wordDataSet.FirstOrDefault( n => n.Earside == Earside && n.ThresholdType == ThresholdType.UCL && n.MatchAudioMode(AudioMode) && n.IsMasked == masked);
                if (ucl != null)
                {
                    // For an unmasked bilateral UCL the first point holds both ears. Level is
                    // printed as the left value and MaskingLevel as the right value. A curve with
                    // no points yet prints nothing.
                    if (ucl.Earside == Earside.Both && ucl.IsMasked == false && ucl.Any())
                    {
                        // For example, Level 65 and MaskingLevel 70 print as the left label,
                        // ":65", dB and the mode, then the right label, ":70", dB and the mode,
                        // with thin spaces between.
                        EnsureData().Ucl = string.Format("{1}:{0}{4}\u2009{5}\u2009{3}:{2}{4}\u2009{5}",
                            ucl?.First().Level,
                            SuiteProps.ResourceEnumString(Earside.Left, true),
                            ucl?.First().MaskingLevel,
                            SuiteProps.ResourceEnumString(Earside.Right, true),
                            Resources.dB,
                            EnumLocalizationConverter.Convert(ucl.AudioMode, null)
                            );
                    }
                    else
                    {
                        var uclPoint = ucl?.FirstOrDefault();
                        if (uclPoint != null)
                        {
                            EnsureData().Ucl = _LevelStr(uclPoint.Level, uclPoint.MaskingLevel, ucl.AudioMode) ?? "";
                        }
                    }
                }
            }

            #endregion

            // EnsureData writes the field directly, bypassing SetProperty, so the change must be
            // raised here for bindings to see the new data.
            OnPropertyChanged(nameof(SpeechData));
            // The row is visible only if at least one section produced text.
            IsVisible = SpeechData != null;
        }

        #region Properties

        public Earside Earside => m_earside;

        public AudioMode AudioMode
        {
            get => m_audioMode;
            set => SetProperty(value, ref m_audioMode);
        }

        public SpeechResultData SpeechData
        {
            get => m_speechData;
            set => SetProperty(value, ref m_speechData);
        }

        /// <summary>
        /// Setting the session does not refresh the row; Update has to be called afterwards.
        /// </summary>
        public ISession AudSession
        {
            get => m_audSession;
            set => m_audSession = value;
        }

        public bool IsVisible
        {
            get => m_isVisible;
            set => SetProperty(value, ref m_isVisible);
        }

        public double Height
        {
            get => m_height;
            set => SetProperty(value, ref m_height);
        }

        public double Width
        {
            get => m_width;
            set => SetProperty(value, ref m_width);
        }

        public bool IsMasked
        {
            get => m_isMasked;
            set => SetProperty(value, ref m_isMasked);
        }

        /// <summary>
        /// Reads the audiometry settings on every get. It is true only for a masked row when either
        /// speech or word recognition keeps masked scores separate.
        /// </summary>
        public bool ShowMasked
        {
            get
            {
                var audSettings = (AudSettings) SuiteProps.GetSetting<AudSettings>();
                return IsMasked && (audSettings.SpeechRecognitionSettings.SeparateMaskedScore || audSettings.WordRecognitionSettings.SeparateMaskedScore);
            }
        }

        #endregion

        #region Public methods

        public void ResetData()
        {
            SpeechData = null;
        }

        #endregion
    }
}
