/*
 * Converts hearing instrument test measurements between an XML element tree and in-memory data
 * sets, in both directions. On reading, GetDataSet picks the first HearingInstrumentTest child,
 * and GetHitDataSet sends each child element, by local name, to a matching ConvertTo method. Each
 * non-empty result is grouped into one HitDataSet per TestId. On writing, GenerateXml(ISession)
 * builds a root element with one HearingInstrumentTest child. For each test in a fixed order, it
 * calls the GenerateXml overload for that curve type, which writes a conditions block and a capped
 * list of points. On reading, the value -32767 marks a missing value and causes points, or whole
 * curves, to be dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Common.Data.Hit.AttackRelease;
using Common.Data.Hit.BatteryCurrent;
using Common.Data.Hit.Common;
using Common.Data.Hit.EquivInputNoise;
using Common.Data.Hit.HarmonicDistortion;
using Common.Data.Hit.InputOutput;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.Hit.Tests;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;

namespace NoahData
{
    /// <summary>
    /// Every member is static, and the ToXml, ToIoXml and ToBatteryXml helpers are extension
    /// methods on ProbePoint and HitDataConditions, so the class has to be a static, non-nested
    /// class.
    /// </summary>
    static class HitDataSetConverter
    {
        /// <summary>
        /// Written as the battery type, and as the battery pill type when no pill name is known.
        /// </summary>
        const string s_Undefined = "Undefined";
        const string s_User1 = "User1";
        /// <summary>
        /// Element name of the conditions block, used both when reading each curve's conditions and
        /// when writing them back.
        /// </summary>
        const string s_MeasurementConditions = "MeasurementConditions";

        /// <summary>
        /// Sentinel compared against parsed numbers; a point holding it is skipped, and for
        /// attack/release curves the whole curve is rejected.
        /// </summary>
        const int NoahUndefined = -32767;

        /// <summary>
        /// Only the first HearingInstrumentTest child is used, and non-element nodes are ignored;
        /// when no such child exists the result is null rather than an empty sequence, so callers
        /// must handle null.
        /// </summary>
        public static IEnumerable<IDataSet> GetDataSet(XElement xElement)
        {
            foreach (XNode node in xElement.Nodes())
            {
                if ((node is XElement elm) && (elm.Name.LocalName == "HearingInstrumentTest"))
                {
                    return GetHitDataSet(elm);
                }
            }

            return null;
        }

        static IEnumerable<IDataSet> GetHitDataSet(XElement xElement)
        {
            var retVal = new List<IDataSet>();
            // Looks up the set for testId with a linear search and creates it on first use, so
            // several elements of the same test (for example two FullOnGain curves) end up in one
            // set, and the list order follows the first appearance of each test in the XML.
            void _AddData(TestId testId, IHitCurveData data)
            {
                var set = retVal.FirstOrDefault(@as => @as.TestId == testId) as HitDataSet<IHitCurveData>;
                if (set == null)
                {
                    set = new HitDataSet<IHitCurveData>(testId);
                    retVal.Add(set);
                }
                set.Add(data);
            }

            foreach (XNode node in xElement.Nodes())
            {
                if (node is XElement xNode)
                {
                    // Element names not listed here are ignored without error.
                    switch (xNode.Name.LocalName)
                    {
                        case "SaturationResponse":
                        {
                            var data = ConvertToHitCurveData(xNode);
                            // The converters return null when no point is valid, so only curves
                            // with at least one point reach a data set.
                            if ((data?.Points?.Length ?? 0) > 0)
                                _AddData(TestId.Ospl90, data);
                            break;
                        }

                        case "FullOnGain":
                        {
                            var data = ConvertToHitCurveData(xNode);
                            if ((data?.Points?.Length ?? 0) > 0)
                                _AddData(TestId.FullOnGain, data);
                            break;
                        }

                        case "FrequencyResponse":
                        {
                            var data = ConvertToHitCurveData(xNode);
                            if ((data?.Points?.Length ?? 0) > 0)
                                _AddData(TestId.FrequencyResponse, data);
                            break;
                        }

                        case "BatteryMeasurement":
                        {
                            var data = ConvertToBatteryCurrentCurveData(xNode);
                            if ((data?.Points?.Length ?? 0) > 0)
                                _AddData(TestId.BatteryCurrent, data);
                            break;
                        }

                        case "SecondThirdHarmonicDistortion":
                        {
                            // The harmonic converter yields one curve per test frequency, and each
                            // curve with points is added to the same HarmonicDistortion set.
                            var data = ConvertToHarmonicDistortionCurveData(xNode);
                            if (data != null)
                            {
                                foreach (var hitData in data)
                                {
                                    if ((hitData?.Points?.Length ?? 0) > 0)
                                        _AddData(TestId.HarmonicDistortion, hitData);
                                }
                            }

                            break;
                        }

                        case "EquivalentInputNoiseMeasurement":
                        {
                            var data = ConvertToEquivInputNoiseCurveData(xNode);
                            if ((data?.Points?.Length ?? 0) > 0)
                                _AddData(TestId.EquivalentInputNoise, data);
                            break;
                        }

                        case "InputOutput":
                        {
                            var data = ConvertToInputOutputCurveData(xNode);
                            if ((data?.Points?.Length ?? 0) > 0)
                                _AddData(TestId.InputOutput, data);

                            break;
                        }

                        case "AttackRecoverCurve":
                        {
                            var data = ConvertToAttackReleaseCurveData(xNode);
                            // Attack/release curves keep their samples in AttackPoints rather than
                            // Points, so the emptiness check looks there.
                            if ((data?.AttackPoints?.Count ?? 0) > 0)
                                _AddData(TestId.AttackRelease, data);

                            break;
                        }

                        case "InductionCoil":
                        {
                            // Induction coil curves use the same frequency/input/output parser as
                            // the saturation, full-on gain and frequency response curves.
                            var data = ConvertToHitCurveData(xNode);

                            if ((data?.Points?.Length ?? 0) > 0)
                                _AddData(TestId.InductionCoil, data);

                            break;
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Parses the conditions once and clones them for every Point, so each curve can carry its
        /// own Frequency and Level without changing the others. For a Point with Frequency 500 and
        /// Fx1, Fx2 and Fx3 present, the curve gets probe points at 500, 1000 and 1500 with input 0
        /// and the Fx value as output.
        /// </summary>
        static IList<HarmonicDistortionCurveData> ConvertToHarmonicDistortionCurveData(XElement xNode)
        {
            var conditions = ConvertToCurveDataConditions(xNode.NoahHitElement(s_MeasurementConditions));
            var retVal = new List<HarmonicDistortionCurveData>();
            foreach (XElement elm in xNode.NoahHitElements("Point"))
            {
                int freq = TypeConverter.Convert<int>(elm.NoahHitElement("Frequency"), 0);
                double lvl = TypeConverter.Convert<double>(elm.NoahHitElement("Input"), 0);
                // A point whose frequency is the sentinel produces no curve at all.
                if (freq != NoahUndefined)
                {
                    var hitData = new HarmonicDistortionCurveData { Conditions = (HitDataConditions)conditions.Clone() };
                    hitData.Frequency = freq;
                    hitData.Level = lvl;
                    hitData.Conditions.Frequency = freq;
                    hitData.Conditions.Level = lvl;
                    var points = new List<ProbePoint>();
                    XElement fx1Node = elm.NoahHitElement("Fx1");
                    if (fx1Node != null)
                    {
                        points.Add(new ProbePoint((int)freq, 0, TypeConverter.Convert<double>(fx1Node, 0)));
                    }

                    XElement fx2Node = elm.NoahHitElement("Fx2");
                    if (fx2Node != null)
                    {
                        points.Add(new ProbePoint((int)freq * 2, 0, TypeConverter.Convert<double>(fx2Node, 0)));
                    }

                    XElement fx3Node = elm.NoahHitElement("Fx3");
                    if (fx3Node != null)
                    {
                        points.Add(new ProbePoint((int)freq * 3, 0, TypeConverter.Convert<double>(fx3Node, 0)));
                    }

                    // When none of Fx1 to Fx3 is present, Points stays as constructed, and
                    // GetHitDataSet then keeps the curve only if that leaves a non-empty array.
                    if (points.Any())
                        hitData.Points = points.ToArray();

                    // ThirdHD is stored as Thd and written back under the same name by the list
                    // writer.
                    hitData.Thd = TypeConverter.Convert<double>(elm.NoahHitElement("ThirdHD"), 0);
                    retVal.Add(hitData);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns null if LevelStep, either Resolution, or either Result equals the sentinel.
        /// Sample times are built from the resolution: with Resolution 2 and Outputs 60, -32767,
        /// 58, the points are (0, 60) and (2, 58), because skipped samples do not advance the time.
        /// </summary>
        static AttackReleaseCurveData? ConvertToAttackReleaseCurveData(XElement xNode)
        {
            double stepLevel = TypeConverter.Convert<double>(xNode.NoahHitElement("LevelStep"), 0);
            if (stepLevel == NoahUndefined)
                return null;

            var attackReleaseCurveData = new AttackReleaseCurveData { Conditions = ConvertToCurveDataConditions(xNode.NoahHitElement(s_MeasurementConditions)), LevelStep = stepLevel };
            XElement elementAttackCurveData = xNode.NoahHitElement("AttackCurve");

            double res = TypeConverter.Convert<double>(elementAttackCurveData.NoahHitElement("Resolution"), 0);
            if (res == NoahUndefined)
                return null;

            double ms = 0;
            foreach (XElement elm in elementAttackCurveData.NoahHitElement("Curve").NoahHitElements("Output"))
            {
                int level = TypeConverter.Convert<int>(elm, 0);
                if (level != NoahUndefined)
                {
                    attackReleaseCurveData.AttackPoints.Add(new AttackReleasePoint(ms, (double)level));
                    ms += res;
                }
            }
            attackReleaseCurveData.AttackTime = TypeConverter.Convert<int>(elementAttackCurveData.NoahHitElement("Result"), 0);
            // PreDelay falls back to 0 when CheckDefault yields null.
            attackReleaseCurveData.AttackStartTime = TypeConverter.CheckDefault(TypeConverter.Convert<int>(elementAttackCurveData.NoahHitElement("PreDelay"), 0)) ?? 0;
            // Result is checked only after the attack points are collected, but a sentinel here
            // still discards the whole curve.
            if (attackReleaseCurveData.AttackTime == NoahUndefined)
                return null;

            var elementReleaseCurveData = xNode.NoahHitElement("ReleaseCurve");

            res = TypeConverter.Convert<double>(elementReleaseCurveData.NoahHitElement("Resolution"), 0);
            if (res == NoahUndefined)
                return null;

            ms = 0;
            foreach (XElement elm in elementReleaseCurveData.NoahHitElement("Curve").NoahHitElements("Output"))
            {
                int level = TypeConverter.Convert<int>(elm, 0);
                if (level != NoahUndefined)
                {
                    attackReleaseCurveData.ReleasePoints.Add(new AttackReleasePoint(ms, (double)level));

                    ms += res;
                }
            }
            attackReleaseCurveData.ReleaseTime = TypeConverter.Convert<int>(elementReleaseCurveData.NoahHitElement("Result"), 0);
            attackReleaseCurveData.ReleaseStartTime = TypeConverter.CheckDefault(TypeConverter.Convert<int>(elementReleaseCurveData.NoahHitElement("PreDelay"), 0)) ?? 0;
            if (attackReleaseCurveData.ReleaseTime == NoahUndefined)
                return null;

            return attackReleaseCurveData;
        }

        /// <summary>
        /// The frequency is read from the new object after its Conditions are assigned, and every
        /// point reuses it. A point needs both Input and Output to be defined, and the list is
        /// created lazily, so null is returned when no point qualifies.
        /// </summary>
        static InputOutputCurveData? ConvertToInputOutputCurveData(XElement xNode)
        {
            var retVal = new InputOutputCurveData() { Conditions = ConvertToCurveDataConditions(xNode.NoahHitElement(s_MeasurementConditions)) };
            int frequency = retVal.Frequency;
            List<ProbePoint> points = null;
            foreach (XElement elm in xNode.NoahHitElements("Point"))
            {
                double input = TypeConverter.Convert<double>(elm.NoahHitElement("Input"), 0);
                double output = TypeConverter.Convert<double>(elm.NoahHitElement("Output"), 0);
                if ((input != NoahUndefined) && (output != NoahUndefined))
                {
                    var point = new ProbePoint(frequency, input, output);
                    if (points == null)
                        points = new List<ProbePoint>();

                    points.Add(point);
                }
            }

            if (points == null)
                return null;

            retVal.Points = points.ToArray();
            return retVal;
        }

        /// <summary>
        /// Only Frequency has to be defined here; Input and Output fall back to 0 through
        /// CheckDefault. The list is created lazily, so null is returned when no point has a
        /// frequency, and EquivNoise is read only when points exist.
        /// </summary>
        static EquivInputNoiseCurveData? ConvertToEquivInputNoiseCurveData(XElement xNode)
        {
            var retVal = new EquivInputNoiseCurveData() { Conditions = ConvertToCurveDataConditions(xNode.NoahHitElement(s_MeasurementConditions)) };

            List<ProbePoint> points = null;
            foreach (var elm in xNode.NoahHitElements("Point"))
            {
                var freq = TypeConverter.Convert<int>(elm.NoahHitElement("Frequency"), 0);
                if (freq != NoahUndefined)
                {
                    var input = TypeConverter.CheckDefault(TypeConverter.Convert<double>(elm.NoahHitElement("Input"), 0)) ?? 0;
                    var output = TypeConverter.CheckDefault(TypeConverter.Convert<double>(elm.NoahHitElement("Output"), 0)) ?? 0;
                    var point = new ProbePoint(freq, input, output);
                    if (points == null)
                        points = new List<ProbePoint>();

                    points.Add(point);
                }
            }

            if (points == null)
                return null;

            retVal.Points = points.ToArray();
            retVal.EquivNoise = TypeConverter.Convert<double>(xNode.NoahHitElement("EquivalentRootMeanSquare"), 0);
            return retVal;
        }

        /// <summary>
        /// Battery curves take their conditions from the BatteryConditions element and their points
        /// from BatteryCurve elements. Current is divided by 100 on reading and multiplied by 100
        /// in ToBatteryXml: Current 125 becomes output 1.25 and is written back as 125 scaled by
        /// the two-digit fraction formatter.
        /// </summary>
        static BatteryCurrentCurveData? ConvertToBatteryCurrentCurveData(XElement xNode)
        {
            var retVal = new BatteryCurrentCurveData { Conditions = ConvertToCurveDataConditions(xNode.NoahHitElement("BatteryConditions")) };

            List<ProbePoint>? points = null;
            foreach (XElement elm in xNode.NoahHitElements("BatteryCurve"))
            {
                int freq = TypeConverter.Convert<int>(elm.NoahHitElement("Frequency"), 0);
                double mA = TypeConverter.Convert<double>(elm.NoahHitElement("Current"), 0);
                if (freq != NoahUndefined && mA != NoahUndefined)
                {
                    var point = new ProbePoint(freq, 0, mA / 100);
                    if (points == null)
                        points = new List<ProbePoint>();

                    points.Add(point);
                }
            }

            if (points == null)
                return null;

            retVal.Points = points.ToArray();
            return retVal;
        }

        /// <summary>
        /// Frequency must be above zero, which also rejects the negative sentinel, and Output must
        /// be defined; Input falls back to 0 through CheckDefault. Null is returned when no point
        /// qualifies.
        /// </summary>
        static HitProbeCurveData? ConvertToHitCurveData(XElement xNode)
        {
            var retVal = new HitProbeCurveData { Conditions = ConvertToCurveDataConditions(xNode.NoahHitElement(s_MeasurementConditions)) };

            List<ProbePoint>? points = null;
            foreach (var elm in xNode.NoahHitElements("Point"))
            {
                int freq = TypeConverter.Convert<int>(elm.NoahHitElement("Frequency"), 0);
                double inputLevel = TypeConverter.CheckDefault(TypeConverter.Convert<double>(elm.NoahHitElement("Input"), 0)) ?? 0;
                double outputLevel = TypeConverter.Convert<double>(elm.NoahHitElement("Output"), 0);
                if (freq > 0 && outputLevel != NoahUndefined)
                {
                    var point = new ProbePoint(freq, inputLevel, outputLevel);
                    if (points == null)
                        points = new List<ProbePoint>();

                    points.Add(point);
                }
            }

            if (points == null)
                return null;

            retVal.Points = points.ToArray();
            return retVal;
        }

        /// <summary>
        /// Signal type and output are always set. Level and Frequency come from CheckDefault and
        /// may end up null, which later decides whether SignalLevel and SignalFrequency are
        /// written.
        /// </summary>
        static HitDataConditions ConvertToCurveDataConditions(XElement noahElement)
        {
            var conditions = new HitDataConditions()
            {
                SignalType = TypeConverter.ToSignalHit(noahElement.NoahHitElement("SignalType")),
                OutputType = TypeConverter.ToOutputHit(noahElement.NoahHitElement("SignalOutput")),
            };

            conditions.Level = TypeConverter.CheckDefault(TypeConverter.Convert<int>(noahElement.NoahHitElement("SignalLevel"), 0));
            conditions.Frequency = TypeConverter.CheckDefault(TypeConverter.Convert<int>(noahElement.NoahHitElement("SignalFrequency"), 0));

            return conditions;
        }

        /// <summary>
        /// Tests are appended in the fixed order of the calls below, whatever the order of the data
        /// sets in the session, under a single HearingInstrumentTest child of the versioned root.
        /// </summary>
        public static NoahHitXElement GenerateXml(ISession session)
        {
            var retVal = new NoahHitXElement("HIMSAHitStandard");
            retVal.SetAttributeValue("Version", ModuleId.Hit.ToNoahFormat(false));

            var hitXml = new NoahHitXElement("HearingInstrumentTest");
            retVal.Add(hitXml);

            // Uses the first data set with the given TestId and writes only its entries of type
            // CurveDataT, at most max of them (default 2). The count rises only when generate
            // returns an element, so a curve without points does not use up a slot: with three
            // curves whose first has null Points, the second and third are written.
            void _GenerateXml<CurveDataT>(TestId testId, Func<CurveDataT, TestId, NoahHitXElement> generate, int max = 2)
            {
                var set = session.FirstOrDefault(ds => ds.TestId == testId) as HitDataSet<IHitCurveData>;
                if (set == null)
                    return;

                int count = 0;
                foreach (IHitCurveData data in set)
                {
                    if (data is CurveDataT curveData)
                    {
                        var xml = generate(curveData, testId);
                        if (xml != null)
                        {
                            hitXml.Add(xml);
                            if (++count >= max)
                                return;
                        }
                    }
                }
            }

            // Collects every curve of the requested type and writes them as one element. This
            // reverses the reader, which splits one harmonic distortion element into one curve per
            // frequency.
            void _GenerateListXml<CurveDataT>(TestId testId, Func<IList<CurveDataT>, TestId, NoahHitXElement> generate)
            {
                var set = session.FirstOrDefault(ds => ds.TestId == testId) as HitDataSet<IHitCurveData>;
                if (set == null)
                    return;

                var curves = new List<CurveDataT>();
                foreach (IHitCurveData data in set)
                {
                    if (data is CurveDataT curveData)
                        curves.Add(curveData);
                }

                var xml = generate(curves, testId);
                if (xml != null)
                    hitXml.Add(xml);
            }

            // Each lambda binds to the GenerateXml overload that matches the static type of d or
            // l.
            _GenerateXml<HitProbeCurveData>(TestId.Ospl90, (d, t) => GenerateXml(d, t));
            _GenerateXml<HitProbeCurveData>(TestId.FullOnGain, (d, t) => GenerateXml(d, t));
            _GenerateXml<HitProbeCurveData>(TestId.FrequencyResponse, (d, t) => GenerateXml(d, t));
            _GenerateXml<BatteryCurrentCurveData>(TestId.BatteryCurrent, (d, t) => GenerateXml(d, t));
            _GenerateListXml<HarmonicDistortionCurveData>(TestId.HarmonicDistortion, (l, t) => GenerateXml(l, t));
            _GenerateXml<EquivInputNoiseCurveData>(TestId.EquivalentInputNoise, (d, t) => GenerateXml(d, t));
            _GenerateXml<InputOutputCurveData>(TestId.InputOutput, (d, t) => GenerateXml(d, t));
            _GenerateXml<AttackReleaseCurveData>(TestId.AttackRelease, (d, t) => GenerateXml(d, t));
            _GenerateXml<HitProbeCurveData>(TestId.InductionCoil, (d, t) => GenerateXml(d, t));

            return retVal;
        }

        /// <summary>
        /// Returns null when there are no points, and writes at most 169 points; for example, 200
        /// points are cut to the first 169.
        /// </summary>
        static NoahHitXElement? GenerateXml(HitProbeCurveData hitCurveData, TestId testId)
        {
            if (hitCurveData.Points == null) return null;

            var retVal = new NoahHitXElement(testId.ToElmentName());
            retVal.Add(hitCurveData.Conditions.ToXml(testId));
            int max = hitCurveData.Points.Length < 169 ? hitCurveData.Points.Length : 169;
            for (int i = 0; i < max; ++i)
                retVal.Add(hitCurveData.Points[i].ToXml());

            return retVal;
        }

        /// <summary>
        /// Writes frequency, input and output in the same element names that ConvertToHitCurveData
        /// reads, with input and output formatted through ToFractionString(1).
        /// </summary>
        static NoahHitXElement ToXml(this ProbePoint probePoint)
        {
            var point = new NoahHitXElement("Point");
            point.Add(new NoahHitXElement("Frequency", probePoint.Frequency));
            point.Add(new NoahHitXElement("Input", probePoint.Input.ToFractionString(1)));
            point.Add(new NoahHitXElement("Output", probePoint.Output.ToFractionString(1)));
            return point;
        }

        /// <summary>
        /// LevelStep is always written as 35 through DoubleToString, not taken from the curve's
        /// LevelStep. Only output values are written, each curve capped at 256 samples, and their
        /// times are implied by Resolution. Result, Resolution and PreDelay are cast to int, so
        /// fractional parts are truncated.
        /// </summary>
        static NoahHitXElement? GenerateXml(AttackReleaseCurveData hitDataCurve, TestId testId)
        {
            if (hitDataCurve.AttackPoints == null) return null;

            var retVal = new NoahHitXElement(testId.ToElmentName());
            retVal.Add(ToXml(hitDataCurve.Conditions, testId));
            var level = TypeConverter.DoubleToString(35, 1);
            retVal.Add(new NoahHitXElement("LevelStep", level));

            NoahHitXElement outputsNode;

            NoahHitXElement curveNode;

            int i = 0;

            curveNode = new NoahHitXElement("AttackCurve");
            retVal.Add(curveNode);

            outputsNode = new NoahHitXElement("Curve");
            curveNode.Add(outputsNode);
            foreach (var point in hitDataCurve.AttackPoints)
            {
                outputsNode.Add(new NoahHitXElement("Output", point.Output.ToFractionString(1)));
                // The increment happens after the add, so the loop stops right after the 256th
                // Output element.
                if (++i >= 256)
                    break;
            }

            curveNode.Add(new NoahHitXElement("Result", (int)hitDataCurve.AttackTime));
            curveNode.Add(new NoahHitXElement("Resolution", (int)hitDataCurve.AttackResolution));
            curveNode.Add(new NoahHitXElement("PreDelay", (int)hitDataCurve.AttackStartTime));

            curveNode = new NoahHitXElement("ReleaseCurve");
            retVal.Add(curveNode);

            outputsNode = new NoahHitXElement("Curve");
            curveNode.Add(outputsNode);
            // The counter is reset so that the release curve gets its own limit of 256 samples.
            i = 0;
            foreach (var point in hitDataCurve.ReleasePoints)
            {
                outputsNode.Add(new NoahHitXElement("Output", point.Output.ToFractionString(1)));
                if (++i >= 256)
                    break;
            }

            curveNode.Add(new NoahHitXElement("Result", (int)hitDataCurve.ReleaseTime));
            curveNode.Add(new NoahHitXElement("Resolution", (int)hitDataCurve.ReleaseResolution));
            curveNode.Add(new NoahHitXElement("PreDelay", (int)hitDataCurve.ReleaseStartTime));

            return retVal;
        }

        /// <summary>
        /// Returns null when there are no points and writes at most 61 of them. Points carry no
        /// frequency; on reading, the single frequency comes back from the conditions.
        /// </summary>
        static NoahHitXElement? GenerateXml(InputOutputCurveData inputOutputCurveData, TestId testId)
        {
            if (inputOutputCurveData.Points == null) return null;

            var retVal = new NoahHitXElement(testId.ToElmentName());
            retVal.Add(inputOutputCurveData.Conditions.ToXml(testId));

            int max = inputOutputCurveData.Points.Length < 61 ? inputOutputCurveData.Points.Length : 61;
            for (int i = 0; i < max; ++i)
                retVal.Add(inputOutputCurveData.Points[i].ToIoXml());

            return retVal;
        }

        /// <summary>
        /// Writes only Input and Output, matching the elements that ConvertToInputOutputCurveData
        /// reads.
        /// </summary>
        static NoahHitXElement ToIoXml(this ProbePoint probePoint)
        {
            var point = new NoahHitXElement("Point");
            point.Add(new NoahHitXElement("Input", probePoint.Input.ToFractionString(1)));
            point.Add(new NoahHitXElement("Output", probePoint.Output.ToFractionString(1)));
            return point;
        }

        /// <summary>
        /// Returns null when there are no points and writes at most 169 of them, followed by the
        /// EquivalentRootMeanSquare element that the reader takes as EquivNoise.
        /// </summary>
        static NoahHitXElement? GenerateXml(EquivInputNoiseCurveData eqInputNoiseCurveData, TestId testId)
        {
            if (eqInputNoiseCurveData.Points == null) return null;

            var retVal = new NoahHitXElement(testId.ToElmentName());
            retVal.Add(eqInputNoiseCurveData.Conditions.ToXml(testId));

            int max = eqInputNoiseCurveData.Points.Length < 169 ? eqInputNoiseCurveData.Points.Length : 169;
            for (int i = 0; i < max; ++i)
                retVal.Add(eqInputNoiseCurveData.Points[i].ToXml());

            retVal.Add(new NoahHitXElement("EquivalentRootMeanSquare", eqInputNoiseCurveData.EquivNoise.ToFractionString(1)));

            return retVal;
        }

        /// <summary>
        /// Returns null unless at least one curve has points. The shared conditions come from the
        /// first curve in the list, and curves with null Points are skipped while writing.
        /// </summary>
        static NoahHitXElement? GenerateXml(IList<HarmonicDistortionCurveData> hitCurves, TestId testId)
        {
            if (hitCurves == null || !hitCurves.Any(c => c?.Points != null)) return null;

            var retVal = new NoahHitXElement(testId.ToElmentName());

            // Cloning keeps the stored curve intact while Frequency and Level are cleared, so the
            // shared conditions block omits them and each Point carries its own frequency and
            // input level instead.
            var conditions = (HitDataConditions)((BaseHitCurveData)hitCurves.First()).Conditions.Clone();

            conditions.Frequency = null;
            conditions.Level = null;
            retVal.Add(conditions.ToXml(testId));

            const double defaultLevel = 70;

            foreach (HarmonicDistortionCurveData c in hitCurves)
            {
                if (c == null || c.Points == null) continue;

                var noahPoint = new NoahHitXElement("Point");
                retVal.Add(noahPoint);
                noahPoint.Add(new NoahHitXElement("Frequency", c.Frequency));
                // When a curve has no level, 70 is written as its input.
                noahPoint.Add(new NoahHitXElement("Input", (c.Conditions.Level ?? defaultLevel).ToFractionString(1)));

                // Fx1, Fx2 and Fx3 are found at one, two and three times the test frequency, as
                // the reader builds them. A missing one is not written.
                for (int harmonic = 1; harmonic <= 3; harmonic++)
                {
                    // Matching needs an exact integer frequency equal to the test frequency times
                    // the harmonic, and only the first match is used.
                    var fx = c.Points.Where(p => p.Frequency == c.Frequency * harmonic).Select(p => p.Output.ToFractionString(1)).FirstOrDefault();
                    if (fx != null)
                        noahPoint.Add(new NoahHitXElement("Fx" + harmonic, fx));
                }
                // Thd is written with two fraction digits, while levels elsewhere use one.
                noahPoint.Add(new NoahHitXElement("ThirdHD", c.Thd.ToFractionString(2)));
            }

            return retVal;
        }

        /// <summary>
        /// ManufacturerCode comes from the suite configuration and DevTypeCode is always 1.
        /// SignalLevel and SignalFrequency are written only when present. The battery elements are
        /// added only when a battery pill is known: the pill name falls back to Undefined, and
        /// voltage and impedance are scaled by 1000 (a voltage of 1.3 becomes 1300).
        /// UseRealEarCoupler and MeasurementIdentification are always written.
        /// </summary>
        public static NoahHitXElement ToXml(this HitDataConditions conditions, TestId testId)
        {
            var noahxml = new NoahHitXElement(s_MeasurementConditions);
            noahxml.Add(new NoahHitXElement("ManufacturerCode", SuiteProps.Configuration.NoahVendorId));
            noahxml.Add(new NoahHitXElement("DevTypeCode", "1"));

            noahxml.Add(new NoahHitXElement("SignalType", conditions.SignalType.ToXmlHit()));
            noahxml.Add(new NoahHitXElement("SignalOutput", conditions.OutputType.ToXml()));

            if (conditions.Level.HasValue)
                noahxml.Add(new NoahHitXElement("SignalLevel", TypeConverter.ToFractionString(conditions.Level, 1)));

            if (conditions.Frequency.HasValue)
                noahxml.Add(new NoahHitXElement("SignalFrequency", conditions.Frequency.Value));

            if (conditions.HearingAidInfo?.BatteryPill != null)
            {
                noahxml.Add(new NoahHitXElement("BatteryPillType", conditions.HearingAidInfo.BatteryPill.Value.NoahName() ?? s_Undefined));

                if (conditions.HearingAidInfo?.Voltage != null)
                    noahxml.Add(new NoahHitXElement("BatteryVoltage", (conditions.HearingAidInfo.Voltage.Value* 1000.0).DoubleToString(3)));

                if (conditions.HearingAidInfo?.BatteryPill != null)
                    noahxml.Add(new NoahHitXElement("BatteryImpedance", (conditions.HearingAidInfo.BatteryPill.Value.Impedance() * 1000.0).ToFractionString(3)));
            }

            noahxml.Add(new NoahHitXElement("UseRealEarCoupler", conditions.RealEarCouplerUsed));
            noahxml.Add(new NoahHitXElement("MeasurementIdentification", testId.ToMeasurementId()));

            return noahxml;
        }

        /// <summary>
        /// Returns null when Level is null, which makes the battery curve writer skip the whole
        /// curve. When values are missing, the voltage falls back to 1.3 and the impedance to 6
        /// before both are scaled by 1000, giving 1300 and 6000, and the pill type falls back to
        /// Undefined.
        /// </summary>
        public static NoahHitXElement? ToXmlBatteryConditions(this HitDataConditions conditions, TestId testId)
        {
            var level = conditions.Level;
            if (level == null)
                return null;

            var noahxml = new NoahHitXElement("BatteryConditions");
            noahxml.Add(new NoahHitXElement("ManufacturerCode", SuiteProps.Configuration.NoahVendorId));
            noahxml.Add(new NoahHitXElement("DevTypeCode", "1"));

            noahxml.Add(new NoahHitXElement("SignalType", conditions.SignalType.ToXmlHit()));
            noahxml.Add(new NoahHitXElement("SignalOutput", conditions.OutputType.ToXml()));
            noahxml.Add(new NoahHitXElement("SignalLevel", TypeConverter.ToFractionString(conditions.Level, 1)));
            var frequency = conditions.Frequency;
            if (frequency.HasValue)
                noahxml.Add(new NoahHitXElement("SignalFrequency", conditions.Frequency.Value));

            noahxml.Add(new NoahHitXElement("BatteryType", s_Undefined));
            noahxml.Add(new NoahHitXElement("BatteryPillType", conditions.HearingAidInfo?.BatteryPill?.NoahName() ?? s_Undefined));
            noahxml.Add(new NoahHitXElement("BatteryVoltage", ((conditions.HearingAidInfo?.Voltage ?? 1.3) * 1000.0).ToFractionString(3)));
            noahxml.Add(new NoahHitXElement("BatteryImpedance", ((conditions.HearingAidInfo?.BatteryPill?.Impedance() ?? 6) * 1000.0).ToFractionString(3)));

            noahxml.Add(new NoahHitXElement("MeasurementIdentification", testId.ToMeasurementId()));

            return noahxml;
        }

        /// <summary>
        /// A battery curve is written only if it has points and its conditions have a level; at
        /// most 169 BatteryCurve entries are written.
        /// </summary>
        static NoahHitXElement? GenerateXml(BatteryCurrentCurveData batteryCurveData, TestId testId)
        {
            if (batteryCurveData.Points == null) return null;

            var battery = batteryCurveData.Conditions.ToXmlBatteryConditions(testId);
            if (battery == null) return null;

            var retVal = new NoahHitXElement(testId.ToElmentName());

            retVal.Add(battery);

            int max = batteryCurveData.Points.Length < 169 ? batteryCurveData.Points.Length : 169;
            for (int i = 0; i < max; ++i)
                retVal.Add(batteryCurveData.Points[i].ToBatteryXml());

            return retVal;
        }

        /// <summary>
        /// Multiplies Output by 100, reversing the division done by
        /// ConvertToBatteryCurrentCurveData, so that a round trip keeps the original Current value.
        /// </summary>
        static NoahHitXElement ToBatteryXml(this ProbePoint point)
        {
            var node = new NoahHitXElement("BatteryCurve");
            node.Add(new NoahHitXElement("Frequency", point.Frequency));
            node.Add(new NoahHitXElement("Current", (point.Output * 100).ToFractionString(2)));

            return node;
        }
    }
}
