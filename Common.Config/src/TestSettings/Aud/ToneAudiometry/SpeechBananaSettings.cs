/*
 * Display settings for the speech banana overlay, plus the list of speech banana definitions found
 * on disk. The constructor loads one SpeechBananaSetting for each .sbc file in the SpeechBanana
 * folder under the configured data path and picks a default by language. The selected object
 * itself is not serialized. Only its file name is persisted, and on load it is matched back
 * against the loaded list. Save writes every loaded definition back.
 */
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System.Xaml;
using System.Windows;
using System.Windows.Media;
using Common.SuiteTools;

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    public class SpeechBananaSettings : Settings
    {
        /// <summary>
        /// Subfolder of SuiteProps.Configuration.DataPath that is searched in the constructor.
        /// </summary>
        public const string DataFolder = "SpeechBanana";
        /// <summary>
        /// The constructor searches for "*" + this extension, so it matches files ending in .sbc.
        /// </summary>
        public const string DataFileExtension = ".sbc";

        private readonly AsyncObservableCollection<SpeechBananaSetting> m_availableSpeechBananaSettings = new AsyncObservableCollection<SpeechBananaSetting>();
        private SpeechBananaSetting m_selectedSpeechBananaSetting;

        private Color m_color = Color.FromArgb(0x30, 0x00, 0x00, 0x00);
        private Color m_phonemeColor = Color.FromArgb(0xFF, 0x00, 0x00, 0x50);
        private double m_phonemeFontSize = 12;
        private double m_commonSoundIconSize = 50;
        private FontWeight m_phonemeFontWeight = FontWeights.Normal;

        public SpeechBananaSettings()
        {
            var path = Path.Combine(SuiteProps.Configuration.DataPath, DataFolder);
            // If the folder is missing, the list stays empty and the selection below ends up null.
            if (Directory.Exists(path)) {
                var directoryInfo = new DirectoryInfo(path);
                foreach (var file in directoryInfo.EnumerateFiles("*" + DataFileExtension)) {
                    m_availableSpeechBananaSettings.Add(new SpeechBananaSetting(file.FullName));
                }
            }
            // Preference order is the first entry matching the current UI language, then the first
            // entry whose Language is "en", then the first entry loaded. The result is null only
            // when no file was found.
            m_selectedSpeechBananaSetting = 
                m_availableSpeechBananaSettings.FirstOrDefault(s => CultureProps.IsLanguage(s.Language)) ??
                m_availableSpeechBananaSettings.FirstOrDefault(s => s.Language == "en") ??
                m_availableSpeechBananaSettings.FirstOrDefault();
        }
        public double CommonSoundIconSize
        {
            get => m_commonSoundIconSize;

            set => SetProperty(value, ref m_commonSoundIconSize, nameof(CommonSoundIconSize));
        }
        public Color Color
        {
            get => m_color;

            set => SetProperty(value, ref m_color, nameof(Color));
        }
        public Color PhonemeColor
        {
            get => m_phonemeColor;

            set => SetProperty(value, ref m_phonemeColor, nameof(PhonemeColor));
        }
        public double PhonemeFontSize
        {
            get => m_phonemeFontSize;

            set => SetProperty(value, ref m_phonemeFontSize, nameof(PhonemeFontSize));
        }
        public FontWeight PhonemeFontWeight
        {
            get => m_phonemeFontWeight;

            set => SetProperty(value, ref m_phonemeFontWeight, nameof(PhonemeFontWeight));
        }

        /// <summary>
        /// Excluded from JSON because it is rebuilt from disk on every construction.
        /// </summary>
        [JsonIgnore]
        public IObservableCollection<SpeechBananaSetting> AvailableSpeechBananaSettings => m_availableSpeechBananaSettings;

        /// <summary>
        /// Also excluded from JSON; SelectedSpeechBananaSettingFileName carries the selection
        /// instead.
        /// </summary>
        [JsonIgnore]
        public SpeechBananaSetting SelectedSpeechBananaSetting
        {
            get => m_selectedSpeechBananaSetting;

            set => SetProperty(value, ref m_selectedSpeechBananaSetting, "SelectedSpeechBananaSetting");
        }

        /// <summary>
        /// The persisted form of the selection. The getter returns null when nothing is selected.
        /// </summary>
        public string SelectedSpeechBananaSettingFileName
        {
            get => m_selectedSpeechBananaSetting?.FileName;
            // Setting this, typically during deserialization, picks the entry whose FileName
            // matches. If none matches, it falls back to the entry named "English", then to the
            // first entry, or null. Because it goes through SelectedSpeechBananaSetting, a change
            // notification is raised.
            set => SelectedSpeechBananaSetting =
                m_availableSpeechBananaSettings.FirstOrDefault(n => n.FileName == value) ??
                m_availableSpeechBananaSettings.FirstOrDefault(n => n.Name == "English") ??
                m_availableSpeechBananaSettings.FirstOrDefault();
        }

        /// <summary>
        /// Saves every loaded definition, not only the selected one.
        /// </summary>
        public void Save()
        {
            foreach (var speechBananaSetting in m_availableSpeechBananaSettings) {
                speechBananaSetting.Save();
            }
        }
    }
}
