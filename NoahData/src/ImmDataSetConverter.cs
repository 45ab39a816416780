/*
 * Converts impedance results between the program's tympanogram and reflex data sets and one XML
 * element built from the acoustic immittance assessment schema classes, in both directions.
 * Writing walks a session's data sets in TestId order, turns each tympanogram curve and each
 * reflex curve into schema objects, serializes the assembled assessment to a string and parses
 * that into an XElement. Reading deserializes the element, rebuilds curves point by point, and
 * groups reflex tests back into lines keyed by frequency, output type and signal type. Every
 * member is static and no state is shared; the write and read helpers come in pairs, so canal
 * volume, probe frequency, time scale and results written by one side are decoded by the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Common.Data.Helpers;
using Common.Data.Impedance.Reflex;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace NoahData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Serialization;
    using Common.Data.Impedance.Reflex;
    using Common.Data.Impedance.Tympanometry;
    using Common.Interfaces.Data;
    using Common.Interfaces.Enums;
    using Seldavex.MvvmTools.Extensions;

    using Admittance = NoahData.XSD.Admittance;

    /// <summary>
    ///     Provides methods to convert to and from a <see cref="Common.Interfaces.Data.IImmDataSet" /> and
    ///     <see cref="XmlElement" />
    /// </summary>
    internal class ImmDataSetConverter
    {
        #region Static Methods

        /// <summary>
        /// Sentinel that the reading side compares against: a tympanogram point with this pressure
        /// is skipped, a reflex pressure or probe frequency equal to it becomes 0, and a sweep
        /// speed equal to it becomes null.
        /// </summary>
        private const int UNDEFINED = -32767;

        /// <summary>
        ///     Generates the XML.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        public static XElement GenerateXml(ISession session)
        {
            // Root object that collects both test arrays; it is the only object handed to
            // Serialize at the end.
            Admittance.AcousticImmittanceAssessment aia = new Admittance.AcousticImmittanceAssessment();
            List<Admittance.TympanogramTest_Type> tympTests = new List<Admittance.TympanogramTest_Type>();
            List<Admittance.ReflexTest_Type> reflexTests = new List<Admittance.ReflexTest_Type>();
            // LINQ orderby is stable, so several data sets with the same TestId keep the session's
            // order within their array.
            foreach (IDataSet dataSet in from n in session orderby n.TestId select n)
            {
                switch (dataSet.TestId)
                {
                    case TestId.Tymp:
                        // The as-cast means a data set reporting TestId.Tymp but of another type
                        // is skipped without error.
                        TympDataSet tympDataSet = dataSet as TympDataSet;
                        if (tympDataSet != null)
                        {
                            foreach (TympCurveData curveData in tympDataSet)
                            {
                                // GenerateTympCurve returns null for a curve without canal volume
                                // or without points, and such curves are left out of the output.
                                Admittance.TympanogramTest_Type tympXmlData = GenerateTympCurve(curveData);
                                if (tympXmlData != null)
                                {
                                    tympTests.Add(tympXmlData);
                                }
                            }
                        }

                        break;
                    case TestId.Reflex:
                        if (dataSet is ReflexDataSet reflexDataSet)
                        {
                            // Each non-null reflex curve of every line becomes its own ReflexTest
                            // entry carrying a copy of its line's conditions.
                            var reflexDataSets = GenerateReflexData(reflexDataSet);
                            if (reflexDataSets != null && reflexDataSets.Any())
                            {
                                reflexTests.AddRange(reflexDataSets);
                            }
                        }

                        break;
                }
            }

            // Empty lists are stored as null instead of zero-length arrays, so the assessment
            // holds no array of that kind.
            aia.TympanogramTest = tympTests.Count > 0 ? tympTests.ToArray() : null;
            aia.ReflexTest = reflexTests.Count > 0 ? reflexTests.ToArray() : null;
            // Serialize writes under a fixed default namespace; the resulting string is parsed
            // back into an XElement for the caller.
            return XElement.Parse(Serialize(aia));
        }

        /// <summary>
        ///     Generates the reflex data.
        /// </summary>
        /// <param name="reflexDataSet">The reflex data set.</param>
        /// <returns></returns>
        private static List<Admittance.ReflexTest_Type> GenerateReflexData(ReflexDataSet reflexDataSet)
        {
            // Flattens the line/curve nesting: a line with curves at levels 90, 100 and 110 yields
            // three entries with the same frequency, signal and pressure conditions and different
            // signal levels. On reading, AddReflexDataLine groups them back into one line.
            List<Admittance.ReflexTest_Type> reflexTests = new List<Admittance.ReflexTest_Type>();
            foreach (ReflexDataLine reflexDataLine in reflexDataSet)
            {
                foreach (ReflexCurveData curveData in reflexDataLine)
                {
                    // Null curves are skipped; a curve with no points still produces an entry
                    // whose ReflexCurve is null but whose result and level are written.
                    if (curveData != null)
                    {

                        Admittance.ReflexTest_Type reflexType = new Admittance.ReflexTest_Type();
                        reflexType.ReflexCurve = GenerateReflexNumericDeltaYCurve(curveData);
                        reflexType.ResultOfReflexTest = GenerateReflexTestFromStatus(curveData.Status);
                        // A fresh condition object is built for every curve, so setting
                        // SignalLevel on the next line affects only this entry.
                        reflexType.AdmittanceMeasurementCondition = GenerateAdmittanceMeasurementCondition(reflexDataLine);
                        reflexType.AdmittanceMeasurementCondition.SignalLevel =
                            GenerateAdmittanceSignalLevel(curveData.Level);

                        reflexTests.Add(reflexType);
                    }
                }
            }

            return reflexTests;
        }

        /// <summary>
        ///     Generates the admittance signal level.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns></returns>
        private static Admittance.SignalLevel_Type GenerateAdmittanceSignalLevel(int level)
        {
            // Rounding an integer to one decimal leaves it unchanged, so 85 is written as 85;
            // GetSignalLevel converts it back to int on reading.
            return new Admittance.SignalLevel_Type
            {
                Item = Math.Round(Convert.ToDecimal(level), 1)
            };
        }

        /// <summary>
        ///     Generates the admittance measurement condition.
        /// </summary>
        /// <param name="reflexDataLine">The reflex data line.</param>
        /// <returns></returns>
        private static Admittance.AdmittanceMeasurementCondition_Type GenerateAdmittanceMeasurementCondition(ReflexDataLine reflexDataLine)
        {
            // TestType is always Reflex here, which ConvertToReflexLine accepts on reading;
            // frequency, pressure and probe frequency are copied unchanged.
            return new Admittance.AdmittanceMeasurementCondition_Type
            {
                TestType = Admittance.ReflexTestType_Type.Reflex,
                Frequency = reflexDataLine.Frequency,
                SignalType = Admittance.TypeConverter.ToImpSignalType(reflexDataLine.SignalType),
                SignalOutput = Admittance.TypeConverter.ToImpOutputType(reflexDataLine.OutputType),
                Pressure = reflexDataLine.Pressure,
                ProbeFrequency = reflexDataLine.ProbeFrequency,
                CanalVolume = GetCanalVolumeFromDataLine(reflexDataLine.Volume)
            };
        }

        /// <summary>
        ///     Gets the canal volume from data line.
        /// </summary>
        /// <param name="volume">The volume.</param>
        /// <returns></returns>
        private static Admittance.Admittance_Type GetCanalVolumeFromDataLine(double? volume)
        {
            // No volume means no CanalVolume element, and GetCanalVolume reads a missing element
            // back as null.
            if (!volume.HasValue)
            {
                return null;
            }

            // Written as a calculated Y in millimho. GetValueFromAdmittanceType reads it through
            // CalcComplianceValue with no second component, so the value comes back with its sign:
            // 0.9 stays 0.9 and -0.2 stays -0.2.
            return new Admittance.Admittance_Type
            {
                Item = new Admittance.Admittance_TypeCalculated
                {
                    AdmittanceValueCalculated = new Admittance.AdmittanceValueCalculated_Type
                    {
                        Y = Convert.ToDecimal(volume)
                    },
                    CalculatedAdmittanceUnit = new Admittance.AdmittanceUnitCalculated_Type
                    {
                        YUnit = Admittance.Unit_Type.MilliMho
                    }
                }
            };
        }

        /// <summary>
        ///     Generates the reflex delta y curve.
        /// </summary>
        /// <param name="curveData">The curve data.</param>
        /// <returns></returns>
        private static Admittance.ReflexCurve_Type GenerateReflexNumericDeltaYCurve(ReflexCurveData curveData)
        {
            // A curve with no points gives a null ReflexCurve rather than an empty point list.
            if (curveData == null || !curveData.Any())
            {
                return null;
            }

            Admittance.ReflexCurve_TypeNumericDelta dy = new Admittance.ReflexCurve_TypeNumericDelta();
            List<Admittance.ReflexValuePointCalculated_Type> dyPoints = new List<Admittance.ReflexValuePointCalculated_Type>();
            foreach (ReflexDataPoint dataPoint in curveData)
            {
                // Impedance is written as the numeric delta and Time is divided by 1000, so 250
                // becomes 0.25; GetReflexPointsFromNumericDeltaY multiplies by 1000 to restore
                // 250.
                dyPoints.Add(new Admittance.ReflexValuePointCalculated_Type()
                {
                    NumericDeltaY = (decimal)dataPoint.Impedance,
                    Time = dataPoint.Time / 1000M
                });
            }

            dy.NumericDeltaYPoints = dyPoints.ToArray();
            // The unit is fixed at millimho; the reading path through
            // GetReflexPointsFromNumericDeltaY takes the numbers without looking at it.
            dy.CalculatedAdmittanceUnit = new Admittance.AdmittanceUnitCalculated_Type
            {
                YUnit = Admittance.Unit_Type.MilliMho
            };

            return new Admittance.ReflexCurve_Type
            {
                Item = dy
            };
        }

        /// <summary>
        ///     Generates the reflex delta y curve.
        /// </summary>
        /// <param name="curveData">The curve data.</param>
        /// <returns></returns>
        private static Admittance.ReflexCurve_Type GenerateReflexDeltaYCurve(ReflexCurveData curveData)
        {
            if (curveData == null || !curveData.Any())
            {
                return null;
            }

            // Measured form of the same curve: each impedance goes into DeltaG with DeltaB 0 and
            // no B0 or G0 is set. Because every DeltaB is 0, MakeNumericDeltaY on reading takes
            // DeltaG as it stands, so the impedances come back unchanged.
            Admittance.ReflexCurve_TypeDeltaY dy = new Admittance.ReflexCurve_TypeDeltaY();
            List<Admittance.ReflexValuePointMeasured_Type> dyPoints = new List<Admittance.ReflexValuePointMeasured_Type>();
            foreach (ReflexDataPoint dataPoint in curveData)
            {
                // Time uses the same divide-by-1000 scale as the numeric form.
                dyPoints.Add(new Admittance.ReflexValuePointMeasured_Type()
                {
                    DeltaG = (decimal)dataPoint.Impedance,
                    DeltaB = 0M,
                    Time = dataPoint.Time / 1000M
                });
            }

            dy.DeltaYPoints = dyPoints.ToArray();
            dy.MeasuredAdmittanceUnit = new Admittance.AdmittanceUnitMeasured_Type
            {
                BUnit = Admittance.Unit_Type.MilliMho,
                GUnit = Admittance.Unit_Type.MilliMho
            };

            return new Admittance.ReflexCurve_Type
            {
                Item = dy
            };
        }

        /// <summary>
        ///     Generates the reflex test from status.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <returns></returns>
        private static Admittance.ResultOfReflexTest_Type GenerateReflexTestFromStatus(ReflexStatus status)
        {
            // None and any unlisted status produce no result element. GetResultOfReflexTest reads
            // a missing result as None, and GetReflexCurveData then returns no curve for that
            // test.
            switch (status)
            {
                case ReflexStatus.None:
                    return null;
                case ReflexStatus.Found:
                    // Both outcomes use the ReflexDetected choice with a boolean item, which is
                    // the only choice GetResultOfReflexTest recognizes.
                    return new Admittance.ResultOfReflexTest_Type
                    {
                        Item = true,
                        ItemElementName = Admittance.ItemChoiceType.ReflexDetected
                    };
                case ReflexStatus.NotFound:
                    return new Admittance.ResultOfReflexTest_Type
                    {
                        Item = false,
                        ItemElementName = Admittance.ItemChoiceType.ReflexDetected
                    };
                default:
                    return null;
            }
        }

        /// <summary>
        ///     Gets the data set.
        /// </summary>
        /// <param name="element">Element.</param>
        public static IEnumerable<IDataSet> GetDataSet(XElement element)
        {
            // Reading direction: deserialize, then build at most one tympanogram data set and one
            // reflex data set, in that order.
            Admittance.AcousticImmittanceAssessment aia = Deserialize(element);
            List<IDataSet> dataSets = new List<IDataSet>();
            // The null-conditional access passes a null array to the helper when deserialization
            // yields null, and the helper then returns a null set.
            TympDataSet tympanogramTest = GetTympDataSets(aia?.TympanogramTest);
            // The property pattern rejects both a null set and an empty one, for example when
            // every tympanogram test lacked a canal volume.
            if (tympanogramTest is { Count: > 0 })
            {
                dataSets.Add(tympanogramTest);
            }

            ReflexDataSet reflexTest = GetReflexDataSets(aia?.ReflexTest);
            // Count here counts lines, so a line that ended up with no curves still makes the set
            // non-empty.
            if (reflexTest is { Count: > 0 })
            {
                dataSets.Add(reflexTest);
            }

            return dataSets;
        }

        /// <summary>
        ///     Adds the data line to the resultant RefledTestData.
        /// </summary>
        /// <param name="reflexDataSet"></param>
        /// <param name="reflexDataLine"></param>
        private static void AddReflexDataLine(ReflexDataSet reflexDataSet, ReflexDataLine reflexDataLine)
        {
            // Lines match on frequency, output type and signal type only; the pressure, probe
            // frequency and volume of an incoming line are discarded when it merges into an
            // existing one.
            ReflexDataLine rdl = reflexDataSet.FirstOrDefault(l =>
                l.Frequency == reflexDataLine.Frequency && l.OutputType == reflexDataLine.OutputType && l.SignalType == reflexDataLine.SignalType);
            if (rdl != null)
            {
                // Curves are appended and then re-sorted by ascending level: existing levels 90
                // and 100 plus an incoming 95 give 90, 95, 100.
                rdl.AddRange(reflexDataLine);
                // ToList materializes the sorted copy before Clear; a lazy OrderBy over rdl
                // evaluated after clearing would have nothing left to re-add.
                var newPoints = rdl.OrderBy(d => d.Level).ToList();
                rdl.Clear();

                foreach (ReflexCurveData reflexData in newPoints)
                {
                    rdl.Add(reflexData);
                }
            }
            else
            {
                // The first line seen for a combination becomes the group's line, so its
                // conditions are the ones kept.
                reflexDataSet.Add(reflexDataLine);
            }
        }

        /// <summary>
        /// Takes each calculated Y as it stands, without scaling by unit, so a negative value stays
        /// negative. Null points and points whose pressure equals UNDEFINED are skipped.
        /// </summary>
        private static List<TympDataPoint> BuildTympDataPointsFromCalculated(
            Admittance.AdmittanceValuePointCalculated_Type[] calcPoints,
            Admittance.AdmittanceUnitCalculated_Type calcUnits,
            double? canalVolume)
        {
            var dataPoints = new List<TympDataPoint>();

            foreach (var admittanceValuePoint in calcPoints)
            {
                if (admittanceValuePoint != null)
                {
                    var pressure = admittanceValuePoint.Pressure;
                    if (pressure != UNDEFINED)
                    {
                        var y = (double)admittanceValuePoint.Y;
                        if (canalVolume.HasValue)
                        {
                            // Only curves not recorded as compensated get a volume here, as chosen
                            // in GetTympDataPointArray: Y 1.2 with volume 0.9 gives 0.3.
                            y -= canalVolume.Value;
                        }

                        dataPoints.Add(new TympDataPoint(pressure, y));
                    }
                }
            }

            return dataPoints;
        }

        /// <summary>
        /// Turns each measured G/B pair into its magnitude through CalcComplianceValue, which
        /// scales by 1 for every unit. For example, G 0.6 and B 0.8 give 1.0, and subtracting a
        /// canal volume of 0.7 leaves 0.3.
        /// </summary>
        private static List<TympDataPoint> BuildTympDataPointsFromMeasured(
            Admittance.AdmittanceValuePointMeasured_Type[] measPoints,
            Admittance.AdmittanceUnitMeasured_Type measUnits,
            double? canalVolume)
        {
            var dataPoints = new List<TympDataPoint>();

            foreach (var admittanceValuePoint in measPoints)
            {
                if (admittanceValuePoint != null)
                {
                    var pressure = admittanceValuePoint.Pressure;
                    if (pressure != UNDEFINED)
                    {
                        // The magnitude is never negative, so an impedance of -0.1 written as G
                        // with B 0 reads back as 0.1 before any volume is subtracted.
                        double? y1 = CalcComplianceValue((double)admittanceValuePoint.G, (double)admittanceValuePoint.B, measUnits.GUnit);
                        if (y1.HasValue)
                        {
                            if (canalVolume.HasValue)
                            {
                                y1 -= canalVolume.Value;
                            }

                            dataPoints.Add(new TympDataPoint(pressure, y1.Value));
                        }
                    }
                }
            }

            return dataPoints;
        }

        /// <summary>
        ///     Generates the tymp curve.
        /// </summary>
        /// <param name="curveData">The curve data.</param>
        /// <returns></returns>
        private static Admittance.TympanogramTest_Type GenerateTympCurve(TympCurveData curveData)
        {
            // Builds one tympanogram test; a curve without canal volume or without points gives
            // null, and GenerateXml then leaves it out.
            Admittance.TympanogramTest_Type tympType = new Admittance.TympanogramTest_Type
            {
                Result = Admittance.TypeConverter.ToImpTympResultType(curveData.TympResultType)
            };

            tympType.MeasurementCondition.ProbeFrequency = GenerateProbeFrequency(curveData.ProbeFrequency);
            tympType.MeasurementCondition = GenerateSweepSpeed(curveData.SweepSpeed);
            tympType.CanalVolume = GenerateCanalVolume(curveData.Volume);

            // A missing volume ends the conversion with null, matching ConvertToTympCurve, which
            // also yields no curve for a test without canal volume.
            if (curveData.Volume == null)
            {
                return null;
            }

            Admittance.AdmittanceCurve_Type curveDataType = GenerateTympDataPointArray(curveData);
            // The cast holds because GenerateTympDataPointArray always builds a measured curve;
            // zero points means the curve is dropped.
            if (((Admittance.AdmittanceCurve_TypeMeasured)curveDataType.Item).MeasuredAdmittancePoints.Length == 0)
            {
                return null;
            }

            tympType.AdmittanceCurve = curveDataType;

            // Record mode Compensated tells GetTympDataPointArray on reading to use the points
            // without subtracting canal volume. A probe frequency of 0 is written as 226.
            tympType.MeasurementCondition = new Admittance.TympanogramMeasurementConditions_Type
            {
                RecordMode = Admittance.RecordingMode_Type.Compensated,
                ProbeFrequency = new Admittance.TympanogramMeasurementConditions_TypeProbeFrequency
                {
                    Item = (curveData.ProbeFrequency == 0 ? 226 : curveData.ProbeFrequency)
                }
            };

            // Compliance must have a value here because the overload reads its Value; it is
            // written as B with G 0 and reads back as its magnitude.
            tympType.MaximumAdmittance = GetValueFromAdmittanceType(curveData.Compliance);
            // The cast to int? truncates toward zero, so -12.7 becomes -12.
            tympType.Pressure = (int?)curveData.EarPressure;
            // The gradient is written as B with G 0 and reads back through
            // GetAdmittanceFromUnitValue as its absolute value.
            tympType.Gradient = GetUnitValueFromAdmittance(curveData.Gradient);
            // Invalid and Empty are written as B, and a result that FromTympResultType does not
            // list becomes null.
            tympType.Result = FromTympResultType(curveData.TympResultType);
            return tympType;
        }

        /// <summary>
        ///     Converts to reflex line.
        /// </summary>
        /// <param name="reflexTest">The reflex test.</param>
        /// <returns></returns>
        private static ReflexDataLine ConvertToReflexLine(Admittance.ReflexTest_Type reflexTest)
        {
            // Only reflex conditions are converted. A test type left at the enum default or set to
            // Reflex passes; any other type, or a missing condition, gives null and
            // GetReflexDataSets skips the test.
            Admittance.AdmittanceMeasurementCondition_Type measurementCondition =
                reflexTest?.AdmittanceMeasurementCondition;

            if (measurementCondition == null || (measurementCondition.TestType != default(Admittance.ReflexTestType_Type)
                && measurementCondition.TestType != Admittance.ReflexTestType_Type.Reflex))
            {
                return null;
            }

            // Frequency must be present because its Value is read; a missing pressure becomes 0.
            ReflexDataLine reflexDataLine = new ReflexDataLine
            {
                Frequency = measurementCondition.Frequency.Value,
                SignalType = Admittance.TypeConverter.ToImpSignalType(measurementCondition.SignalType),
                OutputType = Admittance.TypeConverter.ToImpOutputType(measurementCondition.SignalOutput),
                Pressure = measurementCondition.Pressure ?? 0
            };

            // The sentinel pressure is stored as 0, the same value used for a missing one.
            if (reflexDataLine.Pressure == UNDEFINED)
            {
                reflexDataLine.Pressure = 0;
            }

            reflexDataLine.ProbeFrequency = measurementCondition.ProbeFrequency;
            // The probe frequency sentinel is likewise stored as 0.
            if (reflexDataLine.ProbeFrequency == UNDEFINED)
            {
                reflexDataLine.ProbeFrequency = 0;
            }

            reflexDataLine.Volume = GetCanalVolume(measurementCondition.CanalVolume);
            // The line is returned even when no curve comes back (missing result or not
            // ReflexDetected), so such a test still creates or joins a line with no new curve.
            ReflexCurveData curveData = GetReflexCurveData(reflexTest);
            if (curveData != null)
            {
                reflexDataLine.Add(curveData);
            }

            return reflexDataLine;
        }

        /// <summary>
        ///     Converts the XML test to tymp curve.
        /// </summary>
        /// <param name="tympTest">The tymp test.</param>
        /// <param name="tympDataSet"></param>
        private static TympCurveData ConvertToTympCurve(Admittance.TympanogramTest_Type tympTest, TympDataSet tympDataSet)
        {
            // The curve comes from the data set, but GetTympDataSets adds it to the set only after
            // this method returns non-null.
            TympCurveData curveData = tympDataSet.CreateCurve();
            // A missing probe frequency element reads as 226, matching GenerateProbeFrequency.
            curveData.ProbeFrequency = GetProbeFrequency(tympTest.MeasurementCondition.ProbeFrequency);
            curveData.SweepSpeed = GetSweepSpeed(tympTest.MeasurementCondition);
            curveData.Volume = GetCanalVolume(tympTest.CanalVolume);
            // Without a canal volume the test yields no curve at all, whatever its points hold.
            if (curveData.Volume == null)
            {
                return null;
            }

            // Points are reduced by canal volume only for recordings not marked compensated; a
            // missing or empty curve leaves the curve without points.
            var points = GetTympDataPointArray(tympTest, curveData.Volume);
            if (points != null && points.Count != 0)
            {
                curveData.AddRange(points);
            }

            // A maximum admittance from the file takes precedence. Only when it is absent is
            // compliance left to CalculateCompliance, which runs after the points have been added.
            if (tympTest.MaximumAdmittance != null)
            {
                curveData.Compliance = GetValueFromAdmittanceType(tympTest.MaximumAdmittance);
            }
            else
            {
                curveData.CalculateCompliance();
            }

            // A missing pressure stays null instead of becoming 0.
            curveData.EarPressure = tympTest.Pressure.HasValue ? tympTest.Pressure.GetValueOrDefault() : (double?)null;
            // A missing gradient gives null, because GetAdmittanceFromUnitValue returns null when
            // its value element is absent.
            curveData.Gradient = GetAdmittanceFromUnitValue(tympTest.Gradient?.GradientUnit, tympTest.Gradient?.GradientValue);
            curveData.TympResultType = ToTympResultType(tympTest.Result);
            return curveData;
        }

        /// <summary>
        ///     Deserializes the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns></returns>
        private static Admittance.AcousticImmittanceAssessment Deserialize(XElement element)
        {
            // XmlSerializer reports malformed or unexpected content as an
            // InvalidOperationException, and that exception reaches the caller of GetDataSet.
            XmlSerializer serializer = new XmlSerializer(typeof(Admittance.AcousticImmittanceAssessment));
            return (Admittance.AcousticImmittanceAssessment)serializer.Deserialize(element.CreateReader());
        }

        /// <summary>
        ///     Gets the admittance unit type.
        /// </summary>
        /// <param name="admittanceUnit">The admittance unit.</param>
        /// <returns></returns>
        private static Admittance.Unit_Type GetAdmittanceUnitType(Admittance.AdmittanceUnit_Type admittanceUnit)
        {
            // Cubic centimeter is the fallback when the unit is missing or of another kind;
            // because CalcComplianceValue scales by 1 for every unit, the choice does not change
            // any value.
            Admittance.Unit_Type result = Admittance.Unit_Type.CubicCentimeter;
            // Dispatches on the runtime type name of the choice item: a calculated unit supplies
            // YUnit, and a measured unit supplies GUnit while BUnit is ignored.
            switch (admittanceUnit?.Item.GetType().Name)
            {
                case "AdmittanceUnitCalculated_Type":
                    result = ((Admittance.AdmittanceUnitCalculated_Type)admittanceUnit?.Item).YUnit;
                    break;
                case "AdmittanceUnitMeasured_Type":
                    result = ((Admittance.AdmittanceUnitMeasured_Type)admittanceUnit?.Item).GUnit;
                    break;
            }

            return result;
        }

        /// <summary>
        ///     Gets the admittance from unit value.
        /// </summary>
        /// <param name="admittanceUnit">The admittance unit.</param>
        /// <param name="admittanceValue">The admittance value.</param>
        /// <returns></returns>
        private static double? GetAdmittanceFromUnitValue(Admittance.AdmittanceUnit_Type admittanceUnit, Admittance.AdmittanceValue_Type admittanceValue)
        {
            // Calculated values pass Y with a second component of 0, so the result is the absolute
            // value (Y -0.3 gives 0.3). Measured values give the magnitude of G and B. Any other
            // item, or a missing value, gives null.
            Admittance.Unit_Type unitType = GetAdmittanceUnitType(admittanceUnit);
            switch (admittanceValue?.Item.GetType().Name)
            {
                case "AdmittanceValueCalculated_Type":
                    return CalcComplianceValue(((double?)((Admittance.AdmittanceValueCalculated_Type)admittanceValue?.Item)?.Y), (double)0, unitType);
                case "AdmittanceValueMeasured_Type":
                    return CalcComplianceValue((double?)((Admittance.AdmittanceValueMeasured_Type)admittanceValue?.Item)?.G,
                        (double?)((Admittance.AdmittanceValueMeasured_Type)admittanceValue?.Item)?.B,
                        unitType);
            }

            return null;
        }

        /// <summary>
        ///     Gets the admittance type from value.
        /// </summary>
        /// <param name="volume">The volume.</param>
        /// <returns></returns>
        private static Admittance.Admittance_Type GetAdmittanceTypeFromValue(double? volume)
        {
            // Canal volume is written as measured B with G 0 in millimho; reading takes the square
            // root of 0² + B², so 0.9 comes back as 0.9.
            Admittance.Admittance_Type admittanceType = new Admittance.Admittance_Type();
            Admittance.Admittance_TypeMeasured admittancePoint = new Admittance.Admittance_TypeMeasured();
            admittancePoint.AdmittancePointMeasured.B = Convert.ToDecimal(volume);
            admittancePoint.AdmittanceUnitMeasured.BUnit = Admittance.Unit_Type.MilliMho;
            admittancePoint.AdmittanceUnitMeasured.GUnit = Admittance.Unit_Type.MilliMho;
            admittanceType.Item = admittancePoint;
            return admittanceType;
        }

        /// <summary>
        ///     Generates the canal volume.
        /// </summary>
        /// <param name="volume">The volume.</param>
        /// <returns></returns>
        private static Admittance.Admittance_Type GenerateCanalVolume(double? volume)
        {
            // A null volume gives no element, and the reading side maps a missing element back to
            // null.
            if (!volume.HasValue)
            {
                return null;
            }

            return GetAdmittanceTypeFromValue(volume);
        }

        /// <summary>
        ///     Gets the canal volume.
        /// </summary>
        /// <param name="canalVolume">The canal volume.</param>
        /// <returns></returns>
        private static double? GetCanalVolume(Admittance.Admittance_Type canalVolume)
        {
            // A present element whose item is of neither known kind also reads as null through
            // GetValueFromAdmittanceType.
            if (canalVolume == null)
            {
                return null;
            }

            return GetValueFromAdmittanceType(canalVolume);
        }

        /// <summary>
        ///     Gets the compliance value.
        /// </summary>
        /// <param name="rValue">The compliance value.</param>
        /// <param name="iValue">The iValue.</param>
        /// <param name="unit">The compliance unit.</param>
        /// <returns></returns>
        private static double? CalcComplianceValue(double? rValue, double? iValue, Admittance.Unit_Type unit)
        {
            // A missing first component gives null regardless of the second.
            if (!rValue.HasValue)
            {
                return null;
            }

            // Every listed unit, and any unlisted one, leaves the factor at 1, so values are never
            // rescaled; the switch only names the units.
            double conversionFactor = 1;
            switch (unit)
            {
                case Admittance.Unit_Type.DekaPascal:
                    conversionFactor = 1;
                    break;
                case Admittance.Unit_Type.CubicCentimeter:
                    break;
                case Admittance.Unit_Type.MilliLiter:
                    break;
                case Admittance.Unit_Type.MilliMho:
                    break;
                case Admittance.Unit_Type.Degree:
                    break;
            }

            // With a second component the result is the magnitude: 3 and 4 give 5, and -0.6 and 0
            // give 0.6. Without one, the value keeps its sign.
            var result = iValue != null
                ? Math.Sqrt(Math.Pow(rValue.Value / conversionFactor, 2) + Math.Pow(iValue.Value / conversionFactor, 2))
                : rValue.Value / conversionFactor;
            return result;
        }

        /// <summary>
        ///     Gets the reflex curve data.
        /// </summary>
        /// <param name="reflexTest">The reflex test.</param>
        /// <returns></returns>
        private static ReflexCurveData GetReflexCurveData(Admittance.ReflexTest_Type reflexTest)
        {
            // Returns null for a null test or an undetermined result, so only tests with a
            // ReflexDetected answer produce curves.
            if (reflexTest == null)
            {
                return null;
            }

            ReflexStatus status = GetResultOfReflexTest(reflexTest.ResultOfReflexTest);
            if (status == ReflexStatus.None)
            {
                return null;
            }

            // Points may be null or empty; the curve is still returned with level and status, but
            // without points, and this code leaves MaxImpedanceLevel unset in that case.
            List<ReflexDataPoint> curveDataArray = GetReflexCurveDataPoints(reflexTest);
            ReflexCurveData curveData = new ReflexCurveData();
            if (curveDataArray != null && curveDataArray.Any())
            {
                curveData.AddRange(curveDataArray);
                // Largest impedance among the points: 0.02, 0.05 and 0.03 give 0.05.
                curveData.MaxImpedanceLevel = curveData.Max(n => n.Impedance);
            }

            // A missing signal level reads as 0.
            curveData.Level = GetSignalLevel(reflexTest.AdmittanceMeasurementCondition?.SignalLevel);
            curveData.Status = status;
            return curveData;
        }

        /// <summary>
        ///     Makes the NumericDelta points.
        /// </summary>
        /// <param name="B0">The b0.</param>
        /// <param name="G0">The g0.</param>
        /// <param name="DeltaYPoints">The delta y points.</param>
        /// <returns></returns>
        private static IList<Admittance.ReflexValuePointCalculated_Type> MakeNumericDeltaY(decimal B0, decimal G0,
            Admittance.ReflexValuePointMeasured_Type[] DeltaYPoints)
        {
            // Reduces measured delta points to scalar deltas relative to the baseline admittance
            // given by G0 and B0.
            var resultList = new List<Admittance.ReflexValuePointCalculated_Type>();

            // Baseline magnitude: G0 0.3 and B0 0.4 give 0.5.
            var admittance0 = Math.Sqrt((double)(B0 * B0 + G0 * G0));
            // A single non-zero DeltaB anywhere switches every point of the curve to the vector
            // form.
            var applyXsr058 = DeltaYPoints.Any(p => p.DeltaB != 0);

            foreach (var dyPnt in DeltaYPoints)
            {
                if (applyXsr058)
                {
                    var dG = (double)(dyPnt.DeltaG + G0);
                    var dB = (double)(dyPnt.DeltaB + B0);
                    // Change of magnitude from the baseline: with G0 0.3, B0 0.4, DeltaG 0 and
                    // DeltaB 0.2, the new magnitude is sqrt(0.3² + 0.6²) ≈ 0.671, so the delta is
                    // about 0.171.
                    var delta = (decimal)(Math.Sqrt(dB * dB + dG * dG) - admittance0);
                    resultList.Add(new Admittance.ReflexValuePointCalculated_Type
                    {
                        NumericDeltaY = delta,
                        Time = dyPnt.Time
                    });
                }
                else
                {
                    // When every DeltaB is zero, only conductance is used. The stored value is
                    // DeltaG itself, a change as in the vector form, and G0 is not added.
                    resultList.Add(new Admittance.ReflexValuePointCalculated_Type()
                    {
                        NumericDeltaY = dyPnt.DeltaG,
                        Time = dyPnt.Time
                    });
                }
            }

            return resultList;
        }

        /// <summary>
        ///     Generates the probe frequency.
        /// </summary>
        /// <param name="probeFrequency">The probe frequency.</param>
        /// <returns></returns>
        private static Admittance.TympanogramMeasurementConditions_TypeProbeFrequency GenerateProbeFrequency(int probeFrequency)
        {
            // 226 is written as no element at all, and GetProbeFrequency maps a missing element
            // back to 226.
            if (probeFrequency == 226)
            {
                return null;
            }

            return new Admittance.TympanogramMeasurementConditions_TypeProbeFrequency
            {
                Item = probeFrequency
            };
        }

        /// <summary>
        ///     Gets the probe frequency.
        /// </summary>
        /// <param name="probeFrequency">The probe frequency.</param>
        /// <returns></returns>
        private static int GetProbeFrequency(Admittance.TympanogramMeasurementConditions_TypeProbeFrequency probeFrequency)
        {
            if (probeFrequency == null)
            {
                return 226;
            }

            // The item is an object and is parsed through its string form, so an item whose text
            // is not an integer, such as 1000.5, falls back to 226.
            if (int.TryParse(probeFrequency.Item.ToString(), out int result))
            {
                return result;
            }

            return 226;
        }

        /// <summary>
        ///     Gets the reflex curve data point array.
        /// </summary>
        /// <param name="reflexTest">The reflex test.</param>
        /// <returns></returns>
        private static List<ReflexDataPoint> GetReflexCurveDataPoints(Admittance.ReflexTest_Type reflexTest)
        {
            // The DeltaY form takes precedence; its points are first reduced to numeric deltas by
            // MakeNumericDeltaY and then converted like the numeric form.
            List<ReflexDataPoint> dataPoints = null;
            bool found = false;

            if (reflexTest?.ReflexCurve?.Item is Admittance.ReflexCurve_TypeDeltaY dy)
            {
                if (dy.DeltaYPoints?.Any() ?? false)
                {
                    dataPoints = GetReflexPointsFromNumericDeltaY(MakeNumericDeltaY(dy.B0, dy.G0, dy.DeltaYPoints));
                    found = true;
                }
            }

            // Reached when the item is not DeltaY or has no points; null is returned when neither
            // form yields points.
            if (!found)
            {
                if (reflexTest?.ReflexCurve?.Item is Admittance.ReflexCurve_TypeNumericDelta ndy)
                {
                    if (ndy.NumericDeltaYPoints?.Any() ?? false)
                    {
                        dataPoints = GetReflexPointsFromNumericDeltaY(ndy.NumericDeltaYPoints);
                    }
                }
            }

            return dataPoints;
        }

        /// <summary>
        ///     Gets the reflex curve data from NumericDeltaY.
        /// </summary>
        /// <param name="numericDeltaYPoints">The numeric delta y points.</param>
        /// <returns></returns>
        private static List<ReflexDataPoint> GetReflexPointsFromNumericDeltaY(IList<Admittance.ReflexValuePointCalculated_Type> numericDeltaYPoints)
        {
            // Stays null until a point is kept, so a curve whose points all lack NumericDeltaY
            // gives null.
            List<ReflexDataPoint> dataPoints = null;
            foreach (Admittance.ReflexValuePointCalculated_Type numericDeltaYPoint in numericDeltaYPoints)
            {
                if (numericDeltaYPoint.NumericDeltaY != null || numericDeltaYPoints.Count == 1)
                {
                    if (dataPoints == null)
                    {
                        dataPoints = new List<ReflexDataPoint>();
                    }

                    // Time is scaled back by 1000 and truncated: 0.25 gives 250, and 0.2505 also
                    // gives 250.
                    dataPoints.Add(new ReflexDataPoint
                    {
                        Impedance = Convert.ToDouble((decimal?)numericDeltaYPoint.NumericDeltaY),
                        Time = (int)(numericDeltaYPoint.Time * 1000M)
                    });
                }
            }

            return dataPoints;
        }

        /// <summary>
        ///     Gets the reflex dataset.
        /// </summary>
        /// <param name="reflexTests">The reflex tests.</param>
        /// <returns></returns>
        private static ReflexDataSet GetReflexDataSets(Admittance.ReflexTest_Type[] reflexTests)
        {
            // Created on the first array element, so a null array gives null and an empty array
            // gives an empty set; GetDataSet adds neither.
            ReflexDataSet dataSet = null;
            if (reflexTests != null)
            {
                foreach (Admittance.ReflexTest_Type reflex in reflexTests)
                {
                    if (dataSet == null)
                    {
                        dataSet = new ReflexDataSet();
                    }

                    // Tests that are not reflex tests are skipped; the rest are merged into lines
                    // by AddReflexDataLine.
                    ReflexDataLine dataLine = ConvertToReflexLine(reflex);
                    if (dataLine != null)
                    {
                        AddReflexDataLine(dataSet, dataLine);
                    }
                }
            }

            return dataSet;
        }

        /// <summary>
        ///     Gets the result of reflex test.
        /// </summary>
        /// <param name="reflexStatus"></param>
        /// <returns></returns>
        private static ReflexStatus GetResultOfReflexTest(Admittance.ResultOfReflexTest_Type reflexStatus)
        {
            // Only the ReflexDetected choice is recognized: a true item gives Found and a false
            // item gives NotFound; a missing result or any other choice gives None.
            if (reflexStatus != null)
            {
                var choice = reflexStatus?.ItemElementName;
                if (choice != null)
                {
                    switch (choice)
                    {
                        case Admittance.ItemChoiceType.ReflexDetected:
                            // Convert.ToBoolean turns a null item into false, so such a result
                            // counts as NotFound.
                            if (Convert.ToBoolean(reflexStatus.Item)) return ReflexStatus.Found;
                            else return ReflexStatus.NotFound;
                    }
                }
            }

            return ReflexStatus.None;
        }

        /// <summary>
        ///     Gets the signal level.
        /// </summary>
        /// <param name="signalLevel">The signal level.</param>
        /// <returns></returns>
        private static int GetSignalLevel(Admittance.SignalLevel_Type signalLevel)
        {
            // A missing signal level, or an item that is not a decimal, gives 0.
            int result = 0;

            if (signalLevel?.Item is decimal dValue)
            {
                // Convert.ToInt32 rounds to the nearest integer with halves going to even: 85.5
                // gives 86 and 84.5 gives 84.
                result = Convert.ToInt32(dValue);
            }

            return result;
        }

        /// <summary>
        ///     Generates the sweep speed.
        /// </summary>
        /// <param name="sweepSpeed">The sweep speed.</param>
        /// <returns></returns>
        private static Admittance.TympanogramMeasurementConditions_Type GenerateSweepSpeed(double? sweepSpeed)
        {
            // A present sweep speed is truncated by the cast (12.9 gives 12); a missing one stays
            // null.
            return new Admittance.TympanogramMeasurementConditions_Type
            {
                SweepSpeed = sweepSpeed.HasValue ? (int?)(sweepSpeed) : null
            };
        }

        /// <summary>
        ///     Gets the sweep speed.
        /// </summary>
        /// <param name="measurementCondition">The measurement condition.</param>
        /// <returns></returns>
        private static double? GetSweepSpeed(Admittance.TympanogramMeasurementConditions_Type measurementCondition)
        {
            // The sentinel, 0 and a missing value all read as no sweep speed; the measurement
            // condition itself must be present.
            int? val = measurementCondition.SweepSpeed == UNDEFINED || measurementCondition.SweepSpeed == 0 ? null : measurementCondition.SweepSpeed;

            if (val != null)
            {
                return Convert.ToDouble(val);
            }

            return null;
        }

        /// <summary>
        ///     Generates the tymp curve data point array.
        /// </summary>
        /// <param name="curveData">The curve data.</param>
        /// <returns></returns>
        private static Admittance.AdmittanceCurve_Type GenerateTympDataPointArray(TympCurveData curveData)
        {
            // Curves are always written in the measured form in millimho, whatever form they were
            // read from.
            Admittance.AdmittanceCurve_Type curveDataType = new Admittance.AdmittanceCurve_Type();
            Admittance.AdmittanceCurve_TypeMeasured curveDataTypeMeasured = new Admittance.AdmittanceCurve_TypeMeasured();
            curveDataTypeMeasured.MeasuredAdmittanceUnit.BUnit = Admittance.Unit_Type.MilliMho;
            curveDataTypeMeasured.MeasuredAdmittanceUnit.GUnit = Admittance.Unit_Type.MilliMho;

            var dataPoints = GenerateTympDataPoints(curveData);
            curveDataTypeMeasured.MeasuredAdmittancePoints = dataPoints.ToArray();
            curveDataType.Item = curveDataTypeMeasured;
            return curveDataType;
        }

        /// <summary>
        ///     Gets the (CDM) tymp data point array.
        /// </summary>
        /// <param name="tympTest">The tymp test.</param>
        /// <param name="canalVolume">The canal volume.</param>
        /// <returns></returns>
        private static IList<TympDataPoint> GetTympDataPointArray(Admittance.TympanogramTest_Type tympTest, double? canalVolume)
        {
            // Canal volume is passed on only for recordings not marked Compensated; compensated
            // points are used as stored.
            bool isCompensated = tympTest.MeasurementCondition.RecordMode == Admittance.RecordingMode_Type.Compensated;
            return GetTympDataPoints(tympTest.AdmittanceCurve, !isCompensated ? canalVolume : null);
        }

        private static List<Admittance.AdmittanceValuePointMeasured_Type> GenerateTympDataPoints(TympCurveData curveData)
        {
            var dataPoints = new List<Admittance.AdmittanceValuePointMeasured_Type>();
            foreach (var dataPoint in curveData)
            {
                var xmlPoint = new Admittance.AdmittanceValuePointMeasured_Type();
                // Pressure is truncated to int (-99.6 gives -99), impedance becomes G, and B is 0.
                xmlPoint.Pressure = (int)dataPoint.Pressure;
                xmlPoint.G = (decimal)dataPoint.Impedance;
                xmlPoint.B = 0;
                dataPoints.Add(xmlPoint);
            }

            return dataPoints;
        }

        private static List<TympDataPoint> GetTympDataPoints(Admittance.AdmittanceCurve_Type admittanceCurve, double? canalVolume)
        {
            List<TympDataPoint> dataPoints = null;

            // Calculated curves use Y as it stands and measured curves use the G/B magnitude; a
            // missing curve, another item kind or an empty point array gives null.
            if (admittanceCurve?.Item is Admittance.AdmittanceCurve_TypeCalculated calcType)
            {
                var calcPoints = calcType.CalculatedAdmittancePoints;
                var calcUnits = calcType.CalculatedAdmittanceUnit;

                if (calcPoints == null || calcPoints.Any() == false)
                {
                    return null;
                }

                dataPoints = BuildTympDataPointsFromCalculated(calcPoints, calcUnits, canalVolume);
            }

            else if (admittanceCurve?.Item is Admittance.AdmittanceCurve_TypeMeasured measuredType)
            {
                var measPoints = measuredType.MeasuredAdmittancePoints;
                var measUnits = measuredType.MeasuredAdmittanceUnit;

                if (measPoints == null || measPoints.Any() == false)
                {
                    return null;
                }

                dataPoints = BuildTympDataPointsFromMeasured(measPoints, measUnits, canalVolume);
            }

            return dataPoints;
        }

        /// <summary>
        ///     Gets the tymp data set.
        /// </summary>
        /// <param name="tympanogramTest">The tymp tests.</param>
        /// <returns></returns>
        private static TympDataSet GetTympDataSets(Admittance.TympanogramTest_Type[] tympanogramTest)
        {
            // Created on the first element, as for reflex tests; tests without canal volume are
            // dropped, so the set can end up empty.
            TympDataSet tympDataSet = null;
            if (tympanogramTest != null)
            {
                foreach (Admittance.TympanogramTest_Type tymp in tympanogramTest)
                {
                    if (tympDataSet == null)
                    {
                        tympDataSet = new TympDataSet();
                    }

                    TympCurveData curveData = ConvertToTympCurve(tymp, tympDataSet);
                    if (curveData != null)
                    {
                        tympDataSet.Add(curveData);
                    }
                }
            }

            return tympDataSet;
        }

        /// <summary>
        ///     Gets the unit value from admittance.
        /// </summary>
        /// <param name="gradient">The gradient.</param>
        /// <returns></returns>
        private static Admittance.Gradient_Type GetUnitValueFromAdmittance(double? gradient)
        {
            // A null gradient gives no element; on reading, GetAdmittanceFromUnitValue then
            // receives nulls and returns null.
            if (!gradient.HasValue)
            {
                return null;
            }

            // The gradient goes in B with G 0 and a DekaPascal unit. Because CalcComplianceValue
            // scales by 1, a gradient of -0.4 reads back as 0.4.
            return new Admittance.Gradient_Type
            {
                GradientValue = new Admittance.AdmittanceValue_Type
                {
                    Item = new Admittance.AdmittanceValueMeasured_Type
                    {
                        B = (decimal)gradient.Value,
                        G = 0
                    }
                },
                GradientUnit = new Admittance.AdmittanceUnit_Type
                {
                    Item = new Admittance.AdmittanceUnitMeasured_Type
                    {
                        BUnit = Admittance.Unit_Type.DekaPascal,
                        GUnit = Admittance.Unit_Type.DekaPascal
                    }
                }
            };
        }

        /// <summary>
        ///     Gets the value from admittance type.
        /// </summary>
        /// <param name="compliance">The compliance.</param>
        /// <returns></returns>
        private static Admittance.Admittance_Type GetValueFromAdmittanceType(double? compliance)
        {
            // Writes compliance as measured B with G 0 in millimho; the caller must supply a
            // value, because reading Value of an empty nullable throws InvalidOperationException.
            return new Admittance.Admittance_Type
            {
                Item = new Admittance.Admittance_TypeMeasured
                {
                    AdmittancePointMeasured = new Admittance.AdmittanceValueMeasured_Type()
                    {
                        B = (decimal)compliance.Value,
                        G = 0
                    },
                    AdmittanceUnitMeasured = new Admittance.AdmittanceUnitMeasured_Type
                    {
                        BUnit = Admittance.Unit_Type.MilliMho,
                        GUnit = Admittance.Unit_Type.MilliMho
                    }
                }
            };
        }

        /// <summary>
        ///     Gets the value from admittance type.
        /// </summary>
        /// <param name="admittance">The admittance.</param>
        /// <returns></returns>
        private static double? GetValueFromAdmittanceType(Admittance.Admittance_Type admittance)
        {
            // Calculated items return Y unchanged with its sign; measured items return the
            // magnitude of G and B with GUnit as the unit; any other item gives null. The argument
            // must not be null, since Item is read without a check.
            if (admittance.Item is Admittance.Admittance_TypeCalculated calculated)
            {
                var B = ((double?)calculated.AdmittanceValueCalculated?.Y);

                var factor = calculated.CalculatedAdmittanceUnit.YUnit;
                return CalcComplianceValue(B, null, factor);
            }
            else if (admittance.Item is Admittance.Admittance_TypeMeasured measured)
            {
                var G = ((double?)measured.AdmittancePointMeasured?.G);
                var B = ((double?)measured.AdmittancePointMeasured?.B);

                var factor = measured.AdmittanceUnitMeasured.GUnit;
                return CalcComplianceValue(G, B, factor);
            }

            return null;
        }

        /// <summary>
        ///     Serializes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private static string Serialize(Admittance.AcousticImmittanceAssessment value)
        {
            // A null value gives an empty string.
            if (value == null)
            {
                return string.Empty;
            }

            var xmlSerializer = new XmlSerializer(typeof(Admittance.AcousticImmittanceAssessment), "http://www.himsa.com/Measurement/Admittance/501");
            using (StringWriter stringWriter = new StringWriter())
            using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter))
            {
                xmlSerializer.Serialize(xmlWriter, value);
                return stringWriter.ToString();
            }
        }

        /// <summary>
        ///     Converts the tymp result type to imp tymp result type.
        /// </summary>
        /// <param name="t">The t.</param>
        /// <returns></returns>
        private static TympResultType ToTympResultType(Admittance.TympanogramResult_Type? t)
        {
            // A missing result, or an unlisted one, maps to Undefined.
            if (t == null)
            {
                return TympResultType.Undefined;
            }

            if (t != null)
            {
                // Each schema letter maps to the matching TympResultType, with AD and AS mapping
                // to Ad and As.
                switch ((Admittance.TympanogramResult_Type)t)
                {
                    case Admittance.TympanogramResult_Type.A:
                        return TympResultType.A;
                    case Admittance.TympanogramResult_Type.AD:
                        return TympResultType.Ad;
                    case Admittance.TympanogramResult_Type.AS:
                        return TympResultType.As;
                    case Admittance.TympanogramResult_Type.B:
                        return TympResultType.B;
                    case Admittance.TympanogramResult_Type.C:
                        return TympResultType.C;
                    case Admittance.TympanogramResult_Type.D:
                        return TympResultType.D;
                    case Admittance.TympanogramResult_Type.E:
                        return TympResultType.E;
                }
            }

            return TympResultType.Undefined;
        }

        /// <summary>
        ///     Converts the imp tymp result type to xml tymp result type.
        /// </summary>
        /// <param name="t">The t.</param>
        /// <returns></returns>
        private static Admittance.TympanogramResult_Type? FromTympResultType(TympResultType t)
        {
            // Invalid and Empty collapse into B and so read back as B. Undefined and any other
            // unlisted value give null, which ToTympResultType reads back as Undefined.
            switch (t)
            {
                case TympResultType.A:
                    return Admittance.TympanogramResult_Type.A;
                case TympResultType.Ad:
                    return Admittance.TympanogramResult_Type.AD;
                case TympResultType.As:
                    return Admittance.TympanogramResult_Type.AS;
                case TympResultType.Invalid:
                case TympResultType.B:
                case TympResultType.Empty:
                    return Admittance.TympanogramResult_Type.B;
                case TympResultType.C:
                    return Admittance.TympanogramResult_Type.C;
                case TympResultType.D:
                    return Admittance.TympanogramResult_Type.D;
                case TympResultType.E:
                    return Admittance.TympanogramResult_Type.E;
            }

            return null;
        }
        #endregion
    }
}
