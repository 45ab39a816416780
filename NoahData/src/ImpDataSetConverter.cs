/*
 * Converts impedance measurements (tympanograms and acoustic reflexes) between a session's data
 * sets and an XML tree of NoahImpXElement nodes, in both directions. On export,
 * GenerateXml(ISession) walks the data sets and hands each curve to a per-curve overload, which
 * builds one TympanogramTest or ReflexTest element under a single root. On import, GetDataSet
 * reads the root's child elements and turns each one into a curve through ConvertToTympCurve or
 * ConvertToReflexLine. Reflex lines that share a frequency, output type and signal type are merged
 * into one line. Compliance values are written as integers scaled by 100 with a MilliMho unit, and
 * are divided by 100 when read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Common.Data.Impedance.Reflex;
using Common.Data.Impedance.Tympanometry;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Extensions;

namespace NoahData
{
	/// <summary>
	///     Konvertiert Impedanz-DataSets (Tympanometrie und Reflexe)
	/// </summary>
	internal class ImpDataSetConverter
	{
		/// <summary>
		/// The counters are declared outside the loop, so the caps of 3 tympanograms and 16 reflex
		/// curves apply across all data sets of the session, not per data set. Ordering by TestId
		/// keeps data sets of the same test together.
		/// </summary>
		public static XElement GenerateXml(ISession session)
		{
			var impXElement = new NoahImpXElement("AcousticImpedanceCompleteMeasurement");
			impXElement.SetAttributeValue("Version", 500);

			var countTymp = 0;
			var countReflex = 0;
			foreach (var dataSet in session.OrderBy(n => n.TestId))
			{
				switch (dataSet.TestId)
				{
					case TestId.Tymp:
					{
						if (dataSet is TympDataSet tympDataSet)
							foreach (TympCurveData curveData in tympDataSet)
							{
								// The post-increment compares the old value, so curves 0, 1 and 2
								// are written and a fourth curve sees 3 and is skipped; the
								// counter still rises for skipped curves.
								if (countTymp++ >= 3) continue;
								impXElement.Add(GenerateXml(curveData));
							}
					}
						break;
					case TestId.Reflex:
						if (dataSet is ReflexDataSet reflexDataSet)
							foreach (ReflexDataLine dataLine in reflexDataSet)
							{
								foreach (ReflexCurveData curveData in dataLine)
								{
									// Empty reflex curves are neither written nor counted toward
									// the limit of 16.
									if (curveData.Any())
									{
										if (countReflex++ >= 16) continue;
										impXElement.Add(GenerateXml(curveData, dataLine));
									}
								}
							}
						
							break;
					}
			}

			return impXElement;
		}

		/// <summary>
		/// Builds one TympanogramTest. It writes the compliance curve, then the optional maximum
		/// compliance, canal volume and gradient elements, then the pressure at peak, the result
		/// and the measurement condition.
		/// </summary>
		private static NoahImpXElement GenerateXml(TympCurveData tympCurveData)
		{
			var tympXElement = new NoahImpXElement("TympanogramTest");

			var complianceElement = new NoahImpXElement("ComplianceCurve");
			IEnumerable<TympDataPoint> pressureOrderList = tympCurveData
				.OrderByDescending(p => p.Pressure);

			// Keeps the middle 250 points of the pressure-sorted curve. For example, 300 points
			// skip 25 and take 250, dropping 25 at each end; 301 points also skip 25, so 26 are
			// dropped at the low-pressure end.
			if (tympCurveData.Count > 250)
				pressureOrderList = pressureOrderList
					.Skip((tympCurveData.Count - 250) / 2)
					.Take(250);
			foreach (var dataPoint in pressureOrderList)
			{
				var compliancePointXelement = new NoahImpXElement("CompliancePoint");
				compliancePointXelement.Add(new NoahImpXElement("Pressure",
					TypeConverter.ToFractionString(dataPoint.Pressure, 0)));

				var complianceXElement = new NoahImpXElement("Compliance");
				// The int cast truncates toward zero, so an impedance of 0.456 becomes 45. The
				// second argument is always written as 0.
				complianceXElement.Add(new NoahImpXElement("ArgumentCompliance1",
					(int)(dataPoint.Impedance * 100)));
				complianceXElement.Add(new NoahImpXElement("ArgumentCompliance2", 0));

				compliancePointXelement.Add(complianceXElement);

				complianceElement.Add(compliancePointXelement);
			}

			var complianceUnitXElement = new NoahImpXElement("ComplianceUnit");
			complianceUnitXElement.Add(new NoahImpXElement("ArgumentUnit1", "MilliMho"));
			complianceUnitXElement.Add(new NoahImpXElement("ArgumentUnit2", "MilliMho"));

			complianceElement.Add(complianceUnitXElement);

			tympXElement.Add(complianceElement);

			// Picks the point with the largest Impedance. OrderBy is stable, so among ties the
			// last one in curve order wins. An empty curve gives null, which leaves out both
			// MaximumCompliance and the peak Pressure element.
			var maxCompliance = tympCurveData
				.OrderBy(n => n.Impedance).LastOrDefault();
			if (maxCompliance != null)
			{
				var maximumComplianceXElement =
					new NoahImpXElement("MaximumCompliance");

				var complianceValueXElement =
					new NoahImpXElement("ComplianceValue");
				complianceValueXElement.Add(new NoahImpXElement("ArgumentCompliance1",
					(int)(maxCompliance.Impedance * 100)));
				complianceValueXElement.Add(new NoahImpXElement("ArgumentCompliance2", 0));

				maximumComplianceXElement.Add(complianceValueXElement);

				var complianceUnitMaxXElement =
					new NoahImpXElement("ComplianceUnit");
				complianceUnitMaxXElement.Add(new NoahImpXElement("ArgumentUnit1", "MilliMho"));
				complianceUnitMaxXElement.Add(new NoahImpXElement("ArgumentUnit2", "MilliMho"));

				maximumComplianceXElement.Add(complianceUnitMaxXElement);

				tympXElement.Add(maximumComplianceXElement);
			}

			if (tympCurveData.Volume != null)
			{
				var CanalVolumeXElement =
					new NoahImpXElement("CanalVolume");
				var complianceValueXElement =
					new NoahImpXElement("ComplianceValue");
				complianceValueXElement.Add(new NoahImpXElement("ArgumentCompliance1",
					(int)(tympCurveData.Volume * 100)));
				complianceValueXElement.Add(new NoahImpXElement("ArgumentCompliance2", 0));

				CanalVolumeXElement.Add(complianceValueXElement);

				var complianceUnitMaxXElement =
					new NoahImpXElement("ComplianceUnit");
				complianceUnitMaxXElement.Add(new NoahImpXElement("ArgumentUnit1", "MilliMho"));
				complianceUnitMaxXElement.Add(new NoahImpXElement("ArgumentUnit2", "MilliMho"));

				CanalVolumeXElement.Add(complianceUnitMaxXElement);

				tympXElement.Add(CanalVolumeXElement);
			}
			// A gradient is written only when it is present and nonzero, and it is truncated to an
			// int without the ×100 scaling. The import reads it back with a factor of 1 because of
			// the DekaPascal unit.
			if (tympCurveData.Gradient != null && tympCurveData.Gradient.Value != 0)
			{
				var GradientXElement =
					new NoahImpXElement("Gradient");
				var complianceValueXElement =
					new NoahImpXElement("GradientValue");
				complianceValueXElement.Add(new NoahImpXElement("ArgumentCompliance1",
					(int)tympCurveData.Gradient.Value));
				complianceValueXElement.Add(new NoahImpXElement("ArgumentCompliance2", 0));

				GradientXElement.Add(complianceValueXElement);
				GradientXElement.Add(new NoahImpXElement("GradientUnit", "DekaPascal"));


				tympXElement.Add(GradientXElement);
			}

			if (maxCompliance != null)
			{
				tympXElement.Add(new NoahImpXElement("Pressure",
					TypeConverter.ToFractionString(maxCompliance.Pressure, fractionDigits: 0)));
			}
			if (tympCurveData.TympResultType != TympResultType.Undefined)
			{
				tympXElement.Add(new NoahImpXElement("Result", TypeConverter.ToXml(tympCurveData.TympResultType)));
			}

			var measurementCondition = new NoahImpXElement("MeasurementCondition");
			// A missing or zero sweep speed is written as -32767, and ConvertToTympCurve maps that
			// value back to null.
			measurementCondition.Add(new NoahImpXElement("SweepSpeed",
				tympCurveData.SweepSpeed == null || tympCurveData.SweepSpeed == 0
					? -32767
					: (int)tympCurveData.SweepSpeed.Value));
			// The record mode is always Compensated, so on import no canal volume is subtracted
			// from these points.
			measurementCondition.Add(new NoahImpXElement("RecordMode", "Compensated"));
			// A probe frequency of 0 is replaced by 226. The reflex import uses the same 226 as
			// its fallback.
			measurementCondition.Add(new NoahImpXElement("ProbeFrequency",
				tympCurveData.ProbeFrequency != 0
					? tympCurveData.ProbeFrequency
					: 226));
			tympXElement.Add(measurementCondition);

			return tympXElement;
		}
		
		/// <summary>
		/// Builds one ReflexTest from a single curve of a line. The signal settings, pressure,
		/// probe frequency and volume come from the line; the level and status come from the curve.
		/// </summary>
		private static object GenerateXml(ReflexCurveData curveData, ReflexDataLine reflexDataLine)
		{
			var reflexXelement = new NoahImpXElement("ReflexTest");

			var reflexCurveXElement = new NoahImpXElement("ReflexCurve");

			var count = 0;
			foreach (var dataPoint in curveData)
			{
				// Only the first 128 points are written, and the rest are skipped.
				if (count++ >= 128) continue;

				var reflexPointXElement = new NoahImpXElement("ReflexPoint");
				// Time is divided by 1000 and formatted with three fraction digits, so 1234
				// becomes 1.234. ConvertToReflexLine multiplies it by 1000 again.
				reflexPointXElement.Add(new NoahImpXElement("Time",
					TypeConverter.ToFractionString(dataPoint.Time / 1000.0, fractionDigits: 3)));

				var reflexCompliance =
					new NoahImpXElement("Compliance");
				reflexCompliance.Add(new NoahImpXElement("ArgumentCompliance1",
					(int)(dataPoint.Impedance * 100)));
				reflexCompliance.Add(new NoahImpXElement("ArgumentCompliance2", 0));

				reflexPointXElement.Add(reflexCompliance);
				reflexCurveXElement.Add(reflexPointXElement);
			}

			var complianceUnitXElement = new NoahImpXElement("ComplianceUnit");
			complianceUnitXElement.Add(new NoahImpXElement("ArgumentUnit1", "MilliMho"));
			complianceUnitXElement.Add(new NoahImpXElement("ArgumentUnit2", "MilliMho"));

			reflexCurveXElement.Add(complianceUnitXElement);

			reflexXelement.Add(reflexCurveXElement);

			// A curve counts as found only if Status.IsFound() is true. The import maps exactly 1
			// back to ReflexStatus.Found.
			reflexXelement.Add(new NoahImpXElement("ResultOfReflexTest", curveData.Status.IsFound() ? 1 : 0));

			var impMeasurementCondition =
				new NoahImpXElement("ImpedanceMeasurementCondition");
			impMeasurementCondition.Add(new NoahImpXElement("SignalLevel",
				TypeConverter.ToFractionString(curveData.Level, fractionDigits: 1)));
			impMeasurementCondition.Add(new NoahImpXElement("SignalType",
				TypeConverter.ToXml(reflexDataLine.SignalType)));
			impMeasurementCondition.Add(new NoahImpXElement("SignalOutput",
				TypeConverter.ToXml(reflexDataLine.OutputType)));
			impMeasurementCondition.Add(new NoahImpXElement("Frequency", reflexDataLine.Frequency));
			impMeasurementCondition.Add(new NoahImpXElement("Pressure", reflexDataLine.Pressure));
			impMeasurementCondition.Add(new NoahImpXElement("ProbeFrequency",
				reflexDataLine.ProbeFrequency != 0
					? reflexDataLine.ProbeFrequency
					: 226));
			impMeasurementCondition.Add(new NoahImpXElement("TestType", "Reflex"));

			// The CanalVolume element and its unit are always written. Without a Volume it has no
			// ComplianceValue, and ConvertToCanalVolume then reads it as null.
			var CanalVolumeXElement = new NoahImpXElement("CanalVolume");
			if (reflexDataLine.Volume != null)
			{
				var complianceValueXElement =
					new NoahImpXElement("ComplianceValue");
				complianceValueXElement.Add(new NoahImpXElement("ArgumentCompliance1",
					(int)(reflexDataLine.Volume*100)));
				complianceValueXElement.Add(new NoahImpXElement("ArgumentCompliance2", 0));

				CanalVolumeXElement.Add(complianceValueXElement);
			}
			var complianceUnitMaxXElement =
				new NoahImpXElement("ComplianceUnit");
			complianceUnitMaxXElement.Add(new NoahImpXElement("ArgumentUnit1", "MilliMho"));
			complianceUnitMaxXElement.Add(new NoahImpXElement("ArgumentUnit2", "MilliMho"));

			CanalVolumeXElement.Add(complianceUnitMaxXElement);

			impMeasurementCondition.Add(CanalVolumeXElement);


			reflexXelement.Add(impMeasurementCondition);

			return reflexXelement;
		}

		#region Convert to NOA Data

		/// <summary>
		/// Only direct child elements are read, and unknown names are ignored. At most one
		/// TympDataSet and one ReflexDataSet are created. The tymp set is created before conversion
		/// because ConvertToTympCurve builds its curve through CreateCurve, so it stays in the
		/// result even if none of its curves convert.
		/// </summary>
		public static IEnumerable<IDataSet> GetDataSet(XElement element)
		{
			var list = new List<IDataSet>();
			TympDataSet tympDataSet = null;
			ReflexDataSet reflexDataSet = null;
			foreach (var xNode in element.Nodes())
			{
				if (!(xNode is XElement xElement)) continue;

				switch (xElement.Name.LocalName)
				{
					case "TympanogramTest":
					{
						if (tympDataSet == null)
						{
							tympDataSet = new TympDataSet();
							list.Add(tympDataSet);
						}

						var curve = ConvertToTympCurve(xElement, tympDataSet);
						// Inside the foreach, continue moves to the next node, which here has the
						// same effect as break.
						if (curve == null) continue;
						tympDataSet.Add(curve);
						break;
					}
					case "ReflexTest":
					{
						// The reflex set is created only after a line converts, so the result
						// never holds an empty reflex set.
						var reflexLine = ConvertToReflexLine(xElement);
						if (reflexLine == null)
							continue;
						if (reflexDataSet == null)
						{
							reflexDataSet = new ReflexDataSet();
							list.Add(reflexDataSet);
						}

						AddReflexDataLine(reflexDataSet, reflexLine);
						break;
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Lines match on Frequency, OutputType and SignalType only. When they merge, the pressure,
		/// probe frequency and volume of the existing line are kept.
		/// </summary>
		private static void AddReflexDataLine(ReflexDataSet reflexDataSet, ReflexDataLine reflexDataLine)
		{
			var dataLine = reflexDataSet
				.FirstOrDefault(l => 
					l.Frequency == reflexDataLine.Frequency && 
					l.OutputType == reflexDataLine.OutputType &&
					l.SignalType == reflexDataLine.SignalType);

			if (dataLine != null)
			{
				dataLine.AddRange(reflexDataLine);

				// The merged curves are rebuilt in ascending Level order. For example, existing
				// levels 90 and 100 plus a new 95 give 90, 95, 100.
				var curveList = dataLine.OrderBy(d => d.Level).ToList();
				dataLine.Clear();

				foreach (var dataCurve in curveList)
				{
					dataLine.Add(dataCurve);
				}
			}
			else
			{
				reflexDataSet.Add(reflexDataLine);
			}
		}

		/// <summary>
		/// Each ReflexTest yields a line holding exactly one curve. The method returns null when
		/// TestType is missing, Decay or Latency.
		/// </summary>
		private static ReflexDataLine ConvertToReflexLine(XElement xElement)
		{
			var reflexDataLine = new ReflexDataLine();

			var xImpCond = xElement.NoahImpElement("ImpedanceMeasurementCondition");
			var type = xImpCond?.NoahImpElement("TestType")?.Value;

			if (type == null || type == "Decay" || type == "Latency") return null;

			// A missing Frequency falls back to -1, Pressure to 0 and ProbeFrequency to 226.
			reflexDataLine.Frequency = TypeConverter.Convert(xImpCond?.NoahImpElement("Frequency"), -1);
			reflexDataLine.SignalType = TypeConverter.ToImpSignalType(xImpCond?.NoahImpElement("SignalType"));
			reflexDataLine.OutputType = TypeConverter.ToImpOutputType(xImpCond?.NoahImpElement("SignalOutput"));
			reflexDataLine.Pressure = TypeConverter.Convert(xImpCond?.NoahImpElement("Pressure"), 0);
			reflexDataLine.ProbeFrequency = TypeConverter.Convert(xImpCond?.NoahImpElement("ProbeFrequency"),
				226);
			reflexDataLine.Volume = ConvertToCanalVolume(xImpCond, reflexDataLine.ProbeFrequency);

			var xReflexCurve = xElement.NoahImpElement("ReflexCurve");
			// This passes the ArgumentUnit1 element itself. ConvertCompliance accepts either that
			// element or its ComplianceUnit parent.
			var xUnit = xReflexCurve.NoahImpElement("ComplianceUnit")?.NoahImpElement("ArgumentUnit1");

			var curveData = new ReflexCurveData();
			reflexDataLine.Add(curveData);

			foreach (var xPoint in xReflexCurve.NoahImpElements("ReflexPoint"))
			{
				var xCompliance = xPoint.NoahImpElement("Compliance");
				// The ?? 0 means a ReflexPoint without Compliance is still added, with impedance
				// 0, so the null check that follows always passes.
				double? ic = ConvertCompliance(xCompliance, xUnit) ?? 0;
				if (ic != null)
				{
					curveData.Add(new ReflexDataPoint()
					{
						Time = (int)(TypeConverter.Convert(xPoint.NoahImpElement("Time"), 0.0) * 1000.0),
						Impedance = ic.Value
					});
				}
			}

			// Max throws on an empty sequence, so the maximum is only taken when the ReflexCurve
			// has ReflexPoint elements.
			if (curveData.Any())
				curveData.MaxImpedanceLevel = curveData.Max(n => n.Impedance);
			// Level defaults to 0, and any ResultOfReflexTest other than 1, including a missing
			// one, gives NotFound.
			curveData.Level = TypeConverter.Convert(xImpCond?.NoahImpElement("SignalLevel"), 0);
			curveData.Status = TypeConverter.Convert(xElement.NoahImpElement("ResultOfReflexTest"), 0) == 1
				? ReflexStatus.Found
				: ReflexStatus.NotFound;

			return reflexDataLine;
		}

		/// <summary>
		/// Reads both compliance arguments and divides each by 100, ignoring any unit. It returns
		/// false, with both outputs null, only when the Compliance element is missing.
		/// </summary>
		private static bool ReadCompliance(XElement xCompliance, out double? real, out double? img)
		{
			real = img = null;

			if (xCompliance == null)
				return false;

			real = TypeConverter.Convert(xCompliance.NoahImpElement("ArgumentCompliance1"), 0.0);
			img = TypeConverter.Convert(xCompliance.NoahImpElement("ArgumentCompliance2"), 0.0);

			if (real != null)
				real /= 100;

			if (img != null)
				img /= 100;

			return true;
		}

		/// <summary>
		/// Returns the magnitude of the two arguments divided by a factor. The factor is 100, or 1
		/// when the unit text is DekaPascal. For example, 300 and 400 in MilliMho give sqrt(3² +
		/// 4²) = 5.0. Without a unit element nothing is read, and the result is null.
		/// </summary>
		private static double? ConvertCompliance(XElement xCompliance, XElement xComplianceUnit)
		{
			if (xCompliance == null) return null;

			double? compliance1 = null;
			double? compliance2 = null;
			var factor = 100.0;

			// Handles both shapes of input: when handed a ComplianceUnit, it descends to
			// ArgumentUnit1; when already handed ArgumentUnit1, it finds no child and uses the
			// element as is.
			var xUnit = xComplianceUnit?.NoahImpElement("ArgumentUnit1");
			if (xUnit != null)
				xComplianceUnit = xUnit;

			if (xComplianceUnit != null)
			{
				compliance1 = TypeConverter.Convert(xCompliance.NoahImpElement("ArgumentCompliance1"), 0.0);
				compliance2 = TypeConverter.Convert(xCompliance.NoahImpElement("ArgumentCompliance2"), 0.0);

				var unit = xComplianceUnit.Value;

				if (unit == "DekaPascal")
					factor = 1;
			}

			if (compliance1 != null)
				return compliance2 != null
					? Math.Sqrt(Math.Pow(compliance1.Value / factor, 2) + Math.Pow(compliance2.Value / factor, 2))
					: (compliance1.Value / factor);

			return null;
		}

		/// <summary>
		/// Returns null when the element has no CanalVolume/ComplianceValue, for example on a
		/// reflex export that had no volume.
		/// </summary>
		private static double? ConvertToCanalVolume(XElement xElement, int probeFrequency = 226)
		{
			var xVol = xElement.NoahImpElement("CanalVolume");
			var xCompliance = xVol?.NoahImpElement("ComplianceValue");

			if (xCompliance == null)
				return null;

			var xComplianceUnit = xVol.NoahImpElement("ComplianceUnit")
				?.NoahImpElement("ArgumentUnit1");

			return ConvertCompliance(xCompliance, xComplianceUnit);
		}

		/// <summary>
		/// Returns null when there is no canal volume or no usable point, and GetDataSet then drops
		/// the curve. Exported curves with a null Volume therefore do not read back.
		/// </summary>
		private static TympCurveData ConvertToTympCurve(XElement xElement, TympDataSet tympDataSet)
		{
			var curveData = tympDataSet.CreateCurve();

			var xMeasure = xElement.NoahImpElement("MeasurementCondition");
			// Unlike the reflex path, a missing probe frequency falls back to 0 here, not 226.
			curveData.ProbeFrequency = TypeConverter.Convert(xMeasure.NoahImpElement("ProbeFrequency"), 0);

			// Any RecordMode other than exactly NonCompensated, including a missing one, counts as
			// compensated.
			var compensated = xMeasure.NoahImpElement("RecordMode")?.Value != "NonCompensated";

			var vol = ConvertToCanalVolume(xElement, curveData.ProbeFrequency);

			if (vol == null) return null;

			curveData.Volume = vol.Value;

			curveData.SweepSpeed =
				TypeConverter.Convert<int?>(xMeasure.NoahImpElement("SweepSpeed"), default);

			if (curveData.SweepSpeed == -32767 || curveData.SweepSpeed == 0)
				curveData.SweepSpeed = null;

			var curves = xElement
				.NoahImpElement("ComplianceCurve")
				.NoahImpElements("CompliancePoint");

			foreach (var xPoint in curves)
			{
				var pressure = TypeConverter.Convert(xPoint.NoahImpElement("Pressure"), 0);

				// Points whose pressure is the -32767 marker are skipped.
				if (pressure == -32767)
					continue;

				var xCompliance = xPoint.NoahImpElement("Compliance");
				ReadCompliance(xCompliance, out var real, out var img);

				if (real != null)
					curveData.Add(new TympDataPoint(pressure, real.Value, img ?? 0));
			}

			// If any point has a nonzero Phase, every point's Impedance is recomputed with
			// CalcModulus. Non-compensated curves then have the canal volume subtracted from every
			// point.
			var phaseAssigned = curveData.Any(p => p.Phase != 0);

			foreach (var point in curveData)
			{
				if (phaseAssigned)
					point.Impedance = point.CalcModulus();

				if (!compensated && vol != null)
					point.Impedance -= vol.Value;
			}

			if (curveData.Count == 0)
				return null;

			double? compliance = null;

			var xComp = xElement.NoahImpElement("MaximumCompliance");
			compliance = ConvertCompliance(xComp?.NoahImpElement("ComplianceValue"),
				xComp?.NoahImpElement("ComplianceUnit"));

			// A MaximumCompliance from the file takes precedence; otherwise the value is computed
			// from the points.
			if (compliance != null)
				curveData.Compliance = compliance.Value;
			else
				curveData.CalculateCompliance();

			curveData.TympResultType =
				TypeConverter.ToImpTympResultType(xElement.NoahImpElement("Result"));

			var xPress = xElement.NoahImpElement("Pressure");
			// EarPressure is set only when a Pressure element exists, and otherwise keeps the
			// value CreateCurve gave it.
			if (xPress != null)
				curveData.EarPressure = TypeConverter.Convert<int?>(xPress, default);

			var xGrad = xElement.NoahImpElement("Gradient");
			// The DekaPascal unit makes the factor 1, so an exported gradient of 35 reads back as
			// 35. A missing Gradient becomes 0, which the export treats as absent.
			curveData.Gradient = ConvertCompliance(
				xGrad?.NoahImpElement("GradientValue"),
				xGrad?.NoahImpElement("GradientUnit")) ?? 0;

			return curveData;
		}

		#endregion
	}
}
