/*
 * Keeps one named speech banana (tone points, phoneme points and a reference to a separate
 * common-sounds file) and stores it as JSON in an .sbc file under DataPath\SpeechBanana. Adding,
 * removing or editing any point sets IsChanged, which arms m_delayedSaver. When the saver fires,
 * and again on Dispose or process exit, SaveIfChanged writes the file. Each constructor builds or
 * loads the content first, then sets m_loaded and clears IsChanged, so construction leaves no
 * pending save and a Name set during loading moves no files. Once loaded, renaming moves the file
 * to the path for the new name.
 */
namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    using global::Common.SuiteTools;
    using Seldavex.MvvmTools.Collections;
    using Seldavex.MvvmTools.Helpers.Implementations;
    using global::System.IO;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    using System.Collections.Generic;

    public class SpeechBananaSetting : PropertyChangeHelper, IDisposable
    {
        #region Private Fields

        private readonly AsyncObservableCollection<TonePoint> m_bananaPoints = new AsyncObservableCollection<TonePoint>();
        private readonly AsyncObservableCollection<PhonemePoint> m_phonemePoints = new AsyncObservableCollection<PhonemePoint>();
        private readonly CommonSounds m_commonSounds = new CommonSounds();

        private string m_name;
        private string m_language;

        private bool m_isReadOnly = false;
        /// <summary>
        /// Stays false until a constructor finishes; the Name setter uses it to tell a load apart
        /// from a rename.
        /// </summary>
        private readonly bool m_loaded = false;
        private bool m_changed = false;
        private string m_commonSoundsName;
        private readonly IntervalAction<SpeechBananaSetting> m_delayedSaver;

        private CollectionElementPropertyObserver<TonePoint> m_bananaPointsObserver = null;
        private CollectionElementPropertyObserver<PhonemePoint> m_phonemePointsObserver = null;

        #endregion

        #region Constructors

        private SpeechBananaSetting()
        {
            // The handlers and element observers are attached before any point is added, so even
            // additions made in the constructors set IsChanged; the constructors clear the flag at
            // the end.
            m_bananaPoints.CollectionChanged += OnBananaPointsCollectionChanged;
            m_phonemePoints.CollectionChanged += OnPhonemePointsCollectionChanged;

            m_bananaPointsObserver = new CollectionElementPropertyObserver<TonePoint>(m_bananaPoints, OnBananaCollectionElementChanged);
            m_phonemePointsObserver = new CollectionElementPropertyObserver<PhonemePoint>(m_phonemePoints, OnPhonemeCollectionElementChanged);

            // The saver ignores its argument; it always saves this instance, and only if something
            // changed.
            m_delayedSaver = new IntervalAction<SpeechBananaSetting>(a => SaveIfChanged());

            // Pending changes are written when the process exits, even if Dispose was never
            // called.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => SaveIfChanged();
        }

        public SpeechBananaSetting(string name, IEnumerable<TonePoint> bananaPoints, IEnumerable<PhonemePoint> phoPoints) : this()
        {
            m_name = name;

            // Each point is copied into a new object, so the new setting shares no points with its
            // source; a null sequence leaves that collection empty.
            if (bananaPoints != null)
            {
                foreach (TonePoint pt in bananaPoints)
                {
                    m_bananaPoints.Add(new TonePoint(pt.Frequency, pt.Level));
                }
            }

            if (phoPoints != null)
            {
                foreach (PhonemePoint pt in phoPoints)
                {
                    m_phonemePoints.Add(new PhonemePoint(pt.Frequency, pt.Level, pt.Phoneme));
                }
            }

            // For example, a name that GetSafeFileName keeps as it is, such as Adult, gives
            // DataPath\SpeechBanana\Adult.sbc.
            Path = MakePath(Name);

            m_loaded = true;
            IsChanged = false;
        }

        /// <summary>
        /// With a null source, both collections stay empty and CommonSounds is set to null, which
        /// equals the unset name, so nothing is loaded; otherwise the source's common-sounds file
        /// is loaded. Language, CanoeOpacity and IsReadOnly are not taken over.
        /// </summary>
        public SpeechBananaSetting(string name, SpeechBananaSetting setting) : this(name, setting?.Points, setting?.PhonemePoints)
        {
            CommonSounds = setting?.CommonSounds;
        }

        internal SpeechBananaSetting(string path) : this()
        {
            Path = path;

            // Setting Name here touches no files because m_loaded is still false; point additions
            // set IsChanged, which is cleared below.
            JsonTools.Load(this, Path);
            
            m_loaded = true;
            IsChanged = false;
        }

        #endregion

        //We use this so we don't start the save process too early while still building the set
        //when it was read from the file. 

        #region Private Properties

        [JsonIgnore]
        bool IsChanged
        {
            get { return m_changed; }
            set
            {
                // True sets the saver's interval to 10000 so a save follows later; false stops the
                // saver, so a finished load or a successful Save cancels any pending save.
                m_changed = value;
                if (value)
                    m_delayedSaver.Interval = 10000;
                else m_delayedSaver.Stop();
            }
        }

        #endregion

        #region Public Properties

        [JsonIgnore]
        public string FileName
        {
            // The same file name that MakePath builds, without the directory.
            get { return FileHelper.GetSafeFileName(m_name, true) + ".sbc"; }
        }

        #endregion

        //Listen to collection changes, so we can reliably set the changed flag.

        #region Private Methods

        void OnBananaCollectionElementChanged(object sender, System.ComponentModel.PropertyChangedEventArgs agrs)
        {
            IsChanged = true;
        }

        void OnPhonemeCollectionElementChanged(object sender, System.ComponentModel.PropertyChangedEventArgs agrs)
        {
            IsChanged = true;
        }

        void OnBananaPointsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs agrs)
        {
            IsChanged = true;
        }

        void OnPhonemePointsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs agrs)
        {
            IsChanged = true;
        }

        #endregion

        //Nice to have. Since these are referenced in lists.

        #region Public Methods

        public override string ToString()
        {
            // Returns null while Name is unset.
            return Name;
        }

        #endregion

        #region Public Properties

        [JsonProperty]
        public string Name
        {
            get { return m_name; }
            set 
            {
                // An unchanged name returns early, so no file is moved and no change is raised.
                if (value == m_name)
                    return;

                m_name = value;
                if (m_loaded)
                {
                    //First move the file to a temporary location, in case we back out of the change.
                    string tempPath = Path + ".saved";
                    // For example, ...\Adult.sbc becomes ...\Adult.sbc.saved; the old file is
                    // moved only if it exists.
                    if (File.Exists(Path))
                        File.Move(Path, tempPath);

                    // Path now points at the new name, and Save writes there at once without
                    // waiting for the delayed saver. If Save fails, the old file stays at the
                    // .saved path while Path keeps the new value.
                    Path = MakePath(m_name);
                    //See if we can save to new file. 
                    if (Save())
                    {
                        //Erase the old file if saved ok.
                        if (File.Exists(tempPath))
                            File.Delete(tempPath);
                    }
                }

                // Raised during loading as well as afterwards.
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Not stored in the file; it is derived from Name or given to the loading constructor.
        /// </summary>
        [JsonIgnore]
        [CloneIgnore]
        public string Path { get; set; }

        #endregion

        #region Public Methods

        public static string MakePath(string name)
        {
            // The name passes through GetSafeFileName before .sbc is added, so the file name may
            // differ from Name.
            return System.IO.Path.Combine(SuiteProps.Configuration.DataPath,
                "SpeechBanana",
                FileHelper.GetSafeFileName(name, true) + ".sbc");
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// A plain setter: changing Language raises no change and does not set IsChanged, so it is
        /// written only when some other change or an explicit Save triggers a save.
        /// </summary>
        [JsonProperty]
        public string Language
        {
            get { return m_language; }
            set { m_language = value; }
        }

        [JsonProperty]
        public AsyncObservableCollection<TonePoint> Points
        {
            get { return m_bananaPoints; }
        }

        [JsonProperty]
        public AsyncObservableCollection<PhonemePoint> PhonemePoints
        {
            get { return m_phonemePoints; }
        }

        [JsonIgnore]
        public AsyncObservableCollection<CommonSoundPoint> CommonSoundPoints
        {
            // Not stored in the .sbc; these points come from the common-sounds file named by
            // CommonSounds.
            get { return m_commonSounds.Points; }
        }

        [JsonProperty]
        public double CanoeOpacity { get { return m_canoeOpacity; } set { m_canoeOpacity = value; } }
        /// <summary>
        /// Starts at 1.0; like Language, changing it does not set IsChanged.
        /// </summary>
        double m_canoeOpacity = 1.0;

        [JsonIgnore]
        public double CommonSoundsOpacity { get { return m_commonSounds.Opacity; } }

        void LoadCommonSounds()
        {
            // A missing name means no common sounds, so any points loaded earlier are cleared.
            if (string.IsNullOrEmpty(m_commonSoundsName))
            {
                m_commonSounds.Points.Clear();
                return;
            }

            // The stored name is used as the file name with nothing appended.
            string path = System.IO.Path.Combine(SuiteProps.Configuration.DataPath,
                "SpeechBanana", m_commonSoundsName);

            JsonTools.Load(m_commonSounds, path);
        }

        /// <summary>
        /// Private, yet serialized through JsonProperty. When JSON sets it, the named common-sounds
        /// file is loaded at once; setting the same name again does not reload.
        /// </summary>
        [JsonProperty]
        string CommonSounds
        {
            get => m_commonSoundsName;
            set
            {
                if (value != m_commonSoundsName)
                {
                    m_commonSoundsName = value;
                    LoadCommonSounds();
                }
            }
        }

        [JsonProperty]
        public bool IsReadOnly
        {
            get { return m_isReadOnly; }
            // Stored in the file, but like the other scalar properties it does not set IsChanged.
            set { SetProperty(value, ref m_isReadOnly, nameof(IsReadOnly)); }
        }

        #endregion

        //The actual core of this class that does the saves when something has changed.
        //Other parts of the app also perform saves, but not all do. There is a countdown timer
        //that goes after a few seconds. But if the app exits quickly, we we usually get a save
        //from being a good citizen as well. This Dispose is part of that.

        #region Private Methods

        bool SaveIfChanged()
        {
            // Short-circuits, so nothing is written when unchanged; false means either that
            // nothing changed or that the save failed.
            return IsChanged && Save();
        }

        #endregion

        //All the rest is straigtforward. .

        #region Public Methods

        public bool Save()
        {
            // StringEnumConverter writes enum values as their names. A failed save leaves
            // IsChanged true, so Dispose or process exit tries again.
            if (JsonTools.Save(this, Path, flags: 0, new StringEnumConverter()))
            {
                IsChanged = false;
                return true;
            }

            return false;
        }

        public void Dispose()
        {
            // Saves before detaching the observers. After that, edits to existing points no longer
            // set IsChanged, though adds and removes still do through the collection handlers.
            // Nulling the fields lets a second Dispose skip them.
            SaveIfChanged();
            m_bananaPointsObserver?.Dispose();
            m_phonemePointsObserver?.Dispose();

            m_bananaPointsObserver = null;
            m_phonemePointsObserver = null;
        }

        #endregion
    }
}
