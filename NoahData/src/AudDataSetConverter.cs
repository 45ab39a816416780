/*
 * Converts audiometric measurements between an XML document and in-memory data sets, in both
 * directions. Reading walks the child elements of a given element and routes each by name to a
 * converter that builds one curve. Those curves are grouped into one data set per test kind.
 * Writing walks a session's data sets in test order and turns each curve into an element through
 * the matching generator, capping how many curves of each kind are written. It then appends speech
 * comfort levels, device notes and a supplementary block at the end. Both directions share the
 * measurement-conditions layout, and a cached registry flag plus the format number (502 or higher
 * enables statuses, additional masking points, ACT and QuickSIN output) shape what is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Common.Data.Aud.Audiometry;
using Common.Data.Aud.WordRecognition;
using Common.Data.Aud.Common;
using Common.Data.Aud.SpeechRecognition;
using Common.Data.Aud.Speech.SpeechRecognition;
using Common.Interfaces.Data;
using Common.Data.Aud.ACT;
using Common.Interfaces.Enums;
using Common.Interfaces.Core.Aud;
using Common.Data.Aud.Speech;
using Microsoft.Win32;
using Common.Data.Aud.QuickSin;
using Common.Data.VROA;

namespace NoahData
{
    static class AudDataSetConverter
    {
        /// <summary>
        /// Written in place of a transducer type or output when the stimulus or masking transducer
        /// is missing.
        /// </summary>
        const string s_Unknown = @"Unknown";
        /// <summary>
        /// Tri-state cache of the registry value: null until a read finds it as an integer, then
        /// true for nonzero and false for zero. GenerateMeasurementConditionXml reads it with
        /// GetValueOrDefault, so an unset cache acts as false. Being static, it is shared by every
        /// caller in the process and never reset.
        /// </summary>
        static bool? m_useACforIP = default(bool?);

        #region DataSetsFromXml
        /// <summary>
        /// Returns data sets in the order their first matching child element appears. For example,
        /// children ToneThresholdAudiogram, SpeechReceptionThresholdAudiogram, UncomfortableLevel
        /// give two sets: audiometry first, holding both tone curves, then speech recognition. Only
        /// direct child elements are examined; text nodes and unrecognized names are skipped, and
        /// an input with none of the known names yields an empty list.
        /// </summary>
        public static IEnumerable<IDataSet> GetDataSet(XElement xElement)
        {
            var returnDataSets = new List<IDataSet>();

            // Check for registry override to use AC for insert phones
            if (m_useACforIP == null)
            {
                // Check registry
                using var noahKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SelviTix\NOAH", false);
                // The default of 0 applies only when the key exists but the value does not. With
                // no key at all, useACValue is null and the cache stays unset.
                object useACValue = noahKey?.GetValue(@"UseACforIP", 0);
                // The registry is queried on every call until a value is cached, so a missing key
                // or value costs a lookup each time, while a found value is never re-read. Only an
                // integer (a registry DWORD) is accepted; a value of another type leaves the cache
                // unset.
                if (useACValue is int useACforIP)
                {
                    m_useACforIP = useACforIP != 0;
                }
            }

            // One set per kind, created lazily so kinds absent from the input produce no empty
            // sets.
            AudiometryDataSet         audiometryDataSet         = default;
            SpeechRecognitionDataSet  speechRecognitionDataSet  = default;
            WordRecognitionDataSet    wordRecognitionDataSet    = default;
            ActDataSet                actDataSet                = default;
            foreach (var node in xElement.Nodes())
            {
                if (node is XElement el)
                {
                    switch (el.Name.LocalName)
                    {
                        case @"ToneThresholdAudiogram":
                        case @"UncomfortableLevel":
                        case @"MostComfortableLevel":
                            // The set is added to the result before its first curve is converted,
                            // so its position in the list reflects where this kind first appears.
                            if (audiometryDataSet == null)
                            {
                                audiometryDataSet = new AudiometryDataSet();
                                returnDataSets.Add(audiometryDataSet);
                            }

                            {
                                // The curve is created through the data set's CreateCurve but must
                                // still be added to the set here.
                                AudiometryCurveData curveData = ConvertToneAudiogram(el, audiometryDataSet);
                                audiometryDataSet.Add(curveData);
                            }

                            break;
                        case @"SpeechDiscriminationAudiogram":
                        case @"SpeechMostComfortableLevel":
                        case @"SpeechUncomfortableLevel":
                            if (wordRecognitionDataSet == null)
                            {
                                wordRecognitionDataSet = new WordRecognitionDataSet();
                                returnDataSets.Add(wordRecognitionDataSet);
                            }

                            {
                                // Discrimination and comfort-level elements all go into the same
                                // word recognition set; each curve's ThresholdType tells them
                                // apart.
                                WordRecognitionCurveData curveData = ConvertToWrData(el);
                                wordRecognitionDataSet.Add(curveData);
                            }

                            break;
                        case @"SpeechReceptionThresholdAudiogram":
                            if (speechRecognitionDataSet == null)
                            {
                                speechRecognitionDataSet = new SpeechRecognitionDataSet();
                                returnDataSets.Add(speechRecognitionDataSet);
                            }

                            {
                                SpeechRecognitionCurveData curveData = ConvertToSrtData(el);
                                speechRecognitionDataSet.Add(curveData);
                            }
                            break;
                        case @"SupplementaryData":
                            // ACT data is stored in supplementary data
                            {
                                ActCurveData curveData = ConvertToActData(el);
                                // A supplementary block without an ACT element or an NCL value
                                // converts to null, so no ACT set is created for it.
                                if (curveData != null)
                                {
                                    if (actDataSet == null)
                                    {
                                        actDataSet = new ActDataSet();
                                        returnDataSets.Add(actDataSet);
                                    }

                                    actDataSet.Add(curveData);
                                }
                            }
                            break;
                    }
                }
            }

            return returnDataSets;
        }

        /// <summary>
        /// Fills the condition fields shared by every masked curve from the
        /// AudMeasurementConditions child, then returns that child so callers can read their own
        /// extra fields from it. Earside must be set first because TransducerData and
        /// MaskingEarside are both derived from it. The masking ear read from the file is combined
        /// with the stimulus ear rather than stored directly. The masking transducer is built
        /// without an ear.
        /// </summary>
        static XElement ReadMeasurementConditions(XElement xElement, IBaseAudiometryMaskedCurveData curveData)
        {
            var xConditions = xElement.NoahAudElement(@"AudMeasurementConditions");
            curveData.Signal        = xConditions.NoahAudElement(@"StimulusSignalType").ToSignalAud();
            curveData.IsPulsed      = xConditions.NoahAudElement(@"StimulusPresentationType").ToIsPulsed();
            curveData.MaskingSignal = xConditions.NoahAudElement(@"MaskingSignalType").ToSignalAud(true);
            curveData.AudioMode     = xConditions.NoahAudElement(@"StimulusdBWeighting").ToAudioMode();

            var xStim = xConditions.NoahAudElement(@"StimulusSignalOutput");
            curveData.Earside = xStim.ToEarside();
            curveData.TransducerData = new TransducerData(xConditions.ToTransducer(), curveData.Earside);

            var xMasked = xConditions.NoahAudElement("MaskingSignalOutput");
            curveData.MaskingEarside = curveData.Earside.ToMaskingEarside(xMasked.ToEarside());
            curveData.MaskingTransducerData = new TransducerData(xConditions.ToTransducer(true));

            var xAided = xConditions.NoahAudElement(@"HearingInstrument_1_Condition");
            curveData.IsAided = xAided.ToAided();

            return xConditions;
        }
        /// <summary>
        /// Builds a word recognition curve. The threshold type decides which point elements are
        /// read: UCL and MCL use their own point element names and leave FixedScore and
        /// FixedWordCount null, while any other type reads discrimination points whose score
        /// defaults to 0 when missing. Levels are read as doubles and truncated toward zero by the
        /// int cast, so 42.5 becomes 42.
        /// </summary>
        static WordRecognitionCurveData ConvertToWrData(XElement xElement)
        {
            var curveData = new WordRecognitionCurveData();
            var xConditions = ReadMeasurementConditions(xElement, curveData);

            curveData.WordListType = xConditions.NoahAudElement(@"StimulusAuxiliary").ToWordListType();
            curveData.ListName = xConditions.NoahAudElement(@"WordListName")?.Value;
            curveData.ThresholdType = xElement.ToThresholdType();

            var elements = default(IEnumerable<XElement>);
            bool useFixedScore = true;
            switch (curveData.ThresholdType)
            {
                default:
                    elements = xElement.NoahAudElements(@"SpeechDiscriminationPoints");
                    break;
                case ThresholdType.UCL:
                    elements = xElement.NoahAudElements(@"SpeechUncomfortablePoint");
                    useFixedScore = false;
                    break;
                case ThresholdType.MCL:
                    elements = xElement.NoahAudElements(@"SpeechMostComfortablePoint");
                    useFixedScore = false;
                    break;
            }

            foreach (var el in elements)
            {
                // MaskingLevel and the word count stay null when their elements are absent,
                // whereas Level and the score fall back to 0.
                var newPoint = new SpeechDataPoint
                {
                    FixedScore     = useFixedScore ? (int)el.NoahAudElement(@"ScorePercent").Convert(0.0) : null,
                    Level          = (int)el.NoahAudElement(@"StimulusLevel").Convert(0.0),
                    MaskingLevel   = (int?)el.NoahAudElement(@"MaskingLevel").Convert<double?>(),
                    FixedWordCount = useFixedScore ? (int?)el.NoahAudElement(@"NumberOfWords").Convert<double?>() : null,
                    Status         = el.NoahAudElement(@"SpeechPointStatus").ToStatusAud(),
                };
                curveData.Add(newPoint);
            }
            return curveData;
        }
        /// <summary>
        /// Builds a speech reception curve. SRT, as well as a missing or unrecognized
        /// SpeechThresholdType, is treated as a threshold. Both SDT and SAT map to
        /// ThresholdType.SDT, so a SAT curve is written back as SDT by GenerateSrtXml.
        /// </summary>
        static SpeechRecognitionCurveData ConvertToSrtData(XElement xElement)
        {
            var curveData = new SpeechRecognitionCurveData();
            var xConditions = ReadMeasurementConditions(xElement, curveData);

            curveData.WordListType = xConditions.NoahAudElement(@"StimulusAuxiliary").ToWordListType();
            curveData.ListName = xConditions.NoahAudElement(@"WordListName")?.Value;
            string sTestType = xConditions.NoahAudElement(@"SpeechThresholdType")?.Value;
            switch (sTestType)
            {
                case @"SRT":
                default:
                    curveData.ThresholdType = ThresholdType.Threshold;
                    break;
                case @"SDT":
                case @"SAT":
                    curveData.ThresholdType = ThresholdType.SDT;
                    break;
            }

            // Tracks the point whose score lies closest to 50 percent, and the strict comparison
            // lets the first of tied points win. For scores 40, 60 and 55: 40 is chosen first, 60
            // ties at distance 10 and is skipped, and 55 at distance 5 replaces it. FixedScore is
            // always set in this loop, so the Value reads cannot meet a null.
            SpeechDataPoint bestPoint = default(SpeechDataPoint);
            foreach (var el in xElement.NoahAudElements(@"SpeechReceptionPoints"))
            {
                var newPoint = new SpeechDataPoint
                {
                    FixedScore   = (int)el.NoahAudElement(@"ScorePercent").Convert(0.0),
                    Level        = (int)el.NoahAudElement(@"StimulusLevel").Convert(0.0),
                    MaskingLevel = (int?)el.NoahAudElement(@"MaskingLevel").Convert<double?>(),
                    FixedWordCount    = (int?)el.NoahAudElement(@"NumberOfWords").Convert<double?>(),
                    Status            = el.NoahAudElement(@"SpeechPointStatus").ToStatusAud(),

                };
                if (bestPoint == null || Math.Abs(50 - newPoint.FixedScore.Value) < Math.Abs(50 - bestPoint.FixedScore.Value))
                {
                    bestPoint = newPoint;
                }
                curveData.Add(newPoint);
            }

            // With no points, the curve keeps whatever CurrentDataPoint its constructor left.
            if (bestPoint != null)
            {
                curveData.CurrentDataPoint = bestPoint;
            }

            return curveData;
        }
        /// <summary>
        /// Builds one tone curve. A TonePoints element with an AdditionalMaskingPoint child
        /// describes two measurements at one frequency. The additional child supplies the masked
        /// level, status and masking level, which become the point's main values. The outer
        /// StimulusLevel and TonePointStatus become UnmaskedLevel and UnmaskedStatus. GenerateXml
        /// writes the same split in reverse for format 502 and above.
        /// </summary>
        static AudiometryCurveData ConvertToneAudiogram(XElement xElement, AudiometryDataSet audiometryDataSet)
        {
            var curveData = audiometryDataSet.CreateCurve();
            ReadMeasurementConditions(xElement, curveData);
            curveData.ThresholdType = xElement.ToThresholdType();

            foreach (var xTonePoint in xElement.NoahAudElements(@"TonePoints"))
            {
                AudiometryDataPoint newPoint;
                var additionalMaskingPoint = xTonePoint.NoahAudElement("AdditionalMaskingPoint");
                if (additionalMaskingPoint != null)
                {
                    newPoint = new AudiometryDataPoint
                    {
                        Frequency       = xTonePoint.NoahAudElement(@"StimulusFrequency").Convert(0),
                        Level           = (int)(additionalMaskingPoint.NoahAudElement(@"AdditionalStimulusLevel")?.Convert(0.0)).Value,
                        Status          = additionalMaskingPoint.NoahAudElement(@"AdditionalMaskingPointStatus").ToStatusAud(),
                        MaskingLevel    = (int?)additionalMaskingPoint.NoahAudElement(@"AdditionalMaskingLevel").Convert<double?>(),
                        UnmaskedLevel   = (int)(xTonePoint.NoahAudElement(@"StimulusLevel")?.Convert(0.0)).Value,
                        UnmaskedStatus  = xTonePoint.NoahAudElement(@"TonePointStatus").ToStatusAud(),
                    };
                    // When the point does not count as having an unmasked value, the unmasked
                    // status read from the outer element is cleared to null.
                    if (!newPoint.HaveUnmasked)
                        newPoint.UnmaskedStatus = null;
                }
                else
                {
                    // Plain point: every value comes from the TonePoints element itself, and a
                    // missing MaskingLevel stays null.
                    newPoint = new AudiometryDataPoint
                    {
                        Frequency        = xTonePoint.NoahAudElement(@"StimulusFrequency").Convert(0),
                        Level            = (int)(xTonePoint.NoahAudElement(@"StimulusLevel")?.Convert(0.0)).Value,
                        Status           = xTonePoint.NoahAudElement(@"TonePointStatus").ToStatusAud(),
                        MaskingLevel     = (int?)xTonePoint.NoahAudElement(@"MaskingLevel").Convert<double?>(),
                    };

                }
                curveData.Add(newPoint);
            }
            return curveData;
        }
        /// <summary>
        /// Reads only the NCL value from an ACT element inside the supplementary block. Returns
        /// null when either the ACT element or its NCL is missing, which GetDataSet takes to mean
        /// no ACT data.
        /// </summary>
        static ActCurveData ConvertToActData(XElement xNode)
        {
            var xACT = xNode.NoahAudElement(@"ACT");
            if (xACT == null)
            {
                return null;
            }

            var nclValue = xACT.NoahAudElement(@"NCL")?.Convert<double?>();
            if (nclValue == null)
            {
                return null;
            }
            var actData = new ActCurveData
            {
                NCL = nclValue,
            };
            return actData;
        }
        #endregion

        #region XmlFromDataSets
        /// <summary>
        /// Writes every data set of the session under one root element, whose Version attribute is
        /// the format or, when format is null, the value ModuleId.Aud.ToNoahFormat(false) gives.
        /// Data sets are visited in TestId order, so the output follows that order rather than
        /// session order. Word recognition comfort levels, tone notes and the supplementary block
        /// are then appended, in that order. The root is returned even when nothing else was
        /// written.
        /// </summary>
        public static NoahAudXElement? GenerateXml(ISession session, short? format)
        {
            var xReturn = new NoahAudXElement("HIMSAAudiometricStandard", format);
            xReturn.SetAttributeValue(@"Version", (object?)format ?? ModuleId.Aud.ToNoahFormat(false));

            WordRecognitionDataSet wordRecognitionDataSet = default;
            // Collects ACT and QuickSIN elements; stays null when none are produced, and
            // GenerateSupplementary then yields nothing.
            List<NoahAudXElement> suplimentaryXmls = null;
            // Per-kind counters passed by reference to AddXml, which writes a curve only while its
            // counter is below the limit given at each call. toneCount is shared by tone
            // thresholds and VROA curves, so together they are limited to 18.
            int toneCount = 0, toneTestUclCount = 0, toneTestMclCount = 0, speechRecognitionCount = 0, wordRecognitionCount = 0;

            foreach (var dataSet in session.OrderBy(n => n.TestId))
            {
                switch (dataSet.TestId)
                {
                    case TestId.ToneAudiometry:
                        if (!(dataSet is AudiometryDataSet uathDataSet))
                            break;

                        // Threshold-like and NotThreshold curves share the threshold group. UCL
                        // and MCL curves go into their own groups of at most 6 each.
                        foreach (var curveData in uathDataSet.Where((n) => n.ThresholdType.IsThreshold() || n.ThresholdType == ThresholdType.NotThreshold))
                        {
                            AddXml(GenerateXml(curveData, format), ref toneCount, 18, ref xReturn);
                        }

                        foreach (var curveData in uathDataSet.Where((n) => n.ThresholdType.IsUcl()))
                        {
                            AddXml(GenerateXml(curveData, format), ref toneTestUclCount, 6, ref xReturn);
                        }

                        foreach (var curveData in uathDataSet.Where((n) => n.ThresholdType.IsMcl()))
                        {
                            AddXml(GenerateXml(curveData, format), ref toneTestMclCount, 6, ref xReturn);
                        }
                        break;
                    case TestId.SpeechRecognition:
                        if (!(dataSet is SpeechRecognitionDataSet srtDataSet))
                            break;

                        // Only threshold-like and SDT curves are written, up to 12.
                        foreach (var curveData in srtDataSet.Where((n) => n.ThresholdType.IsLikeThreshold() || n.ThresholdType.IsSDT()))
                        {
                            AddXml(GenerateSrtXml(curveData, format), ref speechRecognitionCount, 12, ref xReturn);
                        }
                        break;
                    case TestId.WordRecognition:
                        if (!(dataSet is WordRecognitionDataSet wrDataSet))
                            break;

                        // Only the word recognition set seen last is kept; its MCL and UCL curves
                        // are written after the loop by AddSpeechUclAndMcl. Here only threshold
                        // and SDT curves are written, up to 12.
                        wordRecognitionDataSet = wrDataSet;
                        foreach (var curveData in wrDataSet.Where((n) => n.ThresholdType.IsThreshold() || n.ThresholdType.IsSDT()))
                        {
                            AddXml(GenerateWrXml(curveData, format), ref wordRecognitionCount, 12, ref xReturn);
                        }
                        break;
                    case TestId.ACT:
                        // A null format also fails this test, because a lifted comparison with
                        // null is false. ACT data is therefore written only for an explicit format
                        // of 502 or above.
                        if (!(format >= 502))
                        {
                            // Not supported
                            break;
                        }
                        if (!(dataSet is ActDataSet actDataSet))
                            break;

                        foreach (var curveData in actDataSet)
                        {
                            var actXml = GenerateActXml(curveData, format);
                            if (actXml != null)
                            {
                                suplimentaryXmls = suplimentaryXmls ?? new List<NoahAudXElement>();
                                suplimentaryXmls.Add(actXml);
                            }
                        }
                        break;
                    case TestId.TraditionalVRA:
                    case TestId.VROA:
                        if (!(dataSet is VROADataSet vroaDataSet))
                            break;

                        // VROA curves are written in ThresholdType order and count against the
                        // same limit of 18 as tone thresholds.
                        foreach (var curveData in vroaDataSet.OrderBy((n) => n.ThresholdType))
                        {
                            AddXml(GenerateXml(curveData, format), ref toneCount, 18, ref xReturn);
                        }
                        break;
                    case TestId.QuickSin:
                        // As with ACT, a null format skips QuickSIN output. The whole data set
                        // becomes one element, collected only when the set has entries.
                        if ((short?)format >= 502)
                        {
                            if (dataSet is QuickSinDataSet quickSinData)
                            {
                                NoahAudXElement? xml = GenerateQuickSinXml(quickSinData);
                                if (xml != null)
                                {
                                    suplimentaryXmls = suplimentaryXmls ?? new List<NoahAudXElement>();
                                    suplimentaryXmls.Add(xml);
                                }
                            }
                        }
                        break;
                }
            }

            if (wordRecognitionDataSet is not null)
                AddSpeechUclAndMcl(wordRecognitionDataSet, xReturn, format);

            AddToneNote(xReturn, session);

            // The supplementary block goes last and is added only when at least one ACT or
            // QuickSIN element was collected.
            if (GenerateSupplementary(suplimentaryXmls) is NoahAudXElement xSupp) xReturn.Add(xSupp);
            return xReturn;
        }

        /// <summary>
        /// Adds a ToneNotes element only when the session names a device. The serial number and
        /// calibration date are optional children, and a calibration date equal to
        /// DateTime.MinValue is treated like a missing one.
        /// </summary>
        static void AddToneNote(NoahAudXElement xElement, ISession session)
        {
            if (!string.IsNullOrEmpty(session.DeviceName))
            {
                var notes = new NoahAudXElement("ToneNotes");
                notes.Add(new NoahAudXElement("AudiometerMakeModel", session.DeviceName));
                if (!string.IsNullOrEmpty(session.DeviceSerial))
                    notes.Add(new NoahAudXElement("AudiometerSerialNumber", session.DeviceSerial));
                if (session.CalibrationDate is not null && session.CalibrationDate != DateTime.MinValue)
                    notes.Add(new NoahAudXElement("AudiometerLastCalibration", session.CalibrationDate));
                xElement.Add(notes);
            }
        }
        /// <summary>
        /// Writes the MCL curves and then the UCL curves of the set, at most 12 of each, directly
        /// into the root. Unlike AddXml, the counter advances for every matching curve, including
        /// empty ones for which GenerateWrXml returns null.
        /// </summary>
        static void AddSpeechUclAndMcl(WordRecognitionDataSet wrDataSet, NoahAudXElement xElement, short? format)
        {
            var measureCount = 0;
            foreach (var curveData in wrDataSet.Where(n => n.ThresholdType == ThresholdType.MCL))
            {
                if (measureCount++ < 12)
                {
                    xElement.Add(GenerateWrXml(curveData, format));
                }
            }
            measureCount = 0;
            foreach (var curveData in wrDataSet.Where(n => n.ThresholdType == ThresholdType.UCL))
            {
                if (measureCount++ < 12)
                {
                    xElement.Add(GenerateWrXml(curveData, format));
                }
            }
        }
        /// <summary>
        /// Shortens a list name to maxLength characters (16 by default) in stages, stopping as soon
        /// as it fits: drop everything up to and including the first slash, remove separator
        /// characters, remove lowercase vowels and y, then cut the end. For "Lists/NU-6 Ordered
        /// List A", dropping the prefix leaves "NU-6 Ordered List A" (19 characters). Removing the
        /// spaces gives "NU-6OrderedListA" (16), so later stages do nothing. Returns null for a
        /// null, empty or blank name.
        /// </summary>
        static string MakeWordListName(SpeechCurveData curveData, int maxLength = 16)
        {
            string name = curveData.ListName?.Trim();
            // Each character is removed in all its occurrences at once, so a single step can take
            // the name well below maxLength. The length is checked before each character is
            // removed, not after.
            void _remove(char[] toRemove)
            {
                foreach (var c in toRemove)
                {
                    if (name.Length <= maxLength)
                        break;

                    name = name.Replace(c.ToString(), string.Empty);
                }
            }

            if (string.IsNullOrEmpty(name))
                return null;

            if (name.Length > maxLength)
            {
                int _slash = name.IndexOf(@"/");
                if (_slash >= 0)
                    name = name.Substring(_slash + 1).Trim();
            }
            if (name.Length > maxLength)
            {
                _remove(new char[] { ' ', '&', '-', '_', '.', ',', '(', ')', });
            }
            if (name.Length > maxLength)
            {
                _remove(new char[] { 'a', 'e', 'o', 'i', 'u', 'y', });
            }
            // Last resort: keep only the first maxLength characters.
            if (name.Length > maxLength)
            {
                name = name.Substring(0, maxLength);
            }
            return name;
        }
        /// <summary>
        /// Writes a word recognition curve, or returns null for a curve without points.
        /// Discrimination curves (any type but UCL and MCL) keep at most 24 points; comfort-level
        /// curves keep only their first point. The element names chosen here are the same ones
        /// GetDataSet and ConvertToWrData read.
        /// </summary>
        static NoahAudXElement GenerateWrXml(SpeechCurveData curveData, short? format)
        {
            if (curveData.Count == 0) return null;

            NoahAudXElement root;
            int maxPoints;
            switch (curveData.ThresholdType)
            {
                default:
                    root = new NoahAudXElement("SpeechDiscriminationAudiogram");
                    maxPoints = 24;
                    break;
                case ThresholdType.UCL:
                    root = new NoahAudXElement("SpeechUncomfortableLevel");
                    maxPoints = 1;
                    break;
                case ThresholdType.MCL:
                    root = new NoahAudXElement("SpeechMostComfortableLevel");
                    maxPoints = 1;
                    break;
            }

            // The stimulus list type and the shortened list name are appended to the shared
            // conditions only when known.
            var xCondition = GenerateMeasurementConditionXml(curveData, format);
            if (curveData.WordListType != WordListType.Unknown)
            {
                xCondition.Add(new NoahAudXElement("StimulusAuxiliary", curveData.WordListType.ToXml()));
            }

            var wordListName = MakeWordListName(curveData);
            if (wordListName != null)
            {
                xCondition.Add(new NoahAudXElement(@"WordListName", wordListName));
            }
            root.Add(xCondition);
            
            int pointIndex = 0;
            foreach (SpeechDataPoint dataPoint in curveData)
            {
                // The counter is checked and then incremented, so points at position maxPoints and
                // beyond are skipped.
                if (pointIndex++ >= maxPoints) break;

                NoahAudXElement xPoint;
                switch (curveData.ThresholdType)
                {
                    default:
                        xPoint = new NoahAudXElement("SpeechDiscriminationPoints");
                        break;
                    case ThresholdType.UCL:
                        xPoint = new NoahAudXElement("SpeechUncomfortablePoint");
                        break;
                    case ThresholdType.MCL:
                        xPoint = new NoahAudXElement("SpeechMostComfortablePoint");
                        break;
                }

                xPoint.Add(new NoahAudXElement("StimulusLevel", dataPoint.Level.ToFractionString(1)));
                if (dataPoint.IsMasked)
                {
                    xPoint.Add(new NoahAudXElement("MaskingLevel", dataPoint.MaskingLevel.ToFractionString(1)));
                }
                // The score is the fixed score when set, otherwise the mean of the words' Weight
                // values times 100. A point with neither gets 0.00, so ScorePercent is always
                // present.
                if (dataPoint.FixedScore != null || dataPoint.Count > 0)
                {
                    xPoint.Add(new NoahAudXElement("ScorePercent", (dataPoint.FixedScore ?? dataPoint.Sum(n => n.Weight) / dataPoint.Count * 100).ToFractionString(2)));
                }
                else
                {
                    xPoint.Add(new NoahAudXElement("ScorePercent", @"0.00"));
                }
                // The word count prefers the fixed count and otherwise uses the number of scored
                // words; with neither, NumberOfWords is omitted.
                if (dataPoint.FixedWordCount != null)
                {
                    xPoint.Add(new NoahAudXElement("NumberOfWords", dataPoint.FixedWordCount));
                }
                else if (dataPoint.Count > 0)
                {
                    xPoint.Add(new NoahAudXElement("NumberOfWords", dataPoint.Count));
                }
                // Point status is written only for format 502 and above; a null format omits it.
                if ((short?)format >= 502)
                {
                    xPoint.Add(new NoahAudXElement("SpeechPointStatus", dataPoint.Status.ToXml()));
                }
                root.Add(xPoint);
            }
            return root;
        }

        /// <summary>
        /// Writes a speech reception curve, or null when it has no points. Every point is written;
        /// the limit of 12 applies to whole curves through AddXml. The threshold type is written as
        /// SDT for SDT-like types and SRT for all others.
        /// </summary>
        static NoahAudXElement GenerateSrtXml(SpeechCurveData curveData, short? format)
        {
            if (curveData.Count == 0) return null;

            var root = new NoahAudXElement(@"SpeechReceptionThresholdAudiogram");

            var xCondition = GenerateMeasurementConditionXml(curveData, format);
            if (curveData.WordListType != WordListType.Unknown)
            {
                xCondition.Add(new NoahAudXElement("StimulusAuxiliary", curveData.WordListType.ToXml()));
            }

            var wordListName = MakeWordListName(curveData);
            if (wordListName != null)
            {
                xCondition.Add(new NoahAudXElement(@"WordListName", wordListName));
            }
            xCondition.Add(new NoahAudXElement("SpeechThresholdType", curveData.ThresholdType.IsSDT() ? @"SDT" : @"SRT"));
            root.Add(xCondition);

            foreach (var dataPoint in curveData)
            {
                var xPoint = new NoahAudXElement(@"SpeechReceptionPoints");
                xPoint.Add(new NoahAudXElement("StimulusLevel", dataPoint.Level.ToFractionString(1)));
                if (dataPoint.IsMasked)
                {
                    xPoint.Add(new NoahAudXElement("MaskingLevel", dataPoint.MaskingLevel.ToFractionString(1)));
                }
                // A point whose status is not valid-like scores 0. Otherwise it uses the fixed
                // score, else the mean Weight of its words times 100. A point with no words scores
                // 0, which avoids dividing by zero.
                xPoint.Add(new NoahAudXElement("ScorePercent", (dataPoint.Status.IsLikeValid() ? dataPoint.FixedScore ?? (dataPoint.Count == 0 ? 0.0 : dataPoint.Sum(n => n.Weight) / dataPoint.Count * 100) : 0.0).ToFractionString(2)));
                if (dataPoint.FixedWordCount != null)
                {
                    xPoint.Add(new NoahAudXElement("NumberOfWords", dataPoint.FixedWordCount));
                }
                else if (curveData.Count > 0)
                {
                    xPoint.Add(new NoahAudXElement("NumberOfWords", dataPoint.Count));
                }
                if ((short?)format >= 502)
                {
                    xPoint.Add(new NoahAudXElement("SpeechPointStatus", dataPoint.Status.ToXml()));
                }
                root.Add(xPoint);
            }
            return root;
        }

        /// <summary>
        /// Builds the AudMeasurementConditions element shared by tone and speech curves, with
        /// masking fields depending on HaveMasked. For an unmasked curve, the masking children say
        /// no signal, no output and no weighting, and MaskingTransducerType is left out. For a
        /// masked curve without its own masking transducer, the stimulus transducer is used.
        /// Children are added in a fixed order, which sets their order in the output.
        /// </summary>
        static NoahAudXElement GenerateMeasurementConditionXml(IBaseAudiometryMaskedCurveData curveData, short? format)
        {
            var root = new NoahAudXElement("AudMeasurementConditions");

            var masked = curveData.HaveMasked;

            var stim = curveData.TransducerData?.Transducer;
            var masking = curveData.MaskingTransducerData?.Transducer;
            if (masked)
            {
                if (masking == null)
                {
                    masking = stim;
                }
            }
            else
            {
                masking = default(ITransducer);
            }
            // An undefined stimulus signal is written as warble.
            root.Add(new NoahAudXElement("StimulusSignalType", curveData.Signal == SignalType.Undefined ? SignalType.Warble.ToXml() : curveData.Signal.ToXml()));
            root.Add(new NoahAudXElement("MaskingSignalType", masked ? curveData.MaskingSignal.ToXml() : @"NoSignalApplied"));

            // Output names combine the transducer, the ear and the cached registry flag. The
            // masking ear is converted back from the curve's MaskingEarside, the reverse of
            // ToMaskingEarside in ReadMeasurementConditions.
            root.Add(new NoahAudXElement("StimulusSignalOutput", stim != null ? stim.ToXml(curveData.Earside, m_useACforIP.GetValueOrDefault()) : s_Unknown));
            root.Add(new NoahAudXElement("MaskingSignalOutput", masking != null ? masking.ToXml(curveData.Earside.FromMaskingEarside(curveData.MaskingEarside), m_useACforIP.GetValueOrDefault()) : masked ? s_Unknown : @"NoSignalOutput"));
            root.Add(new NoahAudXElement("StimulusdBWeighting", curveData.AudioMode.IsSPL() ? @"SPL" : @"HL"));
            // Masking weighting follows the stimulus AudioMode, since the curve holds only one
            // mode.
            root.Add(new NoahAudXElement("MaskingdBWeighting", masked ? curveData.AudioMode.IsSPL() ? @"SPL" : @"HL" : @"NodBWeighting"));
            // StimulusPresentationType is written only for pulsed stimuli; otherwise the element
            // is absent.
            if (curveData.IsPulsed)
            {
                root.Add(new NoahAudXElement("StimulusPresentationType", @"PulsedPresentation"));
            }
            root.Add(new NoahAudXElement("StimulusTransducerType", stim != null ? stim.ToXml(format) : s_Unknown));
            if (masked)
            {
                root.Add(new NoahAudXElement("MaskingTransducerType", masking != null ? masking.ToXml(format) : masked ? s_Unknown : @"NoTransducerType"));
            }
            // The description is the transducer's LocalName cut to at most 16 characters.
            if (stim is not null) root.Add(new NoahAudXElement("TransducerDescription", stim.LocalName.Length <= 16 ? stim.LocalName : stim.LocalName.Substring(0, 16)));
            root.Add(new NoahAudXElement("HearingInstrument_1_Condition", curveData.IsAided ? @"Aided1" : @"UnAided"));
            return root;
        }

        /// <summary>
        /// Writes a tone, UCL or MCL curve with at most 24 points, or null when the curve has no
        /// points. Types other than UCL and MCL, NotThreshold included, become a
        /// ToneThresholdAudiogram.
        /// </summary>
        private static NoahAudXElement GenerateXml(AudiometryCurveData curveData, short? format)
        {
            if (curveData.Count == 0) return null;

            NoahAudXElement root;
            switch(curveData.ThresholdType)
            {
                default:
                    root = new NoahAudXElement("ToneThresholdAudiogram");
                    break;
                case ThresholdType.UCL:
                    root = new NoahAudXElement("UncomfortableLevel");
                    break;
                case ThresholdType.MCL:
                    root = new NoahAudXElement("MostComfortableLevel");
                    break;
            }
            root.Add(GenerateMeasurementConditionXml(curveData, format));

            int pointIndex = 0;
            foreach (var dataPoint in curveData)
            {
                if (pointIndex++ >= 24) break;

                var xTonePoint = new NoahAudXElement("TonePoints");
                // For format 502 and above, a point carrying both a masked and an unmasked value
                // is split the way ConvertToneAudiogram reads it. The unmasked level and status go
                // on the outer element; the masked level, masking level and status go into
                // AdditionalMaskingPoint. An unset unmasked status is written as valid.
                if ((short?)format >= 502 && dataPoint.IsMasked && dataPoint.HaveUnmasked)
                {
                    var xAdditionalMasking = new NoahAudXElement("AdditionalMaskingPoint");
                    xAdditionalMasking.Add(new NoahAudXElement("AdditionalStimulusLevel", dataPoint.Level.ToFractionString(1)));
                    xAdditionalMasking.Add(new NoahAudXElement("AdditionalMaskingLevel", dataPoint.MaskingLevel.ToFractionString(1)));
                    xAdditionalMasking.Add(new NoahAudXElement(new NoahAudXElement("AdditionalMaskingPointStatus", dataPoint.Status.ToXml())));
                    xTonePoint.Add(new NoahAudXElement("StimulusFrequency", dataPoint.Frequency));
                    xTonePoint.Add(new NoahAudXElement("StimulusLevel", dataPoint.UnmaskedLevel.ToFractionString(1)));
                    xTonePoint.Add(new NoahAudXElement("TonePointStatus", dataPoint.UnmaskedStatus?.ToXml() ?? AudStatus.Valid.ToXml()));

                    xTonePoint.Add(xAdditionalMasking);
                }
                else
                {
                    // Otherwise only the point's main values are written, so on older formats an
                    // unmasked value is not written. A masked point gets a MaskingFrequency equal
                    // to its stimulus frequency.
                    xTonePoint.Add(new NoahAudXElement("StimulusFrequency", dataPoint.Frequency));
                    xTonePoint.Add(new NoahAudXElement("StimulusLevel", dataPoint.Level.ToFractionString(1)));
                    if (dataPoint.IsMasked)
                    {
                        xTonePoint.Add(new NoahAudXElement("MaskingFrequency", dataPoint.Frequency));
                        xTonePoint.Add(new NoahAudXElement("MaskingLevel", dataPoint.MaskingLevel.ToFractionString(1)));
                    }
                    xTonePoint.Add(new NoahAudXElement("TonePointStatus", dataPoint.Status.ToXml()));
                }

                root.Add(xTonePoint);
            }

            return root;
        }

        /// <summary>
        /// Wraps the collected elements, in collection order, in a SupplementaryData block headed
        /// by an Information element with Version 1. Returns null when there are none.
        /// </summary>
        private static NoahAudXElement? GenerateSupplementary(IList<NoahAudXElement>? xmls)
        {
            if (xmls == null || xmls.Count == 0)
            {
                return null;
            }

            var root = new NoahAudXElement("SupplementaryData");
            var info = new NoahAudXElement("Information");
            info.SetAttributeValue(@"Version", 1);
            root.Add(info);
            foreach (var xml in xmls)
            {
                root.Add(xml);
            }
            return root;
        }

        /// <summary>
        /// Returns an ACT element holding only NCL, or null when the curve or its NCL is missing;
        /// GenerateXml then adds nothing for it.
        /// </summary>
        private static NoahAudXElement? GenerateActXml(ActCurveData? actCurveData, short? format)
        {
            if (actCurveData?.NCL == null)
            {
                return null;
            }

            var xAct = new NoahAudXElement("ACT");
            xAct.SetAttributeValue(@"Version", 1);
            var xNCL = new NoahAudXElement(@"NCL", actCurveData.NCL.Value);
            xAct.Add(xNCL);
            return xAct;
        }

        /// <summary>
        /// Writes one Score element per QuickSIN entry inside a single QuickSIN element with
        /// Version and Format attributes, or returns null for a null or empty set. Levels and SNR
        /// loss are formatted with no decimals. The second signal level appears only for a binaural
        /// ear that has one, and Aided only when true.
        /// </summary>
        private static NoahAudXElement? GenerateQuickSinXml(QuickSinDataSet? qsDataSet)
        {
            if (qsDataSet == null || !qsDataSet.Any())
            {
                return null;
            }

            var xQuickSin = new NoahAudXElement("QuickSIN");
            xQuickSin.SetAttributeValue(@"Version", 1);
            xQuickSin.SetAttributeValue(@"Format", @"SelviTix");

            foreach (var data in qsDataSet)
            {
                var xScore = new NoahAudXElement(@"Score");
                xScore.Add(new NoahAudXElement("Earside", data.Earside.ToString()));
                xScore.Add(new NoahAudXElement("ListType", data.Type.ToString()));
                xScore.Add(new NoahAudXElement("SignalLevel", data.Level.ToFractionString(0)));
                if (data.Earside.IsBinaural() && data.Level2.HasValue)
                {
                    xScore.Add(new NoahAudXElement("SignalLevel2", data.Level2.Value.ToFractionString(0)));
                }
                xScore.Add(new NoahAudXElement("SNRLoss", data.SnrLoss.ToFractionString(0)));
                xScore.Add(new NoahAudXElement("Severity", data.Severity.ToString()));
                if (data.IsAided)
                {
                    xScore.Add(new NoahAudXElement(@"Aided", true));
                }
                xQuickSin.Add(xScore);
            }
            return xQuickSin;
        }
        #endregion
        #region AudXmlExtensions
        /// <summary>
        /// Adds and counts an element only when it is not null, so empty curves do not use up the
        /// limit. Once count reaches max, further elements are counted but not added; with max 6,
        /// for example, the seventh UCL curve is dropped.
        /// </summary>
        static void AddXml(NoahAudXElement xml, ref int count, int max, ref NoahAudXElement xReturn)
        {
            if (xml != null)
            {
                if (count++ < max)
                {
                    xReturn.Add(xml);
                }
            }
        }
        #endregion
    }
}
