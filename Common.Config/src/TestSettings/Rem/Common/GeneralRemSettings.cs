/*
 * Stores the real-ear module's display, calibration-window, calibration-level and analyzer
 * options, together with two nested settings objects for the free-field speaker and the speech
 * material. Every simple property wraps one field and sends writes through the base SetProperty,
 * while attributes choose the group, label, access level and allowed values in the settings view.
 * The nested objects carry JsonProperty, so they are saved and restored along with the simple
 * values.
 */
using System.Windows;
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Rem.Common
{
	/// <summary>
	/// Real-ear display, calibration and analyzer options, plus the nested speaker and
	/// speech-material settings.
	/// </summary>
	public class GeneralRemSettings : Settings
	{
		#region Fields
		private bool m_useDualPlot = true;
		private bool m_show5dBLines = true;
		/// <summary>
		/// Cubic is the default, and Monotone is the only other method the view offers; curve
		/// interpolation itself is switched on by default.
		/// </summary>
		private InterpolationMethod m_interpolationMethod = InterpolationMethod.Cubic;
		private bool m_interpolateCurves = true;
		/// <summary>
		/// The default of 3 lies inside the slider's 0 to 7 range; the setter does not clamp, so
		/// code can still store a value outside it.
		/// </summary>
		private int m_smoothIndex = 3;
		private bool m_useTargetColors;
		private bool m_showReferenceCurve;
		/// <summary>
		/// Ansi is the default and, with Verifit, one of only two ratios offered.
		/// </summary>
		private GraphRatio m_graphRatio = GraphRatio.Ansi;
		// not user setting, but left Settings in order to read pervious installed Settings.
		private Rect m_compactWindowPosition = new Rect(new Point(0, 0), new Point(639, 479));
		/// <summary>
		/// A Rect built from two corners spans them: (30,30) to (850,450) gives a window 820 wide
		/// and 420 high at offset 30,30.
		/// </summary>
		private Rect m_tubeCalibrationWindowPosition = new Rect(new Point(30, 30), new Point(850, 450));
		/// <summary>
		/// Calibration signal and tone levels are not shown in the settings view; the defaults are
		/// 94 and 60.
		/// </summary>
		private double m_calibrationSignalLevel = 94;
		private double m_calibrationToneLevel = 60;
		/// <summary>
		/// On by default; its property is placed in Advanced_Group even though it sits in the
		/// analyzer region.
		/// </summary>
		private bool m_linkMeasurements = true;
		/// <summary>
		/// Left null here and filled by the property getter on first read or by deserialization.
		/// </summary>
		private FFSpeakerSettings m_ffSpeakerSettings;
		// Analyzer_Group
		private WeightingType m_rmsWeighting = WeightingType.B;
		private SpeechMaterialSettings m_speechMaterialSettings;
		#endregion

		#region Properties

		#region VIEW GROUP

		[Group("View_Group")]
		[Label("UseDualPlot_Desc")]
		public bool UseDualPlot
		{
			get
			{
				return m_useDualPlot;
			}
			set
			{
				SetProperty(value, ref m_useDualPlot);
			}
		}

		[Group("View_Group")]
		[Label("Show5dBLevels_Desc")]
		public bool Show5dBLines
		{
			get
			{
				return m_show5dBLines;
			}
			set
			{
				SetProperty(value, ref m_show5dBLines);
			}
		}

		[Group("View_Group")]
		[Label("InterpolateCurves_Desc")]
		[AccessLevel(AccessLevel.Technician)]
		public bool InterpolateCurves
		{
			get
			{
				return m_interpolateCurves;
			}
			set
			{
				SetProperty(value, ref m_interpolateCurves);
			}
		}

		/// <summary>
		/// Shown only at Developer access, and limited to the two listed methods.
		/// </summary>
		[Group("View_Group")]
		[Label("Interpolation Methood")]
		[AccessLevel(AccessLevel.Developer, forced: false)]
		[AvailableValuesList(InterpolationMethod.Cubic, InterpolationMethod.Monotone)]
		public InterpolationMethod InterpolationMethod
		{
			get
			{
				return m_interpolationMethod;
			}
			set
			{
				SetProperty(value, ref m_interpolationMethod);
			}
		}

		[Group("View_Group")]
		[Label("SmoothIndex_Desc")]
		[View(ViewType.Slider, 0, 7)]
		[AccessLevel(AccessLevel.Technician)]
		public int SmoothIndex
		{
			get
			{
				return m_smoothIndex;
			}
			set
			{
				SetProperty(value, ref m_smoothIndex);
			}
		}

		[Group("View_Group")]
		[Label("UseTargetColors_Desc")]
		public bool UseTargetColors
		{
			get
			{
				return m_useTargetColors;
			}
			set
			{
				SetProperty(value, ref m_useTargetColors);
			}
		}

		[Group("View_Group")]
		[Label("ShowReferenceCurve_Desc")]
		public bool ShowReferenceCurve
		{
			get
			{
				return m_showReferenceCurve;
			}
			set
			{
				SetProperty(value, ref m_showReferenceCurve);
			}
		}

		[Group("View_Group")]
		[Label("GraphRatio_Desc")]
		[AvailableValuesList(GraphRatio.Ansi, GraphRatio.Verifit)]
		[AccessLevel(AccessLevel.Technician)]
		public GraphRatio GraphRatio
		{
			get
			{
				return m_graphRatio;
			}
			set
			{
				SetProperty(value, ref m_graphRatio);
			}
		}
		#endregion VIEW GROUP

		#region ADVANCED_GROUP/DoNotShow
		[DoNotShow]
		public Rect CompactWindowPosition
		{
			get
			{
				return m_compactWindowPosition;
			}
			set
			{
				SetProperty(value, ref m_compactWindowPosition);
			}
		}

		[DoNotShow]
		public Rect TubeCalibrationWindowPosition
		{
			get
			{
				return m_tubeCalibrationWindowPosition;
			}
			set
			{
				SetProperty(value, ref m_tubeCalibrationWindowPosition);
			}
		}

		[DoNotShow]
		public double CalibrationSignalLevel
		{
			get
			{
				return m_calibrationSignalLevel;
			}
			set
			{
				SetProperty(value, ref m_calibrationSignalLevel);
			}
		}

		[DoNotShow]
		public double CalibrationToneLevel
		{
			get
			{
				return m_calibrationToneLevel;
			}
			set
			{
				SetProperty(value, ref m_calibrationToneLevel);
			}
		}
		#endregion ADVANCED_GROUP/DoNotShow

		#region ANALYZER_GROUP
		[Group("Advanced_Group")]
		[Label("LinkMeasurements_Desc")]
		[AccessLevel(AccessLevel.Technician)]
		public bool LinkMeasurements
		{
			get
			{
				return m_linkMeasurements;
			}
			set
			{
				SetProperty(value, ref m_linkMeasurements);
			}
		}

		/// <summary>
		/// WeightingType.None is excluded, so every other weighting is offered; the default is B.
		/// </summary>
		[Group("Analyzer_Group")]
		[Label("RMS Weighting")]
		[AccessLevel(AccessLevel.Developer)]
		[ExcludedValues(WeightingType.None)]
		public WeightingType RmsWeighting
		{
			get
			{
				return m_rmsWeighting;
			}
			set
			{
				SetProperty(value, ref m_rmsWeighting);
			}
		}

		#endregion ANALYZER_GROUP

		/// <summary>
		/// JsonProperty lets the serializer assign the saved object through the private setter, so
		/// stored speaker settings replace the lazily created default instead of being lost.
		/// </summary>
		[DoNotShow]
		[JsonProperty]
		public FFSpeakerSettings FFSpeakerSettings
		{
			get
			{
				// Created on first access, so callers never see null, even when a saved file lacks
				// this section.
				return m_ffSpeakerSettings ?? (m_ffSpeakerSettings = new FFSpeakerSettings());
			}
			private set
			{
				m_ffSpeakerSettings = value;
			}
		}

		/// <summary>
		/// Deserialized the same way as FFSpeakerSettings, through the private setter enabled by
		/// JsonProperty.
		/// </summary>
		[DoNotShow]
		[JsonProperty]
		public SpeechMaterialSettings SpeechMaterialSettings
		{
			get
			{
				// Same lazy creation as FFSpeakerSettings, so older saved files without this
				// section still load.
				return m_speechMaterialSettings ?? (m_speechMaterialSettings = new SpeechMaterialSettings());
			}
			private set
			{
				m_speechMaterialSettings = value;
			}
		}
		#endregion Properties
	}

}
