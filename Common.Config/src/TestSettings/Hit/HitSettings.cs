/*
 * Acts as the root of the HIT settings, grouping the general, measurement, fitting-measurement,
 * signal, shown-test, test, fitting and hearing-aid sub-settings. Each sub-object is built with
 * defaults the first time its property is read if nothing was assigned or loaded, so a getter
 * never returns null. After deserialization, a hook refills an empty shown-test list with the
 * default tests. GetConverters supplies the JSON converter for TestId collections that are
 * declared through the interface type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Hit.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SuiteTools;

using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

using Newtonsoft.Json;

namespace Common.Config.TestSettings.Hit
{
    [UserSpecific]
    [SettingFlags(ModuleId.Hit, SettingFlags.CaseSensitive)]
    public partial class HitSettings : RootSettings
    {
        #region Fields

        private GeneralHitSettings m_generalHitSettings;

        private MeasurementSettings m_measurementSettings;
        private MeasurementSettings m_fittingMeasurementSettings;

        private HitSignalSettings m_hitSignalSettings;

        private ShownTestSettings m_shownTestSettings;
        private HitTestSettings m_hitTestSettings;
        private HitFittingSettings m_hitFittingSettings;

        private HearingAidSettings m_hearingAidSettings;

        #endregion Fields

        #region Public properties

        public GeneralHitSettings GeneralHitSettings
        {
            get => m_generalHitSettings ?? (m_generalHitSettings = new GeneralHitSettings());
            set => m_generalHitSettings = value;
        }

        public MeasurementSettings MeasurementSettings
        {
            // The general measurement set defaults to 24 octave bands, while the fitting set below
            // defaults to 3. The two are separate objects, so changing one does not affect the
            // other.
            get => m_measurementSettings ?? (m_measurementSettings = new MeasurementSettings { OctaveBands = 24 });
            set => m_measurementSettings = value;
        }

        public MeasurementSettings FittingMeasurementSettings
        {
            get => m_fittingMeasurementSettings ?? (m_fittingMeasurementSettings = new MeasurementSettings { OctaveBands = 3 });
            set => m_fittingMeasurementSettings = value;
        }

        public HitSignalSettings HitSignalSettings
        {
            get => m_hitSignalSettings ?? (m_hitSignalSettings = new HitSignalSettings());
            set => m_hitSignalSettings = value;
        }

        public ShownTestSettings ShownTestSettings
        {
            // When no shown-test object was assigned or loaded, one is built from
            // GetDefaultTests().
            get => m_shownTestSettings ?? (m_shownTestSettings = new ShownTestSettings(GetDefaultTests()));
            set => m_shownTestSettings = value;
        }

        public HitTestSettings HitTestSettings
        {
            get => m_hitTestSettings ?? (m_hitTestSettings = new HitTestSettings());
            set => m_hitTestSettings = value;
        }

        public HearingAidSettings HearingAidSettings
        {
            get => m_hearingAidSettings ?? (m_hearingAidSettings = new HearingAidSettings());
            set => m_hearingAidSettings = value;
        }

        public HitFittingSettings HitFittingSettings
        {
            get => m_hitFittingSettings ?? (m_hitFittingSettings = new HitFittingSettings());
            set => m_hitFittingSettings = value;
        }

        #endregion Public properties
        #region Public methods

        /// <summary>
        /// This runs after the data is read. Reading ShownTestSettings here also creates it from
        /// the defaults when the data had none.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            //Take care of migrating tests from old config files
            if (!ShownTestSettings.TestsToShow.Any())
            {
                // The defaults are appended only when the loaded list is empty. A non-empty list
                // is left as it is, so a user's choice of only some tests is kept.
                ShownTestSettings.TestsToShow.AddRange(GetDefaultTests());
            }
        }

        #endregion Public methods

        #region RootSettings

        // Fields
        private JsonConverter[] m_converters;

        /// <summary>
        /// The converter array is built on the first call and cached in m_converters, so every
        /// later call returns the same array instance.
        /// </summary>
        public override JsonConverter[] GetConverters()
        {
            if (m_converters == null)
            {
                // The single converter pairs the interface IObservableCollection<TestId> with the
                // concrete ObservableCollection<TestId>.
                m_converters = new JsonConverter[]
                {
                    new JsonGenericTypeConverter<IObservableCollection<TestId>, ObservableCollection<TestId>>()
                };
            }

            return m_converters;
        }

        #endregion RootSettings
    }
}
