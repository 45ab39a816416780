/*
 * Holds the telemetry configuration: an on/off switch, an offline-storage option, an application
 * identifier, an instrumentation key, and the ingestion and live endpoints. Each of these is kept
 * in a private field whose initialiser supplies the default, and each is written through
 * SetProperty. PreviousVerison is a plain auto-property marked DoNotShow.
 */
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Config.Suite
{
    [SettingFlags(SettingFlags.CannotModifyProperties)]
    [AccessLevel(AccessLevel.Developer)]
    [Group("Telemetry")]
    public class TelemetrySettings : RootSettings
    {
        #region Public properties

        public bool IsEnabled { get => m_isEnabled; set => SetProperty(value, ref m_isEnabled); }

        /// <summary>
        /// Nullable, so it can hold null as well as true and false; the field starts as true.
        /// </summary>
        public bool? DisableOfflineStorage { get => m_disableOfflineStorage; set => SetProperty(value, ref m_disableOfflineStorage); }
        public string ApplicationId { get => m_applicationId; set => SetProperty(value, ref m_applicationId); }

        public string IngestionEndpoint { get => m_ingestionEndpoint; set => SetProperty(value, ref m_ingestionEndpoint); }

        public string InstrumentationKey { get => m_instrumentationKey; set => SetProperty(value, ref m_instrumentationKey); }

        public string LiveEndpoint { get => m_liveEndpoint; set => SetProperty(value, ref m_liveEndpoint); }

        [DoNotShow]
        public string PreviousVerison { get; set; }

        #endregion Public properties

        #region Private data

        private bool m_isEnabled = true;
        private bool? m_disableOfflineStorage = true;

        private string m_applicationId = "YOUR_APPLICATION_ID";
        private string m_ingestionEndpoint = "https://northcentralus-0.in.applicationinsights.azure.com/";
        private string m_instrumentationKey = "YOUR_INSTRUMENTATION_KEY";
        private string m_liveEndpoint = "https://northcentralus.livediagnostics.monitor.azure.com/";
        #endregion Private data
    }
}
