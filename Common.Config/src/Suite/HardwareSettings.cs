using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Hardware;
using Common.Interfaces.JsonConverters;
using Newtonsoft.Json;

namespace Common.Config.Suite
{
    /// <summary>
    /// The device each module uses by default, and how devices are chosen. Devices are stored by
    /// their id and found again through the registered hardware manager.
    /// </summary>
    [SettingFlags(SettingFlags.Program)]
    public class HardwareSettings : RootSettings
    {
        private IHardware m_defaultAudHardware;
        private IHardware m_defaultRemHardware;
        private IHardware m_defaultHitHardware;
        private IHardware m_defaultTinnitusHardware;
        private bool m_autoAssignHardware = true;
        private bool m_alwaysShowHardwareSelector;
        private bool m_showEarsideOnLed = true;
        private string m_cdDriveName;

        [DoNotShow]
        public IHardware DefaultAudHardware { get => m_defaultAudHardware; set => SetProperty(value, ref m_defaultAudHardware); }

        [DoNotShow]
        public IHardware DefaultRemHardware { get => m_defaultRemHardware; set => SetProperty(value, ref m_defaultRemHardware); }

        [DoNotShow]
        public IHardware DefaultHitHardware { get => m_defaultHitHardware; set => SetProperty(value, ref m_defaultHitHardware); }

        [DoNotShow]
        public IHardware DefaultTinnitusHardware { get => m_defaultTinnitusHardware; set => SetProperty(value, ref m_defaultTinnitusHardware); }

        /// <summary>
        /// A simulated default gives way to a real device that serves the module when one is
        /// plugged in.
        /// </summary>
        [Label("AutoAssignHardware")]
        public bool AutoAssignHardware { get => m_autoAssignHardware; set => SetProperty(value, ref m_autoAssignHardware); }

        [Label("AlwaysShowHardwareSelector")]
        public bool AlwaysShowHardwareSelector { get => m_alwaysShowHardwareSelector; set => SetProperty(value, ref m_alwaysShowHardwareSelector); }

        [Label("ShowEarsideOnLed")]
        public bool ShowEarsideOnLed { get => m_showEarsideOnLed; set => SetProperty(value, ref m_showEarsideOnLed); }

        [Label("CdDriveName")]
        public string CdDriveName { get => m_cdDriveName; set => SetProperty(value, ref m_cdDriveName); }

        /// <summary>
        /// Tinnitus has a default of its own; the other modules use the default of the hardware
        /// they need (Lsm that of Rem, HlsMha and VROA that of Aud).
        /// </summary>
        public IHardware GetDefaultHardware(ModuleId moduleId)
        {
            if (moduleId == ModuleId.Tinnitus)
            {
                return DefaultTinnitusHardware;
            }
            switch (moduleId.HardwareNeeded())
            {
                case ModuleId.Aud: return DefaultAudHardware;
                case ModuleId.Rem: return DefaultRemHardware;
                case ModuleId.Hit: return DefaultHitHardware;
                default: return null;
            }
        }

        public void SetDefaultHardware(ModuleId moduleId, IHardware hardware)
        {
            if (moduleId == ModuleId.Tinnitus)
            {
                DefaultTinnitusHardware = hardware;
                return;
            }
            switch (moduleId.HardwareNeeded())
            {
                case ModuleId.Aud: DefaultAudHardware = hardware; break;
                case ModuleId.Rem: DefaultRemHardware = hardware; break;
                case ModuleId.Hit: DefaultHitHardware = hardware; break;
            }
        }

        public override JsonConverter[] GetConverters()
        {
            return new JsonConverter[] { new HardwareConverter() };
        }
    }
}
