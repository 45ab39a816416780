/*
 * Defines coloured level bands for a hearing loss display, named sets of bands stored one per JSON
 * file, and a container that loads every such file from a folder and selects one. Sets built from
 * a name or a path mark themselves changed on any list or band edit. They write back on Dispose or
 * process exit when that mark is set. Renaming a set moves its file, and the container persists
 * its choice as a file name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Common.Config.Attributes;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Windows.Media;
using System.Linq;
using Seldavex.MvvmTools.Collections.Interfaces;
using PropertyChangeHelper = Seldavex.MvvmTools.Helpers.Implementations.PropertyChangeHelper;

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    public class HearingLossRegion : PropertyChangeHelper
    {
        public HearingLossRegion() { }
        
        /// <summary>
        /// Copies description, levels and both colours; FontBackground, FontPadding and
        /// FontPosition of the copy stay null.
        /// </summary>
        public HearingLossRegion(HearingLossRegion region)
        {
            m_description = region.m_description;
            m_startLevel = region.m_startLevel;
            m_stopLevel = region.m_stopLevel;
            m_color = region.m_color;
            m_fontColor = region.m_fontColor;
        }

        private string m_description;
        public string Description
        {
            get { return m_description;}
            set
            {
                // LocalizedDescription reads the same field, so its change is announced only when
                // Description actually changed.
                if(SetProperty(value, ref m_description))
                    OnPropertyChanged(nameof(LocalizedDescription));
            }
        }

        /// <summary>
        /// Not serialized; the getter passes the stored text through ResourceStringOrDefault, while
        /// the setter stores the given text as the raw Description.
        /// </summary>
        [JsonIgnore]
        public string LocalizedDescription
        {
            get { return m_description.ResourceStringOrDefault(); }
            set { Description = value; }
        }
        
        private int m_startLevel;
        public int StartLevel
        {
            get { return m_startLevel;}
            set
            {
                SetProperty(value, ref m_startLevel);
            }
        }

        private int m_stopLevel;
        public int StopLevel
        {
            get { return m_stopLevel;}
            set
            {
                SetProperty(value, ref m_stopLevel);
            }
        }
        
        private Color m_color;
        public Color Color
        {
            get { return m_color; }
            set { SetProperty(value, ref m_color); }
        }

        private Color m_fontColor = Colors.White;
        public Color FontColor
        {
            get { return m_fontColor; }
            set { SetProperty(value, ref m_fontColor); }
        }
        
        private Color? m_fontBackground;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Color? FontBackground
        {
            get { return m_fontBackground; }
            set { SetProperty(value, ref m_fontBackground); }
        }

        private Thickness? m_fontPadding;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Thickness? FontPadding
        {
            get { return m_fontPadding; }
            set { SetProperty(value, ref m_fontPadding); }
        }

        private Point? m_fontPosition;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Point? FontPosition
        {
            get { return m_fontPosition; }
            set { SetProperty(value, ref m_fontPosition); }
        }
    }

    public class HearingLossRegionSetting : PropertyChangeHelper, IDisposable
    {
        private readonly AsyncObservableCollection<HearingLossRegion> m_hearingLossRegions = new AsyncObservableCollection<HearingLossRegion>();
        /// <summary>
        /// The constructors taking a name or a path chain here. It sets IsChanged on list changes
        /// and, via the element observer, on band property changes, and registers a process-exit
        /// save of pending changes.
        /// </summary>
        private HearingLossRegionSetting()
        {
            m_hearingLossRegions.CollectionChanged += (s, e) => IsChanged = true;
            m_itemsObserver = new CollectionElementPropertyObserver<HearingLossRegion>(m_hearingLossRegions, (s, e) => IsChanged = true);
                AppDomain.CurrentDomain.ProcessExit += (s, e) => SaveIfChanged();
        }

        /// <summary>
        /// Does not chain to the private constructor, so no change tracking or exit save is wired,
        /// Path and Name stay null, and the given bands are added directly rather than copied.
        /// </summary>
        public HearingLossRegionSetting(IList<HearingLossRegion> regions) { m_hearingLossRegions.AddRange(regions); }

        /// <summary>
        /// Each band is copied, so edits here don't reach the source objects; null regions give an
        /// empty set. Adding the copies can set IsChanged, hence the reset at the end.
        /// </summary>
        public HearingLossRegionSetting(string name, IEnumerable<HearingLossRegion> regions, string rootDir = null) : this()
        {
            m_name = name;
            if (regions != null)
                foreach (HearingLossRegion region in regions)
                    m_hearingLossRegions.Add(new HearingLossRegion(region));
            Path = MakePath(Name, rootDir);
            m_loaded = true;
            IsChanged = false;
        }

        /// <summary>
        /// With no rootDir, the name "Grade 5" becomes DataPath\HearingLoss\ plus the
        /// GetSafeFileName result for "Grade 5" plus ".hlc".
        /// </summary>
        public static string MakePath(string name, string rootDir = null)
		{
            name = FileHelper.GetSafeFileName(name) + HearingLossRegionSettings.DataFileExtension;
            if (rootDir == null) rootDir = System.IO.Path.Combine(SuiteProps.Configuration.DataPath, HearingLossRegionSettings.DataFolder);
            return System.IO.Path.Combine(rootDir, name);
        }

		/// <summary>
		/// Copies another set's bands under a new name into the default folder; a null setting
		/// yields an empty set.
		/// </summary>
		public HearingLossRegionSetting(string name, HearingLossRegionSetting setting) : this(name, setting?.Regions) { }

        /// <summary>
        /// m_loaded is still false while JsonTools.Load fills the object, so a Name read from the
        /// file is only stored, with no file moved. IsChanged is cleared afterwards because filling
        /// the bands can set it.
        /// </summary>
        public HearingLossRegionSetting(string path) : this()
        {
            Path = path;
            JsonTools.Load(this, Path);
            m_loaded = true;
            IsChanged = false;
        }
        
        [JsonIgnore] private bool IsChanged { get; set; }

        private string m_name;
        private bool m_isReadOnly;
        private readonly bool m_loaded;
        private CollectionElementPropertyObserver<HearingLossRegion> m_itemsObserver;

        [JsonIgnore]
        public string FileName
        {
            get
            {
                // Prefers the real file name, which for a set loaded from a path may differ from
                // one rebuilt from Name.
                if (!string.IsNullOrEmpty(Path))
                    return System.IO.Path.GetFileName(Path);
                return FileHelper.GetSafeFileName(m_name) + HearingLossRegionSettings.DataFileExtension;
            }
        }

        public override string ToString() => Name;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Language { get; set; }
		[JsonProperty] public string Name
        {
            get { return m_name; }
            set
            {
                // Both checks use MakePath's default folder, not a rootDir given at construction.
                // The path comparison ignores case, so changing only the letter case of the set's
                // own name is allowed.
                if (value == m_name) return;
                if (m_loaded && File.Exists(MakePath(value)) && !string.Equals(MakePath(value), Path, StringComparison.OrdinalIgnoreCase))
                {
                    // The name belongs to another set's file, so the current name is kept.
                    OnPropertyChanged(nameof(Name));
                    OnPropertyChanged(nameof(LocalizedName));
                    return;
                }

                m_name = value;
                if (m_loaded)
                {
                    // The current file is moved to a ".saved" backup, removed only if saving under
                    // the new path succeeds; a failed save leaves the old content in the backup.
                    // Renaming A to B: A.hlc becomes A.hlc.saved, B.hlc is written, the backup is
                    // deleted.
                    var oldFile = Path + ".saved";
                    if (File.Exists(Path))
                        File.Move(Path, oldFile);

                    Path = MakePath(m_name);

                    if (Save() && File.Exists(oldFile))
                        File.Delete(oldFile);
                }
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(LocalizedName));
            }
        }

        [JsonIgnore]
        public string LocalizedName
        {
            get { return m_name.ResourceStringOrDefault(); }
            set { Name = value; }
        }

		[JsonProperty] public AsyncObservableCollection<HearingLossRegion> Regions => m_hearingLossRegions;

        [JsonIgnore]
        public int NumberOfGrades => Regions?.Count - 1 ?? 0;

        [JsonProperty] public bool IsReadOnly
        {
            get { return m_isReadOnly; }
            set { SetProperty(value, ref m_isReadOnly); }
        }

        [JsonIgnore] public string Path { get; set; }
        
        private bool SaveIfChanged()
        {
            return IsChanged && Save();
        }

		public bool Save()
		{
            // Enums are written as names; IsChanged is cleared only after a successful write, so a
            // failed save is retried by the next SaveIfChanged.
            if (SuiteTools.JsonTools.Save(this, Path, JsonTools.Flags.None, new StringEnumConverter()))
            {
                IsChanged = false;
                return true;
            }
            return false;
		}

        public void Dispose()
        {
            // Pending changes are written first; nulling the observer makes a second Dispose skip
            // its disposal.
            SaveIfChanged();
            m_itemsObserver?.Dispose();
            m_itemsObserver = null;
        }
    }

	public class HearingLossRegionSettings : Settings
	{
        /// <summary>
        /// Loads from the default data folder with 5 as the preferred grade count.
        /// </summary>
        public HearingLossRegionSettings() : this(null){}

        private readonly AsyncObservableCollection<HearingLossRegionSetting> m_availableHearingLossSettings = new AsyncObservableCollection<HearingLossRegionSetting>();
        private const int DefaultGrades = 5;
        public const string DataFolder = "HearingLoss";
        public const string DataFileExtension = ".hlc";
        private HearingLossRegionSetting m_selectedHearingLossSetting;
        private bool m_showDescriptions = true;
        private double m_fontSize = 20;
        private FontWeight m_fontWeight = FontWeights.SemiBold;

        public HearingLossRegionSettings(string rootDir, int defaultGrades = DefaultGrades)
        {
            Load(rootDir, defaultGrades);
        }

        /// <summary>
        /// Rebuilds the list from every .hlc file, sorted by Name, with none if the folder is
        /// missing. Selection order: among sets whose Language passes IsRegion and IsLanguage, the
        /// first whose name contains the grade count as text, else the first of them; then any set
        /// whose name contains it; then the first set; null if empty.
        /// </summary>
        public void Load(string rootDir = null, int defaultGrades = DefaultGrades)
        {
            string regionPath = rootDir ?? System.IO.Path.Combine(SuiteProps.Configuration.DataPath, DataFolder);
			m_availableHearingLossSettings.Clear();
            if (Directory.Exists(regionPath))
            {
                foreach (string file in Directory.EnumerateFiles(regionPath, "*" + DataFileExtension))
                {
                    var instance = new HearingLossRegionSetting(file);
                    m_availableHearingLossSettings.AddSorted(instance, hl => hl.Name);
                }
            }

            var langFitOtoform = m_availableHearingLossSettings.Where(n => !string.IsNullOrEmpty(n.Language) && n.Language.IsRegion() && n.Language.IsLanguage());
            HearingLossRegionSetting languageSettings = null;
            if (langFitOtoform != null && langFitOtoform.Any())
            {
                languageSettings = langFitOtoform?.FirstOrDefault(n => n.Name.Contains(defaultGrades.ToString()));
                if (languageSettings == null)
                {
                    languageSettings = langFitOtoform?.FirstOrDefault();
                }
            }


            
            if(languageSettings == null)
                languageSettings = m_availableHearingLossSettings.FirstOrDefault(n => n.Name.Contains(defaultGrades.ToString()));
            
            if(languageSettings == null)
                languageSettings = m_availableHearingLossSettings.FirstOrDefault();

            SelectedHearingLossRegionSetting = languageSettings;
        }

        [JsonIgnore]
        public HearingLossRegionSetting SelectedHearingLossRegionSetting
        {
            get { return m_selectedHearingLossSetting; }
            set { SetProperty(value, ref m_selectedHearingLossSetting); }
        }

        [JsonIgnore]
		public IObservableCollection<HearingLossRegionSetting> AvailableHearingLossRegionSettings => m_availableHearingLossSettings;

        /// <summary>
        /// Serialized instead of the ignored selection object. Assignment falls back to a set named
        /// Default, then English, then the first set, and selects null only when the list is empty.
        /// </summary>
        public string SelectedHearingLossRegionsFileName
        {
            get { return m_selectedHearingLossSetting?.FileName; }
            set
            {
                var newRegionSettings = m_availableHearingLossSettings.FirstOrDefault(n => n.FileName == value) ??
                                        m_availableHearingLossSettings.FirstOrDefault(n => n.Name == "Default") ??
                                        m_availableHearingLossSettings.FirstOrDefault(n => n.Name == "English") ??
                                        m_availableHearingLossSettings.FirstOrDefault();

                SelectedHearingLossRegionSetting = newRegionSettings;
            }
        }


        /// <summary>
        /// The starting values true, 20 and SemiBold come from the field initializers.
        /// </summary>
        public bool ShowDescriptions
        {
            get { return m_showDescriptions; }
            set { SetProperty(value, ref m_showDescriptions); }
        }

        public double FontSize
        {
            get { return m_fontSize; }
            set { SetProperty(value, ref m_fontSize); }
        }

        public FontWeight FontWeight
        {
            get { return m_fontWeight; }
            set { SetProperty(value, ref m_fontWeight); }
        }

        /// <summary>
        /// Calls Save on every set regardless of its changed flag, so each file is rewritten.
        /// </summary>
        public void Save()
        {
            foreach (HearingLossRegionSetting hearingLossRegionSetting in m_availableHearingLossSettings)
            {
                hearingLossRegionSetting.Save();
            }
        }
    }
}
