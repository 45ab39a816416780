/*
 * Gathers the calibration options kept as root settings: calibrator contact details, the schedule
 * for calibration periods, warnings and denying expired calibrations, and the audiometric
 * standard. It also holds hidden preferences, the equipment record and administrator-only
 * validation tolerances. Each value sits in a private field with a default and is changed through
 * SetProperty, except EquipmentSettings, which assigns its field directly. Attributes on each
 * property tell a settings view how to group, label and edit it, and Clone copies the whole object
 * through JSON.
 */
namespace Common.Config.Suite
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Attributes;
    using Common.Interfaces.Core.Aud;
    using Interfaces.Enums;
    using Seldavex.MvvmTools.Collections;
    using Seldavex.MvvmTools.Converters;
    using Newtonsoft.Json;

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class CalibrationSettings : RootSettings
    {
        /// <summary>
        /// These schedule defaults each lie inside the slider range declared on their property:
        /// 6–24, 5–90 in steps of 5, and 0–30.
        /// </summary>
        private int m_calibrationPeriod = 12;
        private int m_calibrationWarningPeriod = 30;
        private int m_denyExpiredGracePeriod = 7;
        private string m_operatorName;
        private string m_calibratorAddress;
        private string m_calibratorPhoneNumber;
        private string m_calibratorHomepage;
        private bool m_denyExpired;
        private SignalType m_preferredToneSignal = SignalType.Tone;
        private AudioMode m_preferredAudMode = AudioMode.A40mVpa;
        private CalibrationMode m_preferredMode = CalibrationMode.Automatic;
        /// <summary>
        /// Created up front so EquipmentSettings is not null on a new instance unless a null is
        /// assigned later.
        /// </summary>
        private CalibrationEquipmentSettings m_equipmentSettings = new CalibrationEquipmentSettings();
        private AudStandard m_audStandard;
        /// <summary>
        /// The validation defaults of 10, 7, 5 and 10 all fall inside the 5–30 slider range shared
        /// by the four validation properties.
        /// </summary>
        private int m_validationToleranceFromStandard = 10;
        private int m_validationToleranceFromPrevious = 7;
        private int m_validationToleranceFromOppositeSide = 5;
        private int m_validationToneToNbn = 10;
        private string m_calibrationLevelKey;

        [Group("Calibrator_Group")]
        [Label("OperatorName_Desc")]
        [MinWidth(160)]
        public string OperatorName
        {
            get => m_operatorName;
            set => SetProperty(value, ref m_operatorName);
        }

        [Group("Calibrator_Group")]
        [Label("Address_Desc")]
        [MinWidth(300)]
        public string CalibratorAddress
        {
            get => m_calibratorAddress;
            set => SetProperty(value, ref m_calibratorAddress);
        }

        [Group("Calibrator_Group")]
        [Label("PhoneNumber_Desc")]
        [MinWidth(150)]
        public string CalibratorPhoneNumber
        {
            get => m_calibratorPhoneNumber;
            set => SetProperty(value, ref m_calibratorPhoneNumber);
        }

        [Group("Calibrator_Group")]
        [Label("Homepage_Desc")]
        [MinWidth(300)]
        public string CalibratorHomepage
        {
            get => m_calibratorHomepage;
            set => SetProperty(value, ref m_calibratorHomepage);
        }

        [Group("Schedule_Group")]
        [Label("CalibrationPeriod_Desc")]
        [View(ViewType.Slider, 6, 24, 1)]
        public int CalibrationPeriod
        {
            get => m_calibrationPeriod;
            set => SetProperty(value, ref m_calibrationPeriod);
        }

        [Group("Schedule_Group")]
        [Label("WarningPeriod_Desc")]
        [View(ViewType.Slider, 5, 90, 5)]
        public int CalibrationWarningPeriod
        {
            get => m_calibrationWarningPeriod;
            set => SetProperty(value, ref m_calibrationWarningPeriod);
        }

        [DoNotShow]
        public IDictionary<string, string> TransducerCoupler { get; set; } = new Dictionary<string, string>();

        [Group("Schedule_Group")]
        [Label("DenyExpiredCalibrations")]
        public bool DenyExpired
        {
            get => m_denyExpired;
            set => SetProperty(value, ref m_denyExpired);
        }

        [Group("Schedule_Group")]
        [Label("DenyExpiredGracePeriod")]
        [View(ViewType.Slider, 0, 30, 1)]
        [VisibilityBinding(nameof(DenyExpired))]
        public int DenyExpiredGracePeriod
        {
            get => m_denyExpiredGracePeriod;
            set => SetProperty(value, ref m_denyExpiredGracePeriod);
        }

        [Label("Standard")]
        [View(ViewType.ComboBox)]
        [AvailableValuesProperty(nameof(GetAvailableStandards))]
        [AvailableValueNames("Default")]
        public AudStandard AudStandard
        {
            get => m_audStandard;
            set => SetProperty(value, ref m_audStandard);
        }

        private IList<object> GetAvailableStandards
        {
            get
            {
            // Takes every AudStandard value except Undefined, in the ascending order
            // Enum.GetValues returns, and boxes each to object as the list type needs.
            var standards = System.Enum.GetValues(typeof(AudStandard)).Cast<AudStandard>().Where(s => s != AudStandard.Undefined).Cast<object>().ToList();
            // Undefined is then put at index 0, so it is the first choice whatever its place in
            // the enum.
            standards.Insert(0, AudStandard.Undefined);
            return standards;
            }
        }

        /// <summary>
        /// The preferred tone signal, audio mode and calibration mode are hidden from the view and
        /// start as Tone, A40mVpa and Automatic.
        /// </summary>
        [DoNotShow]
        public SignalType PreferredToneSignal
        {
            get => m_preferredToneSignal;
            set => SetProperty(value, ref m_preferredToneSignal);
        }

        [DoNotShow]
        public AudioMode PreferredAudMode
        {
            get => m_preferredAudMode;
            set => SetProperty(value, ref m_preferredAudMode);
        }

        [DoNotShow]
        public CalibrationMode PreferredMode
        {
            get => m_preferredMode;
            set => SetProperty(value, ref m_preferredMode);
        }

        [DoNotShow]
        public string CalibrationLevelKey
        {
            get => m_calibrationLevelKey;
            set => SetProperty(value, ref m_calibrationLevelKey);
        }
        [DoNotShow]
        public CalibrationEquipmentSettings EquipmentSettings
        {
            get => m_equipmentSettings;
            // Assigns the field directly rather than through SetProperty, unlike the other
            // properties here.
            set => m_equipmentSettings = value;
        }

        /// <summary>
        /// The four validation tolerances carry an Administrator access level, share the 5–30
        /// slider, and take their defaults from the fields above.
        /// </summary>
        [AccessLevel(AccessLevel.Administrator, false)]
        [Group("Validation")]
        [Label("Tolerance From Standard Calibration")]
        [View(ViewType.Slider, 5, 30, 1)]
        public int ValidationToleranceFromStandard
        {
            get => m_validationToleranceFromStandard;
            set => SetProperty(value, ref m_validationToleranceFromStandard);
        }

        [AccessLevel(AccessLevel.Administrator, false)]
        [Group("Validation")]
        [Label("Difference from Tone to Narrowband Noise")]
        [View(ViewType.Slider, 5, 30, 1)]
        public int ValidationToneToNbn
        {
            get => m_validationToneToNbn;
            set => SetProperty(value, ref m_validationToneToNbn);
        }
        
        [AccessLevel(AccessLevel.Administrator, false)]
        [Group("Validation")]
        [Label("Tolerance From Previous Calibration")]
        [View(ViewType.Slider, 5, 30, 1)]
        public int ValidationToleranceFromPrevious
        {
            get => m_validationToleranceFromPrevious;
            set => SetProperty(value, ref m_validationToleranceFromPrevious);
        }

        [AccessLevel(AccessLevel.Administrator, false)]
        [Group("Validation")]
        [Label("Tolerance From Opposite Side Calibration")]
        [View(ViewType.Slider, 5, 30, 1)]
        public int ValidationToleranceFromOppositeSide
        {
            get => m_validationToleranceFromOppositeSide;
            set => SetProperty(value, ref m_validationToleranceFromOppositeSide);
        }

        /// <summary>
        /// Cloning goes through a JSON round trip with this class's converters, so members marked
        /// JsonIgnore are not copied.
        /// </summary>
        public override object Clone()
        {
            // GetConverters is inherited and supplies the converters used for the round trip.
            return Common.SuiteTools.JsonTools.Clone<CalibrationSettings>(this, GetConverters());
        }
    }
}
