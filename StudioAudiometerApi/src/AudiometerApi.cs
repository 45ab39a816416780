/*
 * Opens a session with the audiometry core and hands out audiometer services bound to the first
 * real hardware device. The constructor first checks the core assembly version. It then builds a
 * shared configuration and attaches the main window handle if there is one. It picks a user and
 * creates the hardware manager for the Aud module. Callers usually check IsHardwareAvailable, then
 * call one of the create methods; only one service is current at a time, and each create call
 * deactivates and disposes the previous one. Dispose, or process exit, saves the Aud settings and
 * releases the service and the single-instance guard.
 */
using System;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Access;
using ConfigurationNS;
using Cores.Core.Aud;
using Hardware.HardwareManager;
using Seldavex.MvvmTools.Services;
using System.Reflection;
using System.Windows.Interop;
using System.Linq;
using Common.Interfaces.Hardware;
using System.Threading;
using System.Windows;

namespace StudioAudiometerApi
{
    public class AudiometerApi : IDisposable
    {
        static readonly Version MinimumSupportedCoreVersion = new Version(1, 1, 1, 50);

        /// <summary>
        /// Used only when no user name is given or none matches; the fallback user is hidden and
        /// not encrypted.
        /// </summary>
        const string k_api_user_name = "$AudiometerAPI";
        const string k_api_user_guid = "{A973DFFD-22A1-478A-A9A2-EE65792CC07C}";

        /// <summary>
        /// Shared by the access manager, the hardware manager and every service created here;
        /// Destroy sets it to null.
        /// </summary>
        IConfiguration m_configuration;
        readonly Common.Interfaces.Hardware.IHardwareManager m_hardwareManager;
        readonly IAccessManager m_accessManager;
        readonly IUser m_user;
        /// <summary>
        /// The single current service; CreateStreamingAudiometerService also stores its result
        /// here, so the next create call or Dispose tears it down.
        /// </summary>
        IAudiometerService m_audiometer;
        /// <summary>
        /// When set, this is the same object as m_audiometer, and it is not disposed separately.
        /// </summary>
        IAudiometerStreamingService m_streamingAudiometer;
        /// <summary>
        /// Created lazily by EnsureSingleInstance and dropped again whenever that check fails.
        /// </summary>
        SingleInstance m_singleInstance;

        /// <summary>
        /// Passes no user name, so the hidden built-in user is used.
        /// </summary>
        public AudiometerApi() : this(null)
        {
        }

        /// <summary>
        /// userName is matched case-insensitively with the invariant culture; a null, empty or
        /// unknown name falls back to the built-in user.
        /// </summary>
        public AudiometerApi(string userName)
        {
            var coreAssembly = typeof(AudCore).Assembly;
            if (coreAssembly == null)
            {
                throw new Exception("Cannot access Audiometry Core DLL");
            }
            if (coreAssembly.GetName().Version < MinimumSupportedCoreVersion)
            {
                throw new NotSupportedException("Obsolete version of Audiometry Core, please update software.");
            }

            m_configuration = new Configuration();
            SeldavexServiceProvider.Register<IConfiguration>(m_configuration);

            // for EnsureHandle below via DIOContainer (we need viewmodel or UI part not real UI)
            if (Application.Current?.MainWindow != null)
            {
                var windowInteropHelper = new WindowInteropHelper(Application.Current?.MainWindow);
                // EnsureHandle creates the native window handle even if the window has not been
                // shown yet, so MainWindowHandle is not left at zero.
                windowInteropHelper.EnsureHandle();
                m_configuration.MainWindowHandle = windowInteropHelper.Handle;
            }

            m_accessManager = new AccessManager(m_configuration, true);
            if (!string.IsNullOrEmpty(userName))
            {
                // If several users match, the first one in the access manager's list wins.
                m_user = m_accessManager.Users.FirstOrDefault(u => u.Name.Equals(userName, StringComparison.InvariantCultureIgnoreCase));
            }
            if (m_user == null)
            {
                m_user = new User()
                {
                    Name = k_api_user_name,
                    Guid = new Guid(k_api_user_guid),
                    Hidden = true,
                    NoEncryption = true
                };
            }

            m_configuration.SettingsManager.IsReadOnly = true; // user switch later is true
            m_configuration.SettingsManager.User = m_user;

            // Device lists and discovery in this class are limited to the Aud module.
            m_hardwareManager = new HardwareManager(m_configuration, ModuleId.Aud);

            // Lets settings be saved even if Dispose is never called; Destroy nulls the
            // configuration, so a second run does nothing.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Destroy();
        }

        /// <summary>
        /// Looked up again on every read from the manager's current list; simulated devices are
        /// skipped, and the result is null when nothing qualifies.
        /// </summary>
        IHardware AvailableHardware => m_hardwareManager?.AvailableDevices.FirstOrDefault(n => n.SupportedModules.Contains(ModuleId.Aud) && !n.Device.IsSimulated);

