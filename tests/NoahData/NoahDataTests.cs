/*
 * Tests DataSetConverter's round trip of sessions through XML, and the extension methods that turn
 * ear sides, transducers, statuses, fitting rules and numbers into codes and read them back. Most
 * tests build a SimpleSession, write it with ConvertToXML or ConvertToXElement, and read it back
 * with LoadFromXML. The code tests call a ToXml extension and then the matching reader.
 * DataSetConverter.PreferredDataFormats is static state: the constructor sets it to null, so each
 * test starts from the converter's default format choice. The harmonic distortion test builds a
 * TestConfiguration and resets SuiteProps.Configuration in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Common.Data.Common;
using Common.Data.Hit.Common;
using Common.Data.Hit.HarmonicDistortion;
using Common.Data.Impedance.Reflex;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using NoahData;
using Tests.CommonConfig;
using Xunit;

namespace Tests.NoahData
{
    // The data sets' curves compile against Dispatcher.Invoke(Action), which Mono's WindowsBase
    // lacks, so no curve can be filled under Mono: these tests cover the documents, the format
    // choice and the codes the converters write and read, which run without curves.
    public class NoahDataTests
    {
        /// <summary>
        /// XML namespace of the Imp document written with no preferred format; the reflex test
        /// builds its replacement elements in it.
        /// </summary>
        private const string Admittance = "http://www.himsa.com/Measurement/Admittance/501";

        public NoahDataTests()
        {
            // xUnit creates a new instance for each test, so this clears any preference an earlier
            // test left on the static converter.
            DataSetConverter.PreferredDataFormats = null;
        }

        [Fact]
        public void ImmittanceSessionIsWrittenInThePreferredFormatAndReadBack()
        {
            // An Imp session with no data sets is enough to check the root element's name and
            // version.
            var session = new SimpleSession(ModuleId.Imp, Earside.Right);

            // The out parameter returns the written root element as well as the stream.
            var stream = DataSetConverter.ConvertToXML(session, out var xml, null);
            Assert.Equal(XName.Get("AcousticImmittanceAssessment", Admittance), xml.Name);
            Assert.Equal("501", xml.Attribute("Version")?.Value);
            // Rewound so that reading starts at the beginning of the document.
            stream.Position = 0;
            // A known document with no data sets reads back as an empty collection. An unknown
            // document reads back as null instead (see UnknownDocumentIsNotRead).
            Assert.Empty(DataSetConverter.LoadFromXML(stream));

            // With 500 preferred for Imp, the same session gets a different root element name and
            // version 500.
            DataSetConverter.PreferredDataFormats = new Dictionary<ModuleId, short> { [ModuleId.Imp] = 500 };
            xml = DataSetConverter.ConvertToXElement(session, null);
            Assert.Equal("AcousticImpedanceCompleteMeasurement", xml.Name.LocalName);
            Assert.Equal("500", xml.Attribute("Version")?.Value);
        }

        [Fact]
        public void UnsupportedPreferredFormatFallsBackToASupportedOne()
        {
            // 400 is not supported, and the compatible format returned for it is 500.
            DataSetConverter.PreferredDataFormats = new Dictionary<ModuleId, short> { [ModuleId.Imp] = 400 };
            Assert.Equal(500, DataSetConverter.GetCompatibleFormat(ModuleId.Imp));
            // 600 is not supported either, and gives 501. These two results are the only fallbacks
            // shown.
            DataSetConverter.PreferredDataFormats[ModuleId.Imp] = 600;
            Assert.Equal(501, DataSetConverter.GetCompatibleFormat(ModuleId.Imp));
            // A supported preference of 500 is returned unchanged.
            DataSetConverter.PreferredDataFormats[ModuleId.Imp] = 500;
            Assert.Equal(500, DataSetConverter.GetCompatibleFormat(ModuleId.Imp));
        }

        [Fact]
        public void TympanogramWithoutPressureIsWrittenAndReadBack()
        {
            // A tympanogram with no ear pressure or gradient, as one imported without them.
            var curve = new TympCurveData { Volume = 1.1, Compliance = 0.7, EarPressure = null, Gradient = null };
            // Three points, with the peak of 0.7 at 0, matching the curve's Compliance.
            curve.Add(new TympDataPoint(-100, 0.2));
            curve.Add(new TympDataPoint(0, 0.7));
            curve.Add(new TympDataPoint(100, 0.3));
            var session = new SimpleSession(ModuleId.Imp, Earside.Right);
            // The collection initializer adds the curve to the data set.
            session.Add(new TympDataSet { curve });

            var stream = DataSetConverter.ConvertToXML(session, null);
            stream.Position = 0;

            // Unwraps the data set, which must be the only one and a TympDataSet, and then its
            // only curve.
            var back = Assert.Single(Assert.IsType<TympDataSet>(Assert.Single(DataSetConverter.LoadFromXML(stream))));
            // The missing ear pressure stays null through writing and reading.
            Assert.Null(back.EarPressure);
            Assert.Equal(3, back.Count);
        }

        [Fact]
        public void DeltaYReflexWithoutSusceptanceIsReadAsTheChangeFromTheBaseline()
        {
            // A reflex curve as another program writes it: conductance changes of 0.1 and 0.3
            // mmho on a baseline G0 of 0.5, all DeltaB zero.
            var line = new ReflexDataLine { Frequency = 1000 };
            // The curve is written with one point, time 0 and value 0.1, in the NumericDelta form
            // that the next step replaces.
            line.Add(new ReflexCurveData { Level = 90, Status = ReflexStatus.Found });
            line[0].Add(new ReflexDataPoint(0, 0.1));
            var session = new SimpleSession(ModuleId.Imp, Earside.Right);
            session.Add(new ReflexDataSet { line });
            // ConvertToXElement returns the element itself, so it can be edited before it is read.
            var xml = DataSetConverter.ConvertToXElement(session, null);
            var ns = XNamespace.Get(Admittance);
            // Single() requires exactly one NumericDelta element. It is replaced by the DeltaY
            // form: B0 0, G0 0.5, and points with DeltaG 0.1 at time 0 and 0.3 at time 0.1.
            xml.Descendants(ns + "NumericDelta").Single().ReplaceWith(new XElement(ns + "DeltaY",
                new XElement(ns + "B0", 0), new XElement(ns + "G0", 0.5), new XElement(ns + "DeltaYPoints",
                    new XElement(ns + "Pt", new XElement(ns + "DeltaG", 0.1), new XElement(ns + "DeltaB", 0), new XElement(ns + "Time", 0)),
                    new XElement(ns + "Pt", new XElement(ns + "DeltaG", 0.3), new XElement(ns + "DeltaB", 0), new XElement(ns + "Time", 0.1)))));

            // LoadFromXML also accepts an XElement. The chain unwraps the only data set, its only
            // line and that line's only curve.
            var back = Assert.Single(Assert.Single(Assert.IsType<ReflexDataSet>(Assert.Single(DataSetConverter.LoadFromXML(xml)))));
            // Impedance is DeltaG itself (0.1, 0.3), not G0 plus DeltaG (0.6, 0.8). The time 0.1
            // reads back as 100, a factor of 1000.
            Assert.Equal(new[] { (0, 0.1), (100, 0.3) }, back.Select(p => (p.Time, p.Impedance)));
        }

        [Fact]
        public void HarmonicDistortionWithTwoHarmonicsIsWrittenAndReadBack()
        {
            // The conditions name the configuration's Noah vendor.
            new TestConfiguration(Path.Combine(Path.GetTempPath(), "NoahData_" + Guid.NewGuid().ToString("N")));
            try
            {
                // Fx1 and Fx2 only, as a point read without Fx3.
                var session = new SimpleSession(ModuleId.Hit, Earside.Right);
                // Each ProbePoint's first and third arguments come back as Frequency and Output in
                // the assertion below.
                session.Add(new HitDataSet<IHitCurveData>(TestId.HarmonicDistortion) { new HarmonicDistortionCurveData(500, 70, new[] { new ProbePoint(500, 0, 95), new ProbePoint(1000, 0, 60) }, 1.5) });

                var stream = DataSetConverter.ConvertToXML(session, null);
                stream.Position = 0;

                var back = Assert.IsType<HarmonicDistortionCurveData>(Assert.Single(Assert.IsType<HitDataSet<IHitCurveData>>(Assert.Single(DataSetConverter.LoadFromXML(stream)))));
                // Only frequency and output are compared, and both points must come back in the
                // order they were written.
                Assert.Equal(new[] { (500, 95.0), (1000, 60.0) }, back.Points.Select(p => (p.Frequency, p.Output)));
            }
            finally
            {
                // Runs even when an assertion fails, so the configuration never leaks into other
                // tests.
                SuiteProps.Configuration = null;
            }
        }

        [Fact]
        public void UnknownDocumentIsNotRead()
        {
            // The string overload returns null for a root element the converter does not know.
            Assert.Null(DataSetConverter.LoadFromXML("<SomethingElse Version=\"1\" />"));
        }

        [Fact]
        public void AudiogramOutputCodeReadsBackToItsEarAndTransducer()
        {
            // Four transducer pairs times three ear sides give twelve codes, each of which must
            // read back whole.
            var transducers = new[] { (TransducerType.AC, TransducerSubType.Earphone), (TransducerType.AC, TransducerSubType.Inserts), (TransducerType.BC, TransducerSubType.Undefined), (TransducerType.FF, TransducerSubType.Undefined) };
            foreach (var (type, subType) in transducers)
            foreach (var earside in new[] { Earside.Left, Earside.Right, Earside.Both })
            {
                // ToXml gives the code text. It is wrapped in an element because the readers are
                // XElement extensions.
                var code = new XElement("StimulusSignalOutput", new FakeTransducer(type, subType).ToXml(earside));

                // The ear side, type and subtype are each read back by their own extension.
                Assert.Equal((earside, type, subType), (code.ToEarside(), code.ToTransducerType(), code.ToTransducerSubType()));
            }
            // With ignoreSubType, insert phones are written as plain air conduction:
            // "AirConductorLeft".
            Assert.Equal("AirConductorLeft", new FakeTransducer(TransducerType.AC, TransducerSubType.Inserts).ToXml(Earside.Left, ignoreSubType: true));
        }

        [Fact]
        public void TransducerModelCodeDependsOnTheFormat()
        {
            // The lower-case id "tdh39" still gives the code "TDH39".
            Assert.Equal("TDH39", new FakeTransducer("tdh39").ToXml(500));
            // Under format 502, BC81 keeps its own code, B81. Under 500 the same id is written as
            // B71.
            Assert.Equal("B81", new FakeTransducer("BC81").ToXml(502));
            Assert.Equal("B71", new FakeTransducer("BC81").ToXml(500));
            // IP30 has a code under 502; under 500 it falls back to User1. An empty id gives
            // "Unknown".
            Assert.Equal("IP30", new FakeTransducer("IP30").ToXml(502));
            Assert.Equal("User1", new FakeTransducer("IP30").ToXml(500));
            Assert.Equal("Unknown", new FakeTransducer("").ToXml(502));
        }

        [Fact]
        public void StatusAndFittingRuleCodesReadBack()
        {
            // Each of the six statuses must survive being written into a Status element and read
            // back.
            foreach (var status in new[] { AudStatus.Undefined, AudStatus.Normal, AudStatus.NoResponse, AudStatus.DidNotTest, AudStatus.CouldNotTest, AudStatus.AlwaysResponse })
                Assert.Equal(status, new XElement("Status", status.ToXml()).ToStatusAud());

            // Rules that have their own code read back from the code alone, with null as the name.
            foreach (var rule in new[] { FittingPrescriptionType.NalNl1, FittingPrescriptionType.Pogo2, FittingPrescriptionType.Berger })
                Assert.Equal(rule, rule.ToXml().ToFittingPrescriptionType(null));
            // A rule without a code is written as User1 and read back by its name.
            Assert.Equal("User1", FittingPrescriptionType.NalNl2.ToXml());
            // NalNl2 has no code of its own, so reading User1 needs the rule's name. The name is
            // given here in lower case.
            Assert.Equal(FittingPrescriptionType.NalNl2, "User1".ToFittingPrescriptionType("nalnl2"));
        }

        [Fact]
        public void NumbersAreReadAndWrittenInTheInvariantForm()
        {
            // "12.7" read as an int gives 12: the fraction is dropped, not rounded to 13.
            Assert.Equal(12, new XElement("V", "12.7").Convert<int>());
            Assert.Equal(2.5, new XElement("V", "2.5").Convert<double>());
            // Empty text gives the default that was passed in, here -32767.
            Assert.Equal(-32767, new XElement("V", "").Convert(-32767));
            // A null element read as a nullable type gives null rather than an exception.
            Assert.Null(((XElement)null).Convert<int?>());
            // One decimal place, with 1.25 written as "1.3"; a null value is written as "0.0".
            Assert.Equal("1.3", 1.25.ToFractionString());
            Assert.Equal("0.0", ((double?)null).ToFractionString());
        }

        /// <summary>
        /// Implements ITransducer with only Id, Type and SubType carrying values. The calibration
        /// and level methods throw NotSupportedException, so a test fails if the converter code it
        /// calls reaches them.
        /// </summary>
        private class FakeTransducer : ITransducer
        {
            /// <summary>
            /// Used by the model-code test, which needs only the id.
            /// </summary>
            public FakeTransducer(string id) { Id = id; }
            /// <summary>
            /// Used by the output-code test, which needs only the type and subtype.
            /// </summary>
            public FakeTransducer(TransducerType type, TransducerSubType subType) { Type = type; SubType = subType; }

            public string Id { get; }
            public TransducerType Type { get; }
            public TransducerSubType SubType { get; }
            public TransducerFlags Flags => TransducerFlags.None;
            /// <summary>
            /// Every name property returns the id.
            /// </summary>
            public string Name => Id;
            public string LongName => Id;
            public string LocalName => Id;
            public string LongLocalName => Id;
            public string ParentId => null;
            public AudStandard Standard { get; set; }
            public IList<int> Frequencies => new int[0];
            public int[] Impedances => new int[0];
            public int? Impedance => null;
            public IList<ICoupler> Couplers => new ICoupler[0];
            public ICoupler Coupler { get; set; }
            public double GetMaxLevel(SignalType signalType, int frequency, AudioMode audioMode = AudioMode.HL) => throw new NotSupportedException();
            public double GetRETSPL(SignalType signalType, int frequency, bool interpolate = true) => throw new NotSupportedException();
            public double GetRETSPL(AudStandard standard, string couplerId, SignalType signalType, int frequency, bool interpolate = true) => throw new NotSupportedException();
            public double GetSignalCorrection(SignalType signalType, int frequency) => throw new NotSupportedException();
            public double GetTestCorrection(SignalType signalType, int frequency) => throw new NotSupportedException();
            public bool IsCalibrated => false;
            public ITransducerCalibration Calibration { get; set; }
            public double? GetCalibrationLevel(int frequency, AudioMode audioMode = AudioMode.HL, string levelKey = null) => throw new NotSupportedException();
            public IDictionary<string, IDictionary<int, double>> CalibrationLevels => null;
            public double GetCalibrationCorrection(SignalType signalType, int frequency, IEnvironmentalConditions environment = null) => throw new NotSupportedException();
            public double? GetStandardCalibraton(SignalType signalType, int frequency) => throw new NotSupportedException();
            public IDictionary<SignalType, IDictionary<int, double>> StandardCalibration => null;
            public bool IsCalibrating { get; set; }
            public IEqualization GetSpeechEqualization(SpeechEqType eqType) => throw new NotSupportedException();
        }
    }
}
