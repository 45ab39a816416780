/*
 * Keeps monitor levels for one piece of hardware (signal, masking, talkback, aux, output, and an
 * input gain per microphone) and persists them as a JSON file named after its Id. Assigning
 * Hardware first saves the previous device's values. It then loads the new device's file or, when
 * none loads, fills in defaults from the device's IHardwareMonitor ranges. Setters mark m_changed
 * only when SetProperty reports a change, and Save writes only while that flag is set; Load clears
 * the flag so that filling in values never counts as an edit.
 */
using Common.Interfaces.Hardware;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Common.Config.TestSettings.Aud.Common
{
    internal class HardwareMonitorSettings : PropertyChangeHelper
    {
        #region Constructor
        
        public HardwareMonitorSettings(IHardware hardware = null, string tag = null)
        {
            // Stored before Hardware is assigned, because that setter runs Load, which reads
            // FilePath, which uses the tag.
            m_tag = tag;
            if (hardware != null)
            {
                Hardware = hardware;
            }
        }

        #endregion
        
        #region Properties

        public int Version { get; set; } = c_Version;

        public double SignalLevel
        {
            get => m_signalLevel;
            set
            {
                if (SetProperty(value, ref m_signalLevel))
                {
                    m_changed = true;
                }
            }
        }

        public double MaskingLevel
        {
            get => m_maskingLevel;
            set
            {
                if (SetProperty(value, ref m_maskingLevel))
                {
                    m_changed = true;
                }
            } 
        }

        public double TalkBackLevel
        {
            get => m_talkBackLevel;
            set
            {
                if (SetProperty(value, ref m_talkBackLevel))
                {
                    m_changed = true;
                }
            } 
        }

        public double AuxLevel
        {
            get => m_auxLevel;
            set
            {
                if (SetProperty(value, ref m_auxLevel))
                {
                    m_changed = true;
                }
            } 
        }

        /// <summary>
        /// Replace makes Newtonsoft build a new list on load. The default would append to the two
        /// initial zeros, so a saved [5, 6] would load as [0, 0, 5, 6].
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public IList<double> InputGains
        {
            get => m_inputGains;
            set => m_inputGains = value;
        }

        [JsonIgnore]
        public double InputGain
        {
            // Reads the slot for the current microphone, or 0 when the list is too short to hold
            // it.
            get => m_inputGains.Count <= m_microphoneIndex ? 0 : m_inputGains[m_microphoneIndex];
            set
            {
                if (SetProperty(value, InputGain, () =>
                {
                    if (m_inputGains.Count > m_microphoneIndex)
                    {
                        m_inputGains[m_microphoneIndex] = value;
                    }
                    else
                    {
                        // Missing entries below the index are first filled with 0, so Insert lands
                        // at the wanted index; e.g. with Count 2 and index 3 the list grows to 4.
                        while (m_inputGains.Count < m_microphoneIndex)
                        {
                            m_inputGains.Add(0);
                        }
                        m_inputGains.Insert(m_microphoneIndex, value);
                    }
                }))
                {
                    m_changed = true;
                }
            } 
        }

        public double OutputLevel
        {
            get => m_outputLevel;
            set
            {
                if (SetProperty(value, ref m_outputLevel))
                {
                    m_changed = true;
                }
            } 
        }

        public int MicrophoneIndex
        {
            get => m_microphoneIndex;
            set
            {
                if (SetProperty(value, ref m_microphoneIndex))
                {
                    m_changed = true;
                    // InputGain is read through the index, so its visible value changes as well
                    // and is notified here.
                    OnPropertyChanged(nameof(InputGain));
                }
            } 
        }

        public bool UseBoneForTalkForward
        {
            get => m_useBoneForTalkForward;
            set
            {
                if (SetProperty(value, ref m_useBoneForTalkForward))
                {
                    m_changed = true;
                }
            }
        }

        [JsonIgnore]
        public bool IsChanged => m_changed;

        [JsonIgnore]
        public IHardware Hardware
        {
            get => m_hardware; 
            set
            {
                // The same device is ignored, so reassigning it neither saves nor reloads.
                if (value == m_hardware)
                {
                    return;
                }

                if (m_hardware != null)
                {
                    // Saved while m_hardware still refers to the old device, because FilePath is
                    // built from its Id.
                    Save();
                }
                
                m_hardware = value;
                if (m_hardware != null)
                {
                    // Runs after the assignment above, so FilePath names the new device.
                    Load();
                }
            }
        }
        #endregion
        #region Persistence

        /// <summary>
        /// Builds DataPath\Calibration\Monitors[\tag]\&lt;Id&gt;.dat. For example, tag "A" and Id
        /// "X1" give DataPath\Calibration\Monitors\A\X1.dat, and an empty tag drops that folder.
        /// </summary>
        private string FilePath => Path.Combine(SuiteProps.Configuration.DataPath, string.IsNullOrEmpty(m_tag) ? Dir : Dir + "\\" + m_tag, m_hardware.Id + Ext);

        private void Load()
        {
            IHardwareMonitor monitor = m_hardware.Device.GetInterface<IHardwareMonitor>();

            if (monitor == null)
            {
                // A device without a monitor interface loads nothing and leaves every value, and
                // the change flag, as they were.
                return;
            }

            if (!JsonTools.Load(this, FilePath))
            {
                // When no file loads, levels start at the middle of each range; for example,
                // SignalLevelRange (-10, 90) gives 40. AuxLevel instead takes three quarters of
                // the sum of the signal range's ends, here 80 * 3 / 4 = 60.
                SignalLevel = (monitor.SignalLevelRange.Item1 + monitor.SignalLevelRange.Item2) / 2;
                MaskingLevel = (monitor.MaskingLevelRange.Item1 + monitor.MaskingLevelRange.Item2) / 2;
                TalkBackLevel = (monitor.TalkBackLevelRange.Item1 + monitor.TalkBackLevelRange.Item2) / 2;
                AuxLevel = (monitor.SignalLevelRange.Item1 + monitor.SignalLevelRange.Item2) * 3 / 4;
                InputGain = 20;
                OutputLevel = 70;
            }
            else
            {
                if (Version < c_Version)
                {
                    // A file saved with an older Version keeps its other values and only has
                    // AuxLevel recomputed.
                    AuxLevel = (monitor.SignalLevelRange.Item1 + monitor.SignalLevelRange.Item2) * 3 / 4;
                }
            }

            // The setters above set the flag. Clearing it means freshly loaded or default values
            // are not written back by the next Save.
            m_changed = false;
        }

        public void Save()
        {
            if (!m_changed)
            {
                return;
            }

            if (m_hardware == null)
            {
                return;
            }
            
            // Stamped so that the next Load of this file skips the AuxLevel recompute.
            Version = c_Version;

            JsonTools.Save(this, FilePath, new JsonNumberPrecisionConverter(2));

            m_changed = false;
        }
        
        #endregion

        #region Private methods
        #endregion
        #region Private data


        private double m_signalLevel;
        private double m_maskingLevel;
        private double m_talkBackLevel;
        private double m_auxLevel;
        private double m_outputLevel;
        private IList<double> m_inputGains = new List<double>{0,0};
        private int m_microphoneIndex;
        private bool m_useBoneForTalkForward;
        private IHardware m_hardware;

        const int c_Version = 1;
        const string Dir = "Calibration\\Monitors";
        const string Ext = ".dat";
        private readonly string m_tag;
        private bool m_changed;

        #endregion

    }
}
