/*
 * Reads and writes real-ear response curves in the real-ear exchange XML for four tests: unaided,
 * occluded, aided and inserted response. Reading puts each recognised child element's curve into a
 * single ReXrDataSet for its test. It skips elements whose name matches no test and curves with no
 * usable point. Writing emits every stored curve of the first matching set per test, in the order
 * of s_Tests. Both directions share the MeasurementConditions element name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Common.Data.Rem.Common;
using Common.Data.Rem.ReXr;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace NoahData
{
    /// <summary>
    /// Converts between the real-ear exchange XML and the response data sets (unaided, occluded,
    /// aided and insertion response). One element is written per curve, named by
    /// <see cref="TypeConverter.ToElmentName"/>, with its conditions and points.
    /// </summary>
    static class RemDataSetConverter
    {
        const string s_MeasurementConditions = "MeasurementConditions";
        /// <summary>
        /// Marks an undefined value in this XML; it is the default for a missing condition, and a
        /// point whose output equals it is dropped.
        /// </summary>
        const int NoahUndefined = -32767;

        /// <summary>
        /// Curves are written in this order.
        /// </summary>
        static readonly TestId[] s_Tests = { TestId.REUR, TestId.REOR, TestId.REAR, TestId.InsertedResponseCompensated };

        public static IEnumerable<IDataSet> GetDataSet(XElement xElement)
        {
            var retVal = new List<IDataSet>();
            foreach (var xNode in xElement.Elements())
            {
                // Matching uses the local name only; an element that matches no listed test yields
                // default(TestId) and is skipped, so none of the four tests may be TestId's
                // default value.
                var testId = s_Tests.FirstOrDefault(t => t.ToElmentName() == xNode.Name.LocalName);
                if (testId == default(TestId))
                    continue;

                var data = ConvertToCurveData(xNode);
                if (data == null)
                    continue;

                // Several elements of one test are gathered into a single set.
                var set = retVal.FirstOrDefault(ds => ds.TestId == testId) as ReXrDataSet;
                if (set == null)
                {
                    set = new ReXrDataSet(testId);
                    retVal.Add(set);
                }
                set.Add(data);
            }

            return retVal;
        }

        static RemCurveData ConvertToCurveData(XElement xNode)
        {
            // Conditions are optional; without them the curve keeps the conditions of a new
            // RemCurveData.
            var xConditions = xNode.NoahRemElement(s_MeasurementConditions);
            var retVal = new RemCurveData();
            if (xConditions != null)
            {
                retVal.Conditions.SignalType = xConditions.NoahRemElement("SignalType").ToSignalRem();
                retVal.Conditions.OutputType = xConditions.NoahRemElement("SignalOutput").ToOutputRem();
                retVal.Conditions.SignalLevel = TypeConverter.Convert<double>(xConditions.NoahRemElement("SignalLevel"), NoahUndefined).CheckDefault();
                retVal.Conditions.SignalFrequency = TypeConverter.Convert<int>(xConditions.NoahRemElement("SignalFrequency"), NoahUndefined).CheckDefault();
            }

            var points = new List<ProbePoint>();
            foreach (var elm in xNode.NoahRemElements("Point"))
            {
                int freq = TypeConverter.Convert<int>(elm.NoahRemElement("Frequency"), 0);
                // Input falls back to 0 when CheckDefault gives null.
                double input = TypeConverter.CheckDefault(TypeConverter.Convert<double>(elm.NoahRemElement("Input"), 0)) ?? 0;
                double output = TypeConverter.Convert<double>(elm.NoahRemElement("Output"), 0);
                // For example, a point at 1000 Hz whose output is NoahUndefined is skipped, and so
                // is a point whose frequency is 0 or missing.
                if (freq > 0 && output != NoahUndefined)
                    points.Add(new ProbePoint(freq, input, output));
            }

            // A curve with no kept point returns null, and GetDataSet leaves it out.
            if (points.Count == 0)
                return null;

            retVal.Points = points.ToArray();
            return retVal;
        }

        public static NoahRemXElement GenerateXml(ISession session)
        {
            var retVal = new NoahRemXElement("HIMSARemStandard");
            retVal.SetAttributeValue("Version", ModuleId.Rem.ToNoahFormat(false));

            foreach (var testId in s_Tests)
            {
                // Only the first set of each test in the session is written.
                if (!(session.FirstOrDefault(ds => ds.TestId == testId) is ReXrDataSet set))
                    continue;

                foreach (var curve in set)
                {
                    // Curves without points are not written; reading drops them in the same way.
                    if (curve?.Points == null || curve.Points.Length == 0)
                        continue;

                    var xCurve = new NoahRemXElement(testId.ToElmentName());
                    xCurve.Add(curve.Conditions.ToXml(testId));
                    foreach (var point in curve.Points)
                    {
                        xCurve.Add(new NoahRemXElement("Point",
                            new NoahRemXElement("Frequency", point.Frequency),
                            new NoahRemXElement("Input", point.Input.ToFractionString(1)),
                            new NoahRemXElement("Output", point.Output.ToFractionString(1))));
                    }
                    retVal.Add(xCurve);
                }
            }

            return retVal;
        }

        static NoahRemXElement ToXml(this RemCurveConditions conditions, TestId testId)
        {
            var xml = new NoahRemXElement(s_MeasurementConditions);
            xml.Add(new NoahRemXElement("SignalType", conditions.SignalType.ToXmlRem()));
            xml.Add(new NoahRemXElement("SignalOutput", conditions.OutputType.ToXml()));
            // Level and frequency are written only when set, so a missing value produces no
            // element.
            if (conditions.SignalLevel.HasValue)
                xml.Add(new NoahRemXElement("SignalLevel", conditions.SignalLevel.ToFractionString(1)));
            if (conditions.SignalFrequency.HasValue)
                xml.Add(new NoahRemXElement("SignalFrequency", conditions.SignalFrequency.Value));
            xml.Add(new NoahRemXElement("MeasurementIdentification", testId.ToMeasurementId()));
            return xml;
        }
    }
}
