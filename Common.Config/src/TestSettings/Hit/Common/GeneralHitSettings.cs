/*
 * Holds general analysis and display options for Hit tests as bindable properties, each stored
 * through SetProperty from the Settings base. The attributes on each property give its group,
 * label, minimum access level and editor type for an attribute-driven settings view. Some also
 * limit choices with value lists, excluded values or a slider range. Defaults come from the field
 * initializers, except Standard, which the constructor copies from CultureProps.HitStandard.
 */
#nullable enable

using Common.Config.Attributes;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.SuiteTools;

namespace Common.Config.TestSettings.Hit.Common
{
    public class GeneralHitSettings : Settings
    {
        public GeneralHitSettings()
        {
            // Read once at construction, so a later change to CultureProps.HitStandard does not
            // reach an existing instance.
            m_standard = CultureProps.HitStandard;
        }

        [Group("Advanced_Group")]
        [ExcludedValues(HitStandard.Undefined)]
        [Label("Standard_Group")]
        [AccessLevel(AccessLevel.Manager, false)]
        public HitStandard Standard
        {
            get => m_standard;
            set => SetProperty(value, ref m_standard, nameof(Standard));
        }

        [Group("Advanced_Group")]
        [Label("UseInlineSpeakerEqualization")]
        [AccessLevel(AccessLevel.Manager, false)]
        public bool UseInlineSpeakerCalibration
        {
            get => m_useInlineSpeakerCalibration;
            set => SetProperty(value, ref m_useInlineSpeakerCalibration, nameof(UseInlineSpeakerCalibration));
        }
        
        [Group("View_Group")]
        [Label("InterpolateCurves_Desc")]
        [ExcludedValues(InterpolationMethod.Undefined)]
        [AccessLevel(AccessLevel.Calibrator, false)]
        public InterpolationMethod Interpolate
        {
            get => m_interpolate;
            set => SetProperty(value, ref m_interpolate, nameof(Interpolate));
        }

        [Group("View_Group")]
        [Label("SmoothIndex_Desc")]
        [View(ViewType.Slider, 0, 7)]
        public int SmoothIndex
        {
            get => m_smoothIndex;
            set => SetProperty(value, ref m_smoothIndex, nameof(SmoothIndex));
        }

        [Group("View_Group")]
        [Label("ShowReferenceCurve_Desc")]
        public bool ShowReferenceCurve
        {
            get => m_showReferenceCurve;
            set => SetProperty(value, ref m_showReferenceCurve, nameof(ShowReferenceCurve));
        }

        [Group("View_Group")]
        [Label("Show Full Tone Curve")]
        [AccessLevel(AccessLevel.Technician, false)]
        public bool ShowFullToneCurve
        {
            get => m_showFullToneCurve;
            set => SetProperty(value, ref m_showFullToneCurve, nameof(ShowFullToneCurve));
        }

        [Group("Analyzer_Group")]
        [AvailableValuesList(125, 200, 250, 300, 500)]
        [View(ViewType.ListRadioButton)]
        [Label("ToneSweepStartFrequency_Desc")]
        [AccessLevel(AccessLevel.Manager, false)]
        public int ToneSweepStartFrequency
        {
            get => m_toneSweepStartFrequency;
            set => SetProperty(value, ref m_toneSweepStartFrequency, nameof(ToneSweepStartFrequency));
        }

        [Group("Analyzer_Group")]
        [AvailableValuesList(125, 160, 200, 250, 300)]
        [View(ViewType.ListRadioButton)]
        [Label("Start RMS Calculation from Frequency")]
        [AccessLevel(AccessLevel.Technician, false)]
        public int RmsStartFrequency
        {
            get => m_rmsStartFrequency;
            set => SetProperty(value, ref m_rmsStartFrequency, nameof(RmsStartFrequency));
        }

        [Group("Analyzer_Group")]
        [Label("RMS Weighting")]
        [AccessLevel(AccessLevel.Technician, false)]
        [ExcludedValues(WeightingType.SixDBPerOctave)]
        public WeightingType RmsWeighting
        {
            get => m_rmsWeighting;
            set => SetProperty(value, ref m_rmsWeighting, nameof(RmsWeighting));
        }

        [DoNotShow]
        public double CalibrationSignalLevel
        {
            get => m_calibrationSignalLevel;
            set => SetProperty(value, ref m_calibrationSignalLevel, nameof(CalibrationSignalLevel));
        }

        [DoNotShow]
        public double CalibrationToneLevel
        {
            get => m_calibrationToneLevel;
            set => SetProperty(value, ref m_calibrationToneLevel, nameof(CalibrationToneLevel));
        }

        [Group("Analyzer_Group")]
        [AvailableValuesList(8000, 12500)]
        [View(ViewType.ListRadioButton)]
        [Label("Maximum Calibration Frequency")]
        [AccessLevel(AccessLevel.Technician, false)]
        public int MaxCalibrationFrequency
        {
            get => m_maxCalibrationFrequency;
            set => SetProperty(value, ref m_maxCalibrationFrequency, nameof(MaxCalibrationFrequency));
        }

        private HitStandard m_standard;
        private int m_toneSweepStartFrequency = 250;
        private int m_rmsStartFrequency = 200;
        private int m_maxCalibrationFrequency = 12500;
        private bool m_showReferenceCurve;
        private bool m_showFullToneCurve;
        private InterpolationMethod m_interpolate = InterpolationMethod.Polynomial;
        private int m_smoothIndex = 3;
        /// <summary>
        /// Protected, unlike the other fields, so subclasses can set the weighting directly without
        /// going through SetProperty.
        /// </summary>
        protected WeightingType m_rmsWeighting;

        private double m_calibrationSignalLevel = 94;
        private double m_calibrationToneLevel = 60;
        /// <summary>
        /// Defaults to true, the only boolean option in this class that starts enabled.
        /// </summary>
        private bool m_useInlineSpeakerCalibration = true;
    }
}
