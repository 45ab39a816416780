/*
 * Groups the real-ear module's settings into eleven sections, one typed property each, under one
 * root settings object. Each getter creates its section with defaults the first time it finds the
 * field null. So a loaded file that lacks a section, or a caller that assigns null, still reads
 * back a usable object. The setters store the value straight into the field without SetProperty,
 * so replacing a section does not pass through it.
 */
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Rem.Common;
using Common.Config.TestSettings.Rem.Lsm;
using Common.Config.TestSettings.Rem.Recd;
using Common.Config.TestSettings.Rem.ReXr;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Config.TestSettings.Rem
{
    /// <summary>
    /// The settings of the real-ear module, one section per test. A section missing from a loaded
    /// file is created with its defaults when first read.
    /// </summary>
    [UserSpecific]
    [SettingFlags(ModuleId.Rem)]
    public class RemSettings : RootSettings
    {
        /// <summary>
        /// None of these fields has an initializer; each stays null until its getter first runs or
        /// a value is assigned.
        /// </summary>
        private GeneralRemSettings m_generalRemSettings;
        private MeasurementSettings m_measurementSettings;
        private ProbeMonitorSettings m_probeMonitorSettings;
        private SignalRemSettings m_signalRemSettings;
        private SignalReurSettings m_signalReurSettings;
        private RearSettings m_rearSettings;
        private ReorSettings m_reorSettings;
        private ReurSettings m_reurSettings;
        private ReigSettings m_reigSettings;
        private RecdSettings m_recdSettings;
        private LsmSettings m_lsmSettings;

        public GeneralRemSettings GeneralRemSettings
        {
            // Example: after GeneralRemSettings is set to null, the next read builds a new
            // instance and keeps it, so two reads in a row return the same object.
            get => m_generalRemSettings ?? (m_generalRemSettings = new GeneralRemSettings());
            set => m_generalRemSettings = value;
        }

        public MeasurementSettings MeasurementSettings
        {
            get => m_measurementSettings ?? (m_measurementSettings = new MeasurementSettings());
            set => m_measurementSettings = value;
        }

        public ProbeMonitorSettings ProbeMonitorSettings
        {
            get => m_probeMonitorSettings ?? (m_probeMonitorSettings = new ProbeMonitorSettings());
            set => m_probeMonitorSettings = value;
        }

        public SignalRemSettings SignalRemSettings
        {
            get => m_signalRemSettings ?? (m_signalRemSettings = new SignalRemSettings());
            set => m_signalRemSettings = value;
        }

        public SignalReurSettings SignalReurSettings
        {
            get => m_signalReurSettings ?? (m_signalReurSettings = new SignalReurSettings());
            set => m_signalReurSettings = value;
        }

        public RearSettings RearSettings
        {
            get => m_rearSettings ?? (m_rearSettings = new RearSettings());
            set => m_rearSettings = value;
        }

        public ReorSettings ReorSettings
        {
            get => m_reorSettings ?? (m_reorSettings = new ReorSettings());
            set => m_reorSettings = value;
        }

        public ReurSettings ReurSettings
        {
            get => m_reurSettings ?? (m_reurSettings = new ReurSettings());
            set => m_reurSettings = value;
        }

        /// <summary>
        /// A section created here shows targets and hides the REUR curve, as ReigSettings' own
        /// field defaults set.
        /// </summary>
        public ReigSettings ReigSettings
        {
            get => m_reigSettings ?? (m_reigSettings = new ReigSettings());
            set => m_reigSettings = value;
        }

        /// <summary>
        /// A section created here measures through the insert on AC1 and keeps the coupler data,
        /// following RecdSettings' field defaults.
        /// </summary>
        public RecdSettings RecdSettings
        {
            get => m_recdSettings ?? (m_recdSettings = new RecdSettings());
            set => m_recdSettings = value;
        }

        public LsmSettings LsmSettings
        {
            get => m_lsmSettings ?? (m_lsmSettings = new LsmSettings());
            set => m_lsmSettings = value;
        }
    }
}
