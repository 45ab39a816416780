/*
 * Holds the audiometry settings. GeneralAudSettings keeps some values in its own fields and
 * forwards others to one AudSettingsShared object, which it fetches through SettingsManager and
 * caches statically. MonitorSettings wraps a per-device HardwareMonitorSettings: once SetHardware
 * has run, its level properties read and write through to that object, and that object's change
 * notices are raised again under MonitorSettings' names. The device file is written when
 * MonitorSettings is serialized outside a clone. TransducerSettings holds the list of used outputs
 * and puts one back if a load leaves it empty.
 */
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Common.Config.TestSettings.Aud.Common
{
    /// <summary>
    /// Audiometry options. Standard, warning limit and transducer map are read from the shared
    /// AudSettingsShared and not saved here.
    /// </summary>
    public class GeneralAudSettings : Settings
    {
        #region Constructor

        /// <summary>
        /// The constructor is empty; TransducerSettings and MonitorSettings are created lazily in
        /// their getters instead.
        /// </summary>
        public GeneralAudSettings()
        {
        }
        #endregion

        #region Public properties

        [DoNotShow]
        [AccessLevel(Interfaces.Enums.AccessLevel.Administrator)]
        public TransducerSettings TransducerSettings
        {
            // It is created on first read, so a saved file without this section still yields an
            // object. The setter assigns without SetProperty, so a replacement raises no change
            // notice.
            get => m_transducerSettings ?? (m_transducerSettings = new TransducerSettings());
            set => m_transducerSettings = value;
        }
        
        /// <summary>
        /// DoNotSave keeps it out of this class's file; the value lives only in the shared object.
        /// </summary>
        [Group(nameof(SettingsResources.Standard_Group))]
        [Label(nameof(SettingsResources.Standard_Group))]
        [View(ViewType.ComboBox)]
        [AvailableValuesProperty(nameof(GetAudStandards))]
        [AccessLevel(Interfaces.Enums.AccessLevel.Administrator)]
        [DoNotSave]
        public AudStandard Standard
        {
            get => SharedAudSettings().Standard;
            // The write goes to the shared object, so every GeneralAudSettings instance sees the
            // new value.
            set => SetProperty(value, Standard, () => SharedAudSettings().Standard = value);
        }

        /// <summary>
        /// Builds the editor's value list from every AudStandard member except Undefined. The
        /// values are boxed to object because that is the list type the property returns.
        /// </summary>
        private IList<object> GetAudStandards => System.Enum.GetValues(typeof(AudStandard)).Cast<AudStandard>().Where(s => s != AudStandard.Undefined).Cast<object>().ToList();

        [DoNotShow]
        [AccessLevel(Interfaces.Enums.AccessLevel.Administrator)]
        public MonitorSettings MonitorSettings
        {
            // It is created lazily like TransducerSettings. Callers still need
            // MonitorSettings.SetHardware before they read its level properties.
            get => m_monitorSettings ?? (m_monitorSettings = new MonitorSettings());
            set => m_monitorSettings = value;
        }

        /// <summary>
        /// The editor offers 90 to 130 in steps of 5: 90, 95, ..., 130.
        /// </summary>
        [Group(nameof(Resources.General))]
        [View(ViewType.ComboBox)] 
        [AvailableValuesRange(90, 130, 5)]
        [Label("High Level Warning Limit (dB)")]
        [AccessLevel(Interfaces.Enums.AccessLevel.Developer)]
        [DoNotSave]
        public int HighLevelWarningLimit
        {
            get => SharedAudSettings().HighLevelWarningLimit;
            // The current shared value is passed to SetProperty for comparison, and the action
            // writes the new value back to the shared object.
            set => SetProperty(value, HighLevelWarningLimit, () => SharedAudSettings().HighLevelWarningLimit = value);
        }

        /// <summary>
        /// GeneralSpeechSettings.SpeechEqType is shown and used only while this is true.
        /// </summary>
        [Group(nameof(Resources.General))]
        [Label("Enable Broadband Signal Equalizer")]
        [AccessLevel(Interfaces.Enums.AccessLevel.Developer,true)]
        public bool BroadbandEqEnabled
        {
            get => m_broadbandEqEnabled;
            // GeneralSpeechSettings listens for this property's change notice to raise
            // SpeechEqType again, since that getter depends on it.
            set => SetProperty(value, ref m_broadbandEqEnabled);
        }
        
        [DoNotShow]
        [DoNotSave]
        public IDictionary<OutputType, string> TransducerMap
        {
            // The shared dictionary itself is returned, so edits to its contents reach
            // AudSettingsShared directly and raise no notice here.
            get => SharedAudSettings().TransducerMap;
            set => SetProperty(value, TransducerMap, () => SharedAudSettings().TransducerMap = value);
        }
        #endregion
        
        #region Private methods
        
        private AudSettingsShared SharedAudSettings()
        {
            // Cached in a static field, so the first instance fetched is used by all instances for
            // the life of the process.
            return m_sharedAudSettings ?? (m_sharedAudSettings = SettingsManager.GetSetting<AudSettingsShared>());
        }

        #endregion
        
        #region Private data

        private bool m_broadbandEqEnabled = true;

        private TransducerSettings m_transducerSettings;
        private MonitorSettings m_monitorSettings;
        /// <summary>
        /// Static, so all GeneralAudSettings instances share one cached reference, fetched on the
        /// first call to SharedAudSettings.
        /// </summary>
        private static AudSettingsShared m_sharedAudSettings;

        #endregion
    }

    /// <summary>
    /// Monitor options; the level values live in a HardwareMonitorSettings per device and are saved
    /// to its file, not to this JSON.
    /// </summary>
    public class MonitorSettings : Settings
    {
        #region Public methods

        /// <summary>
        /// Passing null hardware still creates the inner object, and any later call then has no
        /// effect.
        /// </summary>
        public void SetHardware(IHardware hardware, string tag = null)
        {
            // Only the first call has any effect; later calls with other hardware are ignored, so
            // the device is fixed after the first call.
            if (m_hardwareSettings == null)
            {
                // For non-null hardware, the constructor sets Hardware, which loads that device's
                // file or, failing that, range-based defaults.
                m_hardwareSettings = new HardwareMonitorSettings(hardware, tag);
                // The handler is attached after construction, so the property changes made during
                // the constructor's Load are not forwarded.
                m_hardwareSettings.PropertyChanged += OnHardwareSettingsPropertyChanged;
            }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The monitoring flags have no JsonIgnore, so they are stored in this object's own JSON,
        /// unlike the per-device levels.
        /// </summary>
        public bool IsMonitoringSignal { get => m_isMonitoringSignal;
            set => SetProperty(value, ref m_isMonitoringSignal);
        }

        public bool IsMonitoringMasking
        {
            get => m_isMonitoringMasking;
            set => SetProperty(value, ref m_isMonitoringMasking);
        }

        public bool IsMonitoringTalkBack { get => m_isMonitoringTalkBack; set => SetProperty(value, ref m_isMonitoringTalkBack); }

        /// <summary>
        /// The getters below read m_hardwareSettings directly, so SetHardware must be called before
        /// they are read; setters before that are dropped.
        /// </summary>
        [JsonIgnore]
        [DoNotShow]
        public double SignalLevel
        {
            get => m_hardwareSettings.SignalLevel;
            set
            {
                if (m_hardwareSettings != null)
                {
                    // The inner object's own change notice for this write also comes back through
                    // OnHardwareSettingsPropertyChanged.
                    SetProperty(value, SignalLevel, () => m_hardwareSettings.SignalLevel = value);
                }
            }
        }

        [JsonIgnore]
        [DoNotShow]
        public double MaskingLevel
        {
            get => m_hardwareSettings.MaskingLevel;
            set
            {
                if (m_hardwareSettings != null)
                {
                    SetProperty(value, MaskingLevel, () => m_hardwareSettings.MaskingLevel = value);
                }
            }
        }

        [JsonIgnore]
        [DoNotShow]
        public double TalkBackLevel
        {
            get => m_hardwareSettings.TalkBackLevel;
            set
            {
                if (m_hardwareSettings != null)
                {
                    SetProperty(value, TalkBackLevel, () => m_hardwareSettings.TalkBackLevel = value);
                }
            }
        }

        [JsonIgnore]
        [DoNotShow]
        public double AuxMonitorLevel
        {
            // This maps onto the inner object's AuxLevel; only this property and its notice carry
            // a different name.
            get => m_hardwareSettings.AuxLevel;
            set
            {
                if (m_hardwareSettings != null)
                {
                    SetProperty(value, AuxMonitorLevel, () => m_hardwareSettings.AuxLevel = value);
                }
            }
        }

        [JsonIgnore]
        [DoNotShow]
        public double InputGain
        {
            // The value is the inner gain at the inner object's current microphone index, so it
            // changes when MicrophoneIndex changes.
            get => m_hardwareSettings.InputGain;
            set
            {
                if (m_hardwareSettings != null)
                {
                    SetProperty(value, InputGain, () => m_hardwareSettings.InputGain = value);
                }
            }
        }

        /// <summary>
        /// AuxInputGain has no JsonIgnore, so it is stored in this JSON as one value rather than
        /// per device.
        /// </summary>
        [DoNotShow]
        public double AuxInputGain { get => m_auxInputGain; set => SetProperty(value, ref m_auxInputGain); }


        [JsonIgnore]
        [DoNotShow]
        public double OutputLevel 
        { 
            get => m_hardwareSettings.OutputLevel;
            set
            {
                if (m_hardwareSettings != null)
                {
                    SetProperty(value, OutputLevel, () => m_hardwareSettings.OutputLevel = value);
                }
            }
        }
        
        [JsonIgnore]
        [DoNotShow]
        public int MicrophoneIndex 
        { 
            // This index is stored in the device file and is separate from
            // GeneralSpeechSettings.MicrophoneIndex, which is kept in that class's dictionary.
            get => m_hardwareSettings.MicrophoneIndex;
            set
            {
                if (m_hardwareSettings != null)
                {
                    SetProperty(value, MicrophoneIndex, () => m_hardwareSettings.MicrophoneIndex = value);
                }
            }
        }
        
        [JsonIgnore]
        [DoNotShow]
        public bool UseBoneForTalkForward 
        { 
            get => m_hardwareSettings.UseBoneForTalkForward;
            set
            {
                if (m_hardwareSettings != null)
                {
                    SetProperty(value, UseBoneForTalkForward, () => m_hardwareSettings.UseBoneForTalkForward = value);
                }
            }
        }
        
        /// <summary>
        /// A null AuxDeviceId is left out of the JSON entirely.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string AuxDeviceId { get => m_auxDeviceId; set => SetProperty(value, ref m_auxDeviceId); }
        
        #endregion

        #region Private methods

        /// <summary>
        /// Passes the inner object's change notices on under this class's property names; AuxLevel
        /// is renamed to AuxMonitorLevel.
        /// </summary>
        private void OnHardwareSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // The inner names match this class's property names, so nameof on either side gives
            // the same string. Names not listed, such as Version, are not forwarded.
            switch (args.PropertyName)
            {
                case nameof(SignalLevel):
                    OnPropertyChanged(nameof(SignalLevel));
                    break;
                case nameof(MaskingLevel):
                    OnPropertyChanged(nameof(MaskingLevel));
                    break;
                case nameof(TalkBackLevel):
                    OnPropertyChanged(nameof(TalkBackLevel));
                    break;
                // The qualified nameof is needed because this class has no AuxLevel member.
                case nameof(HardwareMonitorSettings.AuxLevel):
                    OnPropertyChanged(nameof(AuxMonitorLevel));
                    break;
                // This case also fires when the inner MicrophoneIndex changes, because that setter
                // raises InputGain as well.
                case nameof(InputGain):
                    OnPropertyChanged(nameof(InputGain));
                    break;
                case nameof(OutputLevel):
                    OnPropertyChanged(nameof(OutputLevel));
                    break;
                case nameof(MicrophoneIndex):
                    OnPropertyChanged(nameof(MicrophoneIndex));
                    break;
                case nameof(UseBoneForTalkForward):
                    OnPropertyChanged(nameof(UseBoneForTalkForward));
                    break;
            }
        }

        /// <summary>
        /// This callback runs after this object has been serialized; the context state decides
        /// whether the device file is written.
        /// </summary>
        [OnSerialized]
        internal void OnSerialized(StreamingContext context)
        {
            // Serialization for cloning must not write the device file.
            if ((context.State & StreamingContextStates.Clone) != 0)
            {
                return;
            }
            
            // The device file is written as a side effect of this object being serialized.
            if (m_hardwareSettings != null && m_hardwareSettings.IsChanged)
            {
                // Save stamps the current schema version and clears the changed flag, so a second
                // serialization with no edits writes nothing.
                m_hardwareSettings.Save();
            }
        }

        #endregion

        #region Private data
        private bool m_isMonitoringSignal;
        
        private bool m_isMonitoringMasking;

        private bool m_isMonitoringTalkBack;

        /// <summary>
        /// This stays null until the first SetHardware call; the level getters dereference it.
        /// </summary>
        private HardwareMonitorSettings m_hardwareSettings;

        private string m_auxDeviceId;

        private double m_auxInputGain;

        #endregion
    }

    /// <summary>
    /// Administrator access applies to the whole class, and the class implements
    /// ITransducerSettings.
    /// </summary>
    [AccessLevel(Interfaces.Enums.AccessLevel.Administrator)]
    public class TransducerSettings : Settings, ITransducerSettings
    {
        #region Public Properties

        /// <summary>
        /// The converter's type arguments pair the interface with AsyncObservableCollection, the
        /// same concrete type the default value uses.
        /// </summary>
        [Group("Outputs_Group")]
        [JsonConverter(typeof(JsonGenericTypeConverter<IObservableCollection<OutputType>, AsyncObservableCollection<OutputType>>))]
        public IObservableCollection<OutputType> UsedOutputs { get => m_usedOutputs; set => m_usedOutputs = value; }

        #endregion

        #region Private Methods

        /// <summary>
        /// This runs after loading, when m_usedOutputs holds whatever the converter produced.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // A saved empty list is replaced by TDH alone, so there is always at least one output.
            if (m_usedOutputs.Count == 0)
            {
                m_usedOutputs.Add(OutputType.AC1);
            }
        }

        #endregion

        #region Private Data

        /// <summary>
        /// Default outputs are TDH and Insert until loaded values replace them.
        /// </summary>
        private IObservableCollection<OutputType> m_usedOutputs = new AsyncObservableCollection<OutputType> { OutputType.AC1, OutputType.AC2 };

        #endregion
    }
}
