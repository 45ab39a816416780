/*
 * Root settings of the fitting module, kept per user. The constructor chooses a default
 * prescription type for each of the Reig, Rear, HeadphoneLsm and Coupler tests from culture
 * settings. Where the culture's choice fails the matching support check, it substitutes the first
 * enum value that passes. It also shares one HearingAidManager through SuiteProps and relays that
 * manager's left and right aid changes as changes to this object. Sub-settings objects are created
 * on first read. SetPrescriptionType and GetPrescriptionType route a TestId to the matching
 * property. Serialization skips custom prescription types and fills an Invalid LSM type from the
 * Rear type after loading.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.SuiteTools;
using Newtonsoft.Json;
using Common.Config.TestSettings.Rem.Fitting.Enum;

namespace Common.Config.TestSettings.Rem.Fitting
{
    /// <summary>
    /// This is the base class settings for the fittings module.
    /// </summary>
    [UserSpecific]
    [SettingFlags(ModuleId.FittingModule, SettingFlags.RootEditable)]
    public class FittingSettings : RootSettings
    {
        public FittingSettings()
        {
            // Culture default first. If unsupported, the enum is scanned in declaration order, and
            // FirstOrDefault yields the enum's zero value when no member qualifies.
            m_reigFittingPrescriptionType = CultureProps.GetFittingPrescriptionType(TestId.ReigConfiguration);

            if (m_reigFittingPrescriptionType.IsReigFittingSupported() == false)
                m_reigFittingPrescriptionType = System.Enum.GetValues(typeof (FittingPrescriptionType))
                                                    .Cast<FittingPrescriptionType>()
                                                    .FirstOrDefault(x => x.IsReigFittingSupported());

            m_rearFittingPrescriptionType = CultureProps.GetFittingPrescriptionType(TestId.RearConfiguration);

            if (m_rearFittingPrescriptionType.IsRearFittingSupported() == false)
                m_rearFittingPrescriptionType = System.Enum.GetValues(typeof (FittingPrescriptionType))
                                                    .Cast<FittingPrescriptionType>()
                                                    .FirstOrDefault(x => x.IsRearFittingSupported());

            // The LSM type is checked and replaced with the Rear support test, matching the Rear
            // list its property offers in the editor.
            m_lsmFittingPrescriptionType = CultureProps.GetFittingPrescriptionType(TestId.HeadphoneLsmConfiguration);

            if (m_lsmFittingPrescriptionType.IsRearFittingSupported() == false)
                m_lsmFittingPrescriptionType = System.Enum.GetValues(typeof(FittingPrescriptionType))
                                                   .Cast<FittingPrescriptionType>()
                                                   .FirstOrDefault(x => x.IsRearFittingSupported());

            // The coupler type is checked with IsHitFittingSupported, matching the Hit list
            // returned by AvailableCouplerPrescriptions.
            m_couplerFittingPrescriptionType = CultureProps.GetFittingPrescriptionType(TestId.CouplerConfiguration);

            if (m_couplerFittingPrescriptionType.IsHitFittingSupported() == false)
                m_couplerFittingPrescriptionType = System.Enum.GetValues(typeof(FittingPrescriptionType))
                                                       .Cast<FittingPrescriptionType>()
                                                       .FirstOrDefault(x => x.IsHitFittingSupported());

            // Reuses an already registered manager so every FittingSettings instance sees the same
            // aids. A new one is registered and stored only when none resolves.
            m_hearingAidManager = SuiteProps.Resolve<HearingAidManager>() ??
                                  SuiteProps.Register<HearingAidManager>(new HearingAidManager());

            // The subscription lets the manager's changes reach bindings on LeftHearingAidSettings
            // and RightHearingAidSettings.
            m_hearingAidManager.PropertyChanged += OnHearingAidManagerPropertyChanged;
        }

        private FittingPrescriptionType m_reigFittingPrescriptionType;
        private FittingPrescriptionType m_rearFittingPrescriptionType;
        private FittingPrescriptionType m_couplerFittingPrescriptionType;
        private FittingPrescriptionType m_lsmFittingPrescriptionType;
        private FittingClientSettings   m_fittingClientSettings;
        private FittingOutputSettings   m_fittingOutputSettings;
        private FittingNalSettings      m_fittingNalSettings;
        private FittingDslSettings      m_fittingDslSettings;
        /// <summary>
        /// Assigned only in the constructor. The aid settings properties read through it.
        /// </summary>
        private readonly HearingAidManager      m_hearingAidManager;

        /// <summary>
        /// Set only by SetClient. A null argument leaves the previous client in place.
        /// </summary>
        private IClient                 m_client;
        private FittingModuleType       m_moduleType;

        [DoNotShow]
        [JsonIgnore]
        public FittingModuleType ModuleType
        {
            get { return m_moduleType; }
            set { SetProperty(value, ref m_moduleType, nameof(ModuleType)); }
        }

        /// <summary>
        /// Excluded from JSON: the aids live in the shared manager, not in saved settings.
        /// </summary>
        [JsonIgnore]
        public HearingAidManager HearingAidManager
        {
            get { return m_hearingAidManager; }
        }

        private void OnHearingAidManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Translates manager property names into this class's names. Other manager properties
            // raise nothing here.
            switch (args.PropertyName)
            {
                case nameof(HearingAidManager.LeftHearingAid):
                    OnPropertyChanged(nameof(LeftHearingAidSettings));
                    break;
                case nameof(HearingAidManager.RightHearingAid):
                    OnPropertyChanged(nameof(RightHearingAidSettings));
                    break;
            }
        }

        public IClient GetClient()
        {
            return m_client;
        }

        public void SetClient(IClient client)
        {
            // A null client changes nothing, keeping the previous client and client settings.
            if (client == null)
                return;

            m_client                                    = client;
            // DateOfBirth must be set first because its setter recomputes FittingAge, which the
            // ClientType line then reads. A missing birth date arrives as DateTime.MinValue, which
            // DateOfBirth treats as absent.
            this.FittingClientSettings.DateOfBirth      = client.DateOfBirth.GetValueOrDefault();
            this.FittingClientSettings.Gender           = client.Gender;
            this.FittingClientSettings.ClientType       = this.FittingClientSettings.FittingAge.ToClientType();
        }

        public FittingClientSettings FittingClientSettings
        {
            // Never returns null: a null field, whether never set or assigned null, gets a fresh
            // default object on the next read.
            get { return m_fittingClientSettings ?? (m_fittingClientSettings = new FittingClientSettings()); }
            set { SetProperty(value, ref m_fittingClientSettings); }
        }

        public FittingOutputSettings FittingOutputSettings
        {
            get { return m_fittingOutputSettings ?? (m_fittingOutputSettings = new FittingOutputSettings()); }
            set { SetProperty(value, ref m_fittingOutputSettings); }
        }

        public FittingNalSettings FittingNalSettings
        {
            get { return m_fittingNalSettings ?? (m_fittingNalSettings = new FittingNalSettings()); }
            set { SetProperty(value, ref m_fittingNalSettings); }
        }

        public FittingDslSettings FittingDslSettings
        {
            get { return m_fittingDslSettings ?? (m_fittingDslSettings = new FittingDslSettings()); }
            set { SetProperty(value, ref m_fittingDslSettings); }
        }

        /// <summary>
        /// Any Earside other than Left yields the right aid's settings.
        /// </summary>
        public HearingAidSettings GetHearingAidSettings(Earside earside)
        {
            return earside == Earside.Left ? LeftHearingAidSettings : RightHearingAidSettings;
        }

        [JsonIgnore]
        public HearingAidSettings LeftHearingAidSettings
        {
            // Read through the manager each time, so it reflects whichever aid the manager
            // currently holds.
            get { return m_hearingAidManager.LeftHearingAid; }
        }

        [JsonIgnore]
        public HearingAidSettings RightHearingAidSettings
        {
            get { return m_hearingAidManager.RightHearingAid; }
        }

        public void SetPrescriptionType(TestId testId, FittingPrescriptionType type)
        {
            switch (testId)
            {
                // UserLinearGain shares the Rear type. TestIds not listed are ignored without
                // effect.
                case TestId.RearConfiguration:
                case TestId.UserLinearGain:
                    RearFittingPrescriptionType = type;
                    break;
                case TestId.HeadphoneLsmConfiguration:
                    LsmFittingPrescriptionType = type;
                    break;
                case TestId.ReigConfiguration:
                    ReigFittingPrescriptionType = type;
                    break;
                case TestId.CouplerConfiguration:
                    CouplerFittingPrescriptionType = type;
                    break;
            }
        }

        public FittingPrescriptionType GetPrescriptionType(TestId testId)
        {
            switch (testId)
            {
                case TestId.RearConfiguration:
                case TestId.UserLinearGain:
                    return RearFittingPrescriptionType;
                case TestId.ReigConfiguration:
                    return ReigFittingPrescriptionType;
                case TestId.HeadphoneLsmConfiguration:
                    return LsmFittingPrescriptionType;
                case TestId.CouplerConfiguration:
                    return CouplerFittingPrescriptionType;
                // Unlisted TestIds report Invalid rather than throwing.
                default:
                    return FittingPrescriptionType.Invalid;
            }
        }

        /// <summary>
        /// The resolver attribute names a private method, found by name rather than called
        /// directly. The list the editor offers comes from there.
        /// </summary>
        [AvailableValuesResolver(nameof(AvailableReigPrescriptions), true)]
        [Label(STR.DefaultReigFittingRule_Desc)]
        public FittingPrescriptionType ReigFittingPrescriptionType
        {
            get { return m_reigFittingPrescriptionType; }
            set { SetProperty(value, ref m_reigFittingPrescriptionType); }
        }

        [AvailableValuesResolver(nameof(AvailableRearPrescriptions), true)]
        [Label(STR.DefaultRearFittingRule_Desc)]
        public FittingPrescriptionType RearFittingPrescriptionType
        {
            get { return m_rearFittingPrescriptionType; }
            set { SetProperty(value, ref m_rearFittingPrescriptionType); }
        }

        /// <summary>
        /// Offers the Rear list, the same set the constructor's support check for LSM accepts.
        /// </summary>
        [AvailableValuesResolver(nameof(AvailableRearPrescriptions), true)]
        [Label(STR.DefaultLsmFittingRule_Desc)]
        public FittingPrescriptionType LsmFittingPrescriptionType
        {
            get { return m_lsmFittingPrescriptionType; }
            set { SetProperty(value, ref m_lsmFittingPrescriptionType); }
        }

        [AvailableValuesResolver(nameof(AvailableCouplerPrescriptions), true)]
        [Label(STR.DefaultCouplerFittingRule_Desc)]
        public FittingPrescriptionType CouplerFittingPrescriptionType
        {
            get { return m_couplerFittingPrescriptionType; }
            set { SetProperty(value, ref m_couplerFittingPrescriptionType); }
        }
        
        // ReSharper disable once UnusedMember.Local
        private System.Collections.Generic.IList<FittingPrescriptionType> AvailableReigPrescriptions()
        {
            // Reached only through the name given in the AvailableValuesResolver attribute.
            return FittingPrescriptionTypeExtensions.GetReigPrescriptionTypes();
        }
        // ReSharper disable once UnusedMember.Local
        private System.Collections.Generic.IList<FittingPrescriptionType> AvailableRearPrescriptions()
        {
            return FittingPrescriptionTypeExtensions.GetRearPrescriptionTypes();
        }
        // ReSharper disable once UnusedMember.Local
        private System.Collections.Generic.IList<FittingPrescriptionType> AvailableCouplerPrescriptions()
        {
            return FittingPrescriptionTypeExtensions.GetHitPrescriptionTypes();
        }

        /// <summary>
        /// Newtonsoft calls ShouldSerialize methods by naming convention. A custom type is left out
        /// of the saved JSON, so on load the field keeps its constructor default.
        /// </summary>
        public bool ShouldSerializeReigFittingPrescriptionType()
        {
            return !ReigFittingPrescriptionType.IsCustom();
        }

        public bool ShouldSerializeRearFittingPrescriptionType()
        {
            return !RearFittingPrescriptionType.IsCustom();
        }
        
        public bool ShouldSerializeLsmFittingPrescriptionType()
        {
            return !LsmFittingPrescriptionType.IsCustom();
        }
        
        public bool ShouldSerializeCouplerFittingPrescriptionType()
        {
            return !CouplerFittingPrescriptionType.IsCustom();
        }

        /// <summary>
        /// Runs after JSON population. An LSM type that ended up Invalid takes the Rear type, which
        /// by then holds either its loaded or its constructor value.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            if (LsmFittingPrescriptionType == FittingPrescriptionType.Invalid)
                LsmFittingPrescriptionType = RearFittingPrescriptionType;
        }
    }
}
