using Common.Config;
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces;
using Common.Interfaces.Enums;
using Modules.BaseModule;
using Modules.VROAModule.Base;
using Newtonsoft.Json;
using AccessLevel = Common.Interfaces.Enums.AccessLevel;

namespace Modules.VROAModule.ViewModels.Setup
{
    /// <summary>
    /// Everything that needs to be synced to the remote control should be in this class.
    /// </summary>
    [UserSpecific]
    [Common.Config.Attributes.SettingFlags(ModuleId.VROA)]
    public class VRACommonSettings : RootSettings
    {
        private OutputType m_defaultOutputType = OutputType.FF;
        private SignalType m_defaultSignalType = SignalType.SpeechNoise;
        private PulseType m_defaultPulseType = PulseType.Continuous;
        private TestAudioMode m_testAudioMode;
        private bool m_ffBinaural;
        private bool m_scoreAlwaysAsBinaural;
        /// <summary>
        /// Port for the video stream; separate from ControlPortNumber, which carries control and
        /// the IP announcement.
        /// </summary>
        private ushort m_portNumber = 39063;
        private ushort m_controlPortNumber = 39060;
        private string m_controlHostName = "localhost";
        /// <summary>
        /// Takes effect only while IsLocalPresentation is false.
        /// </summary>
        private bool m_enableIpBroadcast = true;
        /// <summary>
        /// True by default, so the remote server and announcement stay off until local presentation
        /// is turned off.
        /// </summary>
        private bool m_isLocalPresentation = true;
        private string m_monitorCamera;
        private VRAScreenSettings m_screenSettings;

        /// <summary>
        /// Gets or sets the default output to be selected when the module is activated
        /// </summary>
        /// <value>
        /// The default output.
        /// </value>
        [Group("Default")]
        [Label("DefaultOutput_Desc")]
        [AvailableValuesResolver("AvailableOutputs", "Common.Config.TestSettings.Common.AvailableOutputsHelper", "Settings.dll")]
        public OutputType DefaultOutputType
        {
            get
            {
                return this.m_defaultOutputType;
            }

            set
            {
                this.SetProperty(value, ref this.m_defaultOutputType);
            }
        }

