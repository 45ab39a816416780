/*
 * Turns the tinnitus points of a session into an XML element in the tinnitus measurement schema,
 * and strips nil elements from serializer output. GenerateXml keeps one point per ear from all
 * tinnitus data sets. For each ear it builds a pitch match, a loudness match and a minimum masking
 * level entry. Each of these builds its intensity and measurement conditions with the shared
 * helpers. The filled object is serialized to a string with XmlSerializer and parsed back into an
 * XElement.
 */
using Common.Data.Common;
using Common.Data.Tinnitus;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Math;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace NoahData
{
	internal class TinnitusDataSetConverter
	{
		
		public static XElement GenerateXml(ISession session)
		{
			// A session without data gives null rather than an empty element.
			if (!session.HasData)
			{
				return null;
			}

			var result = new XSD.Tinnitus.TinnitusMeasurementData();
			// Later points overwrite earlier ones, so only the last point per ear across all data
			// sets survives. For example, a left point followed by a binaural point leaves the
			// binaural point under both keys.
			var points = new Dictionary<Earside, TinnitusPoint>();
			foreach (var dataSet in session)
			{
				if (dataSet is TinnitusDataSet tdset)
				{
					foreach (var point in tdset)
					{
						if (point.Earside.IsBinaural())
						{
							points[Earside.Left] = point;
							points[Earside.Right] = point;
						}
						else
						{
							points[point.Earside] = point;
						}
					}
				}
			}

			var pitchMatch = new List<XSD.Tinnitus.TinnitusPitchMatch_Type>();
			var loudnessMatch = new List<XSD.Tinnitus.TinnitusLoudnessMatch_Type>();
			var mml = new List<XSD.Tinnitus.MinimumMaskingLevel_Type>();
			// Each ear gives at most one entry of each kind. A kind is skipped when the point has
			// no value for that ear.
			foreach (var point in points)
			{
				var ppm = GeneratePitchMatchXML(point.Key, point.Value);
				if (ppm != null)
				{
					pitchMatch.Add(ppm);
				}
				var pml = GenerateLoudnessMatchXML(point.Key, point.Value);
				if (pml != null)
				{
					loudnessMatch.Add(pml);
				}
				var mmlxml = GenerateMmlXML(point.Key, point.Value);
				if (mmlxml != null)
				{
					mml.Add(mmlxml);
				}
			}
			// The arrays are assigned only when non-empty, so a kind with no entries leaves its
			// property null.
			if (pitchMatch.Any())
			{
				result.TinnitusPitchMatch = pitchMatch.ToArray();
			}
			if (loudnessMatch.Any())
			{
				result.TinnitusLoudnessMatch = loudnessMatch.ToArray();
			}
			if (mml.Any())
			{
				result.MinimumMaskingLevel = mml.ToArray();
			}
			return XElement.Parse(Serialize(result));
		}

		private static XSD.Tinnitus.TinnitusPitchMatch_Type[] GeneratePitchMatchXML(TinnitusDataSet dataSet)
		{
			List<XSD.Tinnitus.TinnitusPitchMatch_Type> xmlPitchMatch = new List<XSD.Tinnitus.TinnitusPitchMatch_Type>();
			foreach (TinnitusPoint point in dataSet)
			{
				// A binaural point is split into a left and a right entry; the method returns null
				// when no entry was produced.
				if (point.Earside.IsBinaural())
				{
					var ppm = GeneratePitchMatchXML(Earside.Left, point);
					if (ppm != null)
					{
						xmlPitchMatch.Add(ppm);
					}
					ppm = GeneratePitchMatchXML(Earside.Right, point);
					if (ppm != null)
					{
						xmlPitchMatch.Add(ppm);
					}
				}
				else
				{
					var ppm = GeneratePitchMatchXML(point.Earside, point);
					if (ppm != null)
					{
						xmlPitchMatch.Add(ppm);
					}
				}
			}
			if (xmlPitchMatch.Any() == false)
			{
				return null;
			}
			return xmlPitchMatch.ToArray();
		}

		private static XSD.Tinnitus.TinnitusPitchMatch_Type GeneratePitchMatchXML(Earside earside, TinnitusPoint point)
		{
			// A null point, or no level for this ear, means no pitch match; the level becomes the
			// stimulus intensity.
			if (point?.GetLevel(earside) == null)
			{
				return null;
			}

			var xmlPm = new XSD.Tinnitus.TinnitusPitchMatch_Type();
			xmlPm.MeasurementPoint = new XSD.Tinnitus.MeasurementFrequencyPoint_Type();
			// Rounds half away from zero, so 1000.5 gives 1001. The rounded value is also the
			// centre frequency for the bandwidth limits below.
			var stimulusFreq = (int)Math.Round(point.Frequency, MidpointRounding.AwayFromZero);
			xmlPm.MeasurementPoint.StimulusFrequency = stimulusFreq;
			var xmlStimIntensity = GenerateIntensity(point, point.GetLevel(earside).Value);
			xmlPm.MeasurementPoint.StimulusIntensity = new XSD.Tinnitus.Intensity_Type[] { xmlStimIntensity };
			if (point.PitchNoiseShape?.Any() == true)
			{
				// Needs PitchNoiseLo and PitchNoiseHi to have values whenever a noise shape is
				// present, because .Value throws otherwise.
				var bwAbsoluteLimit = CommonCalc.BandwidthToFrequency((double)stimulusFreq, (point.PitchNoiseLo.Value.Bandwidth, point.PitchNoiseHi.Value.Bandwidth));
				// Slopes are rounded to three decimals and then raised to at least 0.001. For
				// example, 0.0004 rounds to 0 and is stored as 0.001.
				var bandwidth = new XSD.Tinnitus.Bandwidth_Type()
				{
					LowerLimit = (decimal)Math.Round(bwAbsoluteLimit.Item1, 3, MidpointRounding.AwayFromZero),
					UpperLimit = (decimal)Math.Round(bwAbsoluteLimit.Item2, 3, MidpointRounding.AwayFromZero),
					LowerSlope = (decimal)Math.Max(Math.Round(point.PitchNoiseLo.Value.Slope, 3, MidpointRounding.AwayFromZero), 0.001),
					UpperSlope = (decimal)Math.Max(Math.Round(point.PitchNoiseHi.Value.Slope, 3, MidpointRounding.AwayFromZero), 0.001),
				};
				xmlPm.MeasurementPoint.StimulusBandwidth = bandwidth;
			}
			// The pulse duration is written only when PulseTime has a value.
			if (point.PulseTime is double pulseTime)
			{
				xmlPm.MeasurementPoint.StimulusPulseDuration = (decimal)pulseTime;
			}
			xmlPm.MeasurementConditions = GenerateMeasurementConditions(point);
			xmlPm.MatchingSuccess = TypeConverter.ToTinnitusMatchSuccess(point.MatchingSuccess);
			return xmlPm;
		}

		private static XSD.Tinnitus.TinnitusLoudnessMatch_Type GenerateLoudnessMatchXML(Earside earside, TinnitusPoint point)
		{
			// Loudness matches use the ear's threshold, and a missing threshold gives null.
			if (point?.GetThreshold(earside) == null)
			{
				return null;
			}

			var xmlLm = new XSD.Tinnitus.TinnitusLoudnessMatch_Type();
			xmlLm.MeasurementPoint = new XSD.Tinnitus.MeasurementIntensityPoint_Type();
			xmlLm.MeasurementPoint.StimulusFrequency = (int)Math.Round(point.Frequency, MidpointRounding.AwayFromZero);
			var xmlStimIntensity = GenerateIntensity(point, point.GetThreshold(earside).Value);
			xmlLm.MeasurementPoint.StimulusIntensity = new XSD.Tinnitus.Intensity_Type[] { xmlStimIntensity };
			xmlLm.MeasurementConditions = GenerateMeasurementConditions(point);
			return xmlLm;
		}

		private static XSD.Tinnitus.MinimumMaskingLevel_Type GenerateMmlXML(Earside earside, TinnitusPoint point)
		{
			if (point?.GetMml(earside) == null)
			{
				return null;
			}

			var xmlMml = new XSD.Tinnitus.MinimumMaskingLevel_Type();
			xmlMml.MeasurementPoint = new XSD.Tinnitus.MeasurementIntensityPoint_Type();
			var stimulusFreq = (int)Math.Round(point.Frequency, MidpointRounding.AwayFromZero);
			xmlMml.MeasurementPoint.StimulusFrequency = stimulusFreq;
			var xmlStimIntensity = GenerateIntensity(point, point.GetMml(earside).Value);
			xmlMml.MeasurementPoint.StimulusIntensity = new XSD.Tinnitus.Intensity_Type[] { xmlStimIntensity };
			// Minimum masking levels use the ear's MML value and report pink noise instead of the
			// default tone.
			xmlMml.MeasurementConditions = GenerateMeasurementConditions(point, XSD.Tinnitus.Signal_Types.PinkNoise);
			return xmlMml;
		}

		private static XSD.Tinnitus.Intensity_Type GenerateIntensity(TinnitusPoint point, double level)
		{
			var result = new XSD.Tinnitus.Intensity_Type();
			// Decimal Math.Round without a mode rounds half to even, so a level of 12.25 becomes
			// 12.2.
			result.Intensity = Math.Round((decimal)level, 1);
			// SPL is used when the audio mode is SPL; every other mode is reported as SL.
			result.Unit = point.AudioMode.IsSPL() ? XSD.Tinnitus.SignalUnit_Type.SPL : XSD.Tinnitus.SignalUnit_Type.SL;
			return result;
		}

		private static XSD.Tinnitus.MeasurementConditions_Type GenerateMeasurementConditions(TinnitusPoint point,
			XSD.Tinnitus.Signal_Types? signalType = null)
		{
			var conditions = new XSD.Tinnitus.MeasurementConditions_Type();
			conditions.StimulusSignalType = new XSD.Tinnitus.Signal_Type() { Signal_Types = signalType ?? XSD.Tinnitus.Signal_Types.Tone };
			// The output side comes from the point's own Earside, not the ear passed to the
			// generators. Both entries built from one binaural point therefore get the same output
			// value.
			conditions.StimulusSignalOutput = point.Earside.IsLeft() ? XSD.Tinnitus.SignalOutput_Type.Left : XSD.Tinnitus.SignalOutput_Type.Right;
			return conditions;
		}
		
		public static IEnumerable<IDataSet> GetDataSet(XElement element)
		{
			return null;
		}

		private static string Serialize(XSD.Tinnitus.TinnitusMeasurementData data)
		{
			// A null object gives an empty string instead of throwing.
			if (data == null)
			{
				return string.Empty;
			}
			// The namespace argument is the default namespace for the serialized root and its
			// elements.
			var xmlSerializer = new XmlSerializer(typeof(XSD.Tinnitus.TinnitusMeasurementData), "http://www.himsa.com/measurement/Tinnitus/500");
			using (var stringWriter = new StringWriter())
			{
				using (XmlWriter writer = XmlWriter.Create(stringWriter))
				{
					xmlSerializer.Serialize(writer, data);
					return stringWriter.ToString();
				}
			}
		}

		private static XSD.Tinnitus.TinnitusMeasurementData Deserialize(XElement element)
		{
			var xmlSerializer = new XmlSerializer(typeof(XSD.Tinnitus.TinnitusMeasurementData));
			return (XSD.Tinnitus.TinnitusMeasurementData)xmlSerializer.Deserialize(element.CreateReader());
		}

		/// <summary>
		/// Remove all nil elements from an XML text. Needed for the output from the XML
		/// serializer.
		/// </summary>
		public static string RemoveNils(string xmlContent, string schemePrefix = "xsi")
		{
			var document = new XmlDocument();
			document.LoadXml(xmlContent);

			var manager = new XmlNamespaceManager(document.NameTable);
			bool nsFound = false;
			// Only attributes on the root element are searched, for an xmlns declaration whose
			// local name matches schemePrefix, ignoring case. The first match binds that prefix in
			// the manager.
			foreach (XmlAttribute attr in document.DocumentElement.Attributes)
			{
				if (attr.Prefix.Equals(@"xmlns", StringComparison.InvariantCultureIgnoreCase) && attr.LocalName.Equals(schemePrefix, StringComparison.InvariantCultureIgnoreCase))
				{
					manager.AddNamespace(attr.LocalName, attr.Value);
					nsFound = true;
					break;
				}
			}

			// Without that declaration the prefix cannot be resolved, so the input is returned
			// unchanged.
			if (nsFound)
			{
				// Selects every element, at any depth, whose nil attribute under that prefix
				// equals 'true'.
				var nilNodes = document.SelectNodes("//*[@" + schemePrefix + ":nil='true']", manager);
				foreach (XmlNode node in nilNodes)
				{
					node.ParentNode.RemoveChild(node);
				}

				// The result is the document re-serialized, not the original text.
				return document.InnerXml;
			}

			return xmlContent;
		}
	}
}