        public bool IsHardwareAvailable
        {
            get
            {
                // If no device is found, the Aud devices are rescanned once and checked again, so
                // reading this property can trigger a hardware scan.
                var hardware = AvailableHardware;
                if (null == hardware)
                {
                    m_hardwareManager.UpdateAvailableDevices(ModuleId.Aud);
                    hardware = AvailableHardware;
                }

                return hardware != null;
            }
        }
        /// <summary>
        /// Neither this nor HardwareSerial rescans; both stay null until a scan has found a device.
        /// </summary>
        public string HardwareName => AvailableHardware?.Name;

        public string HardwareSerial => AvailableHardware?.Device?.LongSerial;

        public IAudiometerService CreateAudiometerService()
        {
            // Throws before anything is torn down if another program or instance holds the
            // audiometer.
            EnsureSingleInstance();
            if (m_audiometer != null)
            {
                m_audiometer.IsActive = false; // ensure reset
                m_audiometer.Dispose();
                m_audiometer = null;
            }

            // With no device, m_audiometer stays null and null is returned.
            var hardware = AvailableHardware;
            if (hardware != null)
            {
                m_audiometer = new AudiometerService(hardware, m_configuration);
            }

            return m_audiometer;
        }

        /// <summary>
        /// Unlike CreateAudiometerService, this does not call EnsureSingleInstance. If no device is
        /// found, null is returned and no service is current.
        /// </summary>
        public IAudiometerStreamingService CreateStreamingAudiometerService(bool sharedStreaming = false)
        {
            if (m_audiometer != null)
            {
                m_audiometer.IsActive = false; // ensure reset
                m_audiometer.Dispose();
                m_audiometer = null;
            }

            var hardware = AvailableHardware;
            if (hardware != null)
            {
                // The constructor starts in exclusive mode; the shared flag is applied after
                // construction.
                m_streamingAudiometer = new AudiometerStreamingService(hardware, m_configuration) { SharedStreaming = sharedStreaming };
            }
            else
            {
                m_streamingAudiometer = null;
            }
            m_audiometer = m_streamingAudiometer;

            return m_streamingAudiometer;
        }
        /// <summary>
        /// Runs two checks: whether a named global mutex already exists, and whether this
        /// configuration's GlobalUniqueId is already claimed. On failure the guard is disposed so
        /// the next call starts fresh.
        /// </summary>
        void EnsureSingleInstance()
        {
            bool _CheckMutex(string name)
            {
                // With createdNew false the named mutex already existed elsewhere; the handle is
                // disposed at once, so this process keeps no claim on it.
                new Mutex(true, name, out bool ok).Dispose();

                return !ok;
            }

            var standaloneInstanceRunning = _CheckMutex(@"Global\Mutex_SelviTix_AvantAUDX");

            if (m_singleInstance == null)
            {
                m_singleInstance = new SingleInstance(m_configuration.GlobalUniqueId); // once per process is enough (created once should not be re-created later)
            }
            // Either holder blocks use; IsFirstInstance false means another instance already owns
            // this GlobalUniqueId.
            if (!m_singleInstance.IsFirstInstance || standaloneInstanceRunning)
            {
                m_singleInstance.Dispose();
                m_singleInstance = null;
                
                throw new Exception("Standalone software is running, Audiometer is busy.");
            }
        }

        /// <summary>
        /// Saves the Aud settings, clears the window handle and drops the configuration; the null
        /// check makes repeat calls harmless.
        /// </summary>
        void Destroy()
        {
            if (m_configuration != null)
            {
                // The read-only flag is captured before saving and written back afterwards, so the
                // save leaves it as it was.
                var readOnly = m_configuration.SettingsManager.IsReadOnly;
                m_configuration.SettingsManager.SaveSetting<Common.Config.TestSettings.Aud.AudSettings>();
                m_configuration.SettingsManager.IsReadOnly = readOnly;
                m_configuration.MainWindowHandle = IntPtr.Zero;
                m_configuration = null;
                
            }
        }
        /// <summary>
        /// Order: settings are saved first, then the current service is disposed, then the
        /// single-instance guard is released.
        /// </summary>
        public void Dispose()
        {
            Destroy();
            if (m_audiometer != null)
            {
                m_audiometer.Dispose();
                m_audiometer = null;
            }
            if (m_singleInstance != null)
            {
                // Errors while releasing the guard are swallowed, so Dispose still clears the
                // field and finishes.
                try // avoid throw..
                {
                    m_singleInstance.Dispose();
                }
                catch
                {
                }
                m_singleInstance = null;
            }
        }
    }

    /// <summary>
    /// One frequency's level offset plus its allowed level range; the constructor is internal, so
    /// callers only receive these, e.g. from GetLevelOffsets.
    /// </summary>
    public class OffsetPoint
    {
        internal OffsetPoint(int frequency, double offset, double min, double max)
        {
            Frequency = frequency;
            Offset = offset;
            Min = min;
            Max = max;
        }
        public int Frequency { get; internal set; }
        public double Offset { get; internal set; }
        public double Min { get; internal set; }
        public double Max { get; internal set; }
    }
}