        /// <summary>
        /// Gets or sets the mode for the VRA test, either Free Field or Phones
        /// </summary>
        /// <value>
        /// The test audio mode.
        /// </value>
        [Group("VROATestSettings")]
        [Label("dBWeighting")]
        [AvailableValuesList(TestAudioMode.Speaker, TestAudioMode.Phone)]
        [Common.Config.Attributes.AccessLevel(AccessLevel.User)]
        public TestAudioMode TestAudioMode
        {
            get
            {
                return this.m_testAudioMode;
            }

            set
            {
                this.SetProperty(value, ref this.m_testAudioMode);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="VRACommonSettings"/> is FF (speaker) binaural.
        /// </summary>
        /// <value>
        ///   <c>true</c> if FF (speaker) binaural; otherwise, <c>false</c>.
        /// </value>
        [Group("VROATestSettings")]
        [Label("VRASettingsFreeFieldBinaural", typeof(Common.Localization.Properties.VRAResources))]
        public bool FFBinaural
        {
            get
            {
                return this.m_ffBinaural;
            }

            set
            {
                this.SetProperty(value, ref m_ffBinaural);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [score always as binaural].
        /// </summary>
        /// <value>
        /// <c>true</c> if [score always as binaural]; otherwise, <c>false</c>.
        /// </value>
        [Group("VROATestSettings")]
        [Label("FreeFieldBinauralScoring")]
        public bool ScoreAlwaysAsBinaural
        {
            get
            {
                return this.m_scoreAlwaysAsBinaural;
            }

            set
            {
                this.SetProperty(value, ref m_scoreAlwaysAsBinaural);
            }
        }

        /// <summary>
        /// Gets or sets the default type of the audiometric stimulus to be selected when the module is activated
        /// </summary>
        /// <value>
        /// The default type of the test signal
        /// </value>
        [Group("Default")]
        [AvailableValuesList(SignalType.SpeechNoise, SignalType.Narrowband,SignalType.MultiSignal,SignalType.Speech)]
        [View(ViewType.ListRadioButton)]
        [Label("DefaultSignal_Desc")]
        public SignalType DefaultSignalType
        {
            get
            {
                return this.m_defaultSignalType;
            }

            set
            {
                this.SetProperty(value, ref this.m_defaultSignalType);
            }
        }

        /// <summary>
        /// Gets or sets the default pulse type.
        /// </summary>
        /// <value>
        /// The default pulse type.
        /// </value>
        [Group("Default")]
        [Label("DefaultPulseType_Desc")]
        [AvailableValuesList(PulseType.Continuous, PulseType.Pulse)]
        public PulseType DefaultPulseType
        {
            get
            {
                return this.m_defaultPulseType;
            }

            set
            {
                this.SetProperty(value, ref this.m_defaultPulseType);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [local presentation].
        /// </summary>
        /// <value>
        /// <c>true</c> if [local presentation]; otherwise, <c>false</c>.
        /// </value>
        [DoNotShow]
        [Common.Config.Attributes.Label("LocalPresentation")]
        public bool IsLocalPresentation
        {
            get
            {
                return this.m_isLocalPresentation;
            }

            set
            {
                this.SetProperty(value, ref this.m_isLocalPresentation);
            }
        }

        /// <summary>
        /// Gets or sets the port number for the remote server to disply video
        /// </summary>
        /// <value>
        /// The port number.
        /// </value>
        [DoNotShow]
        public ushort PortNumber
        {
            get
            {
                return this.m_portNumber;
            }

            set
            {
                this.SetProperty(value, ref this.m_portNumber);
            }
        }

        /// <summary>
        /// Gets or sets the port number used for all VRA controls.
        /// </summary>
        /// <value>
        /// The port number used for communication and the IP broadcast server.
        /// </value>
        [DoNotShow]
        public ushort ControlPortNumber
        {
            get
            {
                return this.m_controlPortNumber;
            }

            set
            {
                this.SetProperty(value, ref this.m_controlPortNumber);
            }
        }

        /// <summary>
        /// Gets or sets the name of this computer that the remote server listens under; the
        /// server takes the VRA clients' connections on every address of the computer.
        /// </summary>
        [DoNotShow]
        public string ControlHostName
        {
            get
            {
                return this.m_controlHostName;
            }

            set
            {
                this.SetProperty(value, ref this.m_controlHostName);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to enable IP broadcast.
        /// </summary>
        /// <value>
        /// <c>true</c> if [enable ip broadcast]; otherwise, <c>false</c>.
        /// </value>
        [DoNotShow]
        public bool EnableIPBroadcast
        {
            get
            {
                return this.m_enableIpBroadcast;
            }

            set
            {
                this.SetProperty(value, ref this.m_enableIpBroadcast);
            }
        }

        /// <summary>
        /// Gets or sets the monitor camera device to be used for VRA.
        /// </summary>
        /// <value>
        /// The monitor camera.
        /// </value>
        [DoNotShow]
        public string MonitorCamera
        {
            get
            {
                return this.m_monitorCamera;
            }

            set
            {
                this.SetProperty(value, ref this.m_monitorCamera);
            }
        }

        [DoNotShow]
        public VRAScreenSettings ScreenSettings
        {
            get
            {
                // Created on first read, so callers never get null; a null assigned through the
                // setter is replaced by a fresh instance on the next read.
                return this.m_screenSettings ?? (m_screenSettings = new VRAScreenSettings());
            }

            set
            {
                // Raises no change notification, unlike the other setters.
                this.m_screenSettings = value;
            }
        }

        /// <summary>
        /// Accepts KeepScreenOn from JSON into ScreenSettings, while ShouldSerializeKeepScreenOn
        /// keeps it from ever being written back out.
        /// </summary>
        [DoNotShow]
        [JsonProperty(Order = 105)]
        public bool KeepScreenOn
        {
            get
            {
                return this.ScreenSettings.KeepScreenOn;
            }

            set
            {
                this.ScreenSettings.KeepScreenOn = value;
            }
        }

        /// <summary>
        /// Newtonsoft.Json calls this by naming convention; returning false always omits the
        /// property on write.
        /// </summary>
        public bool ShouldSerializeKeepScreenOn()
        {
            return false;
        }

        /// <summary>
        /// Same pattern as KeepScreenOn: read from JSON into ScreenSettings, never written back.
        /// </summary>
        [DoNotShow]
        [JsonProperty(Order = 106)]
        public bool ForceSoftwareRendering
        {
            get
            {
                return this.ScreenSettings.ForceSoftwareRendering;
            }

            set
            {
                this.ScreenSettings.ForceSoftwareRendering = value;
            }
        }

        public bool ShouldSerializeForceSoftwareRendering()
        {
            return false;
        }

        private SpeechMaterialSettings m_speechMaterialSettings;
        [DoNotShow]
        public SpeechMaterialSettings SpeechMaterialSettings
        {
            get
            {
                // Created on first read so callers never get null.
                return m_speechMaterialSettings ?? (m_speechMaterialSettings = new SpeechMaterialSettings());
            }

            set
            {
                this.SetProperty(value, ref m_speechMaterialSettings);
            }
        }
    }
}
