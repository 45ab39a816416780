namespace Common.Config.TestSettings.Common
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.IO;
  using System.Linq;
  using global::Common.Interfaces;
  using global::Common.Interfaces.Enums;
  using global::Common.Localization.Properties;
  using global::Common.SuiteTools;
  using Seldavex.MvvmTools.Collections;
  using Seldavex.MvvmTools.Collections.Interfaces;
  using Seldavex.MvvmTools.Helpers.Implementations;
  using Newtonsoft.Json;

  /// <summary>
  /// Manages hearing aid settings for both ears or in same earside mode.
  /// AH4 can not program hearing aids independently, so all test adjust the preset for both ear mode only.
  /// </summary>
  [JsonObject(MemberSerialization.OptIn)]
  public class HearingAidManager : PropertyChangeHelper
  {
    private static readonly Guid c_defaultGuid = new Guid("7CC4F8C9-AB46-4700-A24A-B4C4BF94CFEC");
    private static readonly string c_DirName = HearingAidSettings.FolderName; // Do not change it. Used also in Newtonsoft
    private static readonly string c_FileExt = HearingAidSettings.FileExtension; // Do not change it. Used also in Newtonsoft
    private static readonly string c_DefaultFileName = "Default";
    private static readonly string c_SettingsFile = "HearingAidSettings.json";

    private Dictionary<Earside, HearingAidSettings> m_hearingAids;
    private bool m_changed;

    /// <summary>
    /// Initializes a new instance of the <see cref="HearingAidManager"/> class.
    /// Loads the stored hearing aid settings
    /// </summary>
    public HearingAidManager()
    {
      SuiteProps.Register<HearingAidManager>(this);
      // Only the private HearingAids property is serialized, and Earside keys and enum values are
      // written as names rather than numbers.
      JsonTools.Load(this, Path.Combine(DirPath, c_SettingsFile), new JsonConverter[] { new Newtonsoft.Json.Converters.StringEnumConverter() });
      
      if (m_hearingAids == null)
      {
        m_hearingAids = new Dictionary<Earside, HearingAidSettings>();
      }

      // A missing or empty file yields same-earside mode: one Undefined entry built from the
      // preset file named Default, if that file exists.
      if (m_hearingAids.Count == 0)
      {
        m_hearingAids.Add(Earside.Undefined, new HearingAidSettings(c_DefaultFileName));
      }

      foreach (var hi in m_hearingAids)
      {
        hi.Value.PropertyChanged += OnHearingAidPropertyChanged;
      }

      // Settings are written once, when the process exits, and only if something changed since
      // loading or the last save.
      AppDomain.CurrentDomain.ProcessExit += (s, e) => Save();

      // The HearingAids setter run by the load sets m_changed. It is reset here so an unchanged
      // load isn't written again at exit.
      m_changed = false;
    }

    /// <summary>
    /// Return the prests dir path
    /// </summary>
    public static string DirPath => Path.Combine(SuiteProps.Configuration.DataPath, c_DirName);

    /// <summary>
    /// Returns all the presets located in the default folder
    /// </summary>
    /// <param name="addDefault">If true the default preset is inserted first</param>
    /// <param name="presets">An optional presets collection</param>
    /// <returns>The presets found. Never null.</returns>
    public static IObservableCollection<HearingAidSettings> EnumeratePresets(bool addDefault = true, IObservableCollection<HearingAidSettings> presets = null)
    {
      if (presets == null)
      {
        presets = new ObservableCollection<HearingAidSettings>();
      }

      var dirPath = DirPath;
      if (Directory.Exists(dirPath))
      {
        foreach (var filePath in Directory.EnumerateFiles(dirPath, "*" + c_FileExt))
        {
          // The default file is skipped because the default preset is built by
          // CreateDefaultSettings and, with addDefault, inserted first.
          if (!IsDefaultPreset(filePath))
          {
            HearingAidSettings hi = new HearingAidSettings();
            // Files that fail to load are left out without notice.
            if (hi.Load(filePath))
            {
              presets.Add(hi);
            }
          }
        }
      }
      else
      {
        FileHelper.CreateDirectory(dirPath, false);
      }

      // Sorting covers items already in the caller's collection as well. The collection is
      // refilled in place so the caller keeps the same instance, and the default is inserted
      // afterwards so it stays at index 0.
      var ordered = presets.OrderBy(hi => hi.Name).ToList();
      presets.Clear();
      foreach (var hi in ordered)
      {
        presets.Add(hi);
      }

      if (addDefault)
      {
        presets.Insert(0, CreateDefaultSettings());
      }

      return presets;
    }

    /// <summary>
    /// Given a name it constructs the equivalent file name
    /// </summary>
    /// <param name="name">The fiile name without any extension</param>
    /// <returns>The full path</returns>
    public static string MakeFilePath(string name) => Path.Combine(DirPath, HearingAidSettings.MakeFileName(name));

    /// <summary>
    /// Create a binaural default hiSettings
    /// </summary>
    private static HearingAidSettings CreateDefaultSettings()
    {
      // The fixed Guid lets IsDefaultPreset recognize this preset even without a file named
      // Default.
      return new HearingAidSettings(c_DefaultFileName)
      {
        Name = Resources.Default,
        Guid = c_defaultGuid
      };
    }
    
    /// <summary>
    /// Gets the hearing aid hiSettings dictionary
    /// </summary>
    [JsonProperty]
    private Dictionary<Earside, HearingAidSettings> HearingAids
    {
      get => m_hearingAids;
      set
      {
        // This is a reference comparison, so assigning the same dictionary doesn't mark a change.
        if (value == m_hearingAids)
          return;

        m_hearingAids = value;
        m_changed = true;
      }
    }

    /// <summary>
    /// Gets whether the same earside mode is set
    /// </summary>
    public bool IsSameEarside => m_hearingAids?.ContainsKey(Earside.Undefined) ?? false;

    /// <summary>
    /// Checks if the <paramref name="filePath"/> coresponds to a default preset 
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static bool IsDefaultPreset(string filePath) => !string.IsNullOrEmpty(filePath) && Path.GetFileNameWithoutExtension(filePath).Equals(c_DefaultFileName, StringComparison.InvariantCultureIgnoreCase);
    /// <summary>
    /// Either test is enough. For example, a file named "DEFAULT.haid" counts as default whatever
    /// its Guid.
    /// </summary>
    public static bool IsDefaultPreset(HearingAidSettings hi) => hi.Guid == c_defaultGuid || IsDefaultPreset(hi.FilePath);

    /// <summary>
    /// Saves the hiSettings as a preset
    /// </summary>
    /// <param name="name">The name of the preset</param>
    /// <param name="hiSettings">The hiSettings to save</param>
    public void SavePreset(string name, HearingAidSettings settings) => settings.SaveAs(name);

    /// <summary>
    /// Checks if <paramref name="hiSettings"/> can be deleted
    /// </summary>
    public bool CanDeletePreset(HearingAidSettings hiSettings) => hiSettings != null && !IsDefaultPreset(hiSettings);

    /// <summary>
    /// Deletes a preset. Can't delete default preset.
    /// </summary>
    /// <param name="hiSettings">The hiSettings preset to delete</param>
    /// <returns>True for success, false otherwise</returns>
    public bool DeletePreset(HearingAidSettings hiSettings)
    {
      if (CanDeletePreset(hiSettings))
        {

          hiSettings.Delete();
          return true;
        }

      return false;
    }

    /// <summary>
    /// Returns the hearing aid setting base on the <paramref name="earside"/> 
    /// </summary>
    /// <param name="earside">The earside to retrieve the hiSettings</param>
    /// <param name="baseHearingAidSetings">The base hearing aid settings.
    /// This will be copied and used as the hiSettings for the <paramref name="earside"/>
    /// if the explicit hiSettings are before <see cref="Earside.Undefined"/> </param>
    /// <returns></returns>
    public HearingAidSettings GetHearingAid(Earside earside, HearingAidSettings baseHearingAidSetings = null) => GetHearingAid(earside, baseHearingAidSetings, true);

    /// <summary>
    /// Returns the hearing aid setting base on the <paramref name="earside"/> 
    /// </summary>
    /// <param name="earside">The earside to retrieve the hiSettings</param>
    /// <param name="baseHearingAidSetings">The base hearing aid settings.
    /// This will be copied and used as the hiSettings for the <paramref name="earside"/>
    /// if the explicit hiSettings are before <see cref="Earside.Undefined"/> </param>
    /// <param name="strictEarside">
    /// If true then the hiSettings will be return only if it matches the <paramref name="earside"/> otherwise
    /// a hiSettings for any earside may be returned
    /// </param>
    /// <returns></returns>
    private HearingAidSettings GetHearingAid(Earside earside, HearingAidSettings baseHearingAidSetings, bool strictEarside)
    {
      // The exact earside is tried first. Non-strict lookups, used by LeftHearingAid and
      // RightHearingAid, then fall back to the shared same-earside entry, so both ears resolve to
      // it in that mode. Only when neither exists is the base or default stored for that earside.
      // Same is stored as the same-earside entry.
      if (earside == Earside.Same)
      {
        earside = Earside.Undefined;
      }

      if (m_hearingAids.TryGetValue(earside, out var settings))
      {
        return settings;
      }

      if (!strictEarside && m_hearingAids.TryGetValue(Earside.Undefined, out settings))
      {
        return settings;
      }

      settings = baseHearingAidSetings;
      if (settings == null)
      {
        settings = CreateDefaultSettings();
      }

      if (settings != null)
      {
        SetHearingAid(earside, settings);
        // Return the stored copy so edits to it are tracked.
        if (!m_hearingAids.TryGetValue(earside, out settings))
        {
          settings = m_hearingAids[Earside.Undefined];
        }
      }

      return settings;
    }

    public void SetHearingAid(Earside earside, HearingAidSettings settings)
    {
      // Same is stored as the same-earside entry.
      if (earside == Earside.Same)
      {
        earside = Earside.Undefined;
      }

      // This is a reference comparison, so setting the already stored instance again does nothing
      // and leaves m_changed alone.
      if (m_hearingAids.TryGetValue(earside, out var oldSettings) && settings == oldSettings)
        return;

      // All handlers are detached before entries are removed or replaced, and reattached to the
      // current entries afterwards. Dropped settings then stop marking this manager changed, and
      // no entry gets the handler twice.
      foreach (var hi in m_hearingAids)
      {
        hi.Value.PropertyChanged -= OnHearingAidPropertyChanged;
      }

      // Both per-ear entries give way to one shared copy. Both ear properties are raised because
      // both now resolve to it.
      if (earside.IsLikeDualSide())
      {
        _ = m_hearingAids.Remove(Earside.Left);
        _ = m_hearingAids.Remove(Earside.Right);
        m_hearingAids[Earside.Undefined] = (HearingAidSettings)settings.Clone(); // If a logical same earside then use a copy
        OnPropertyChanged(nameof(LeftHearingAid));
        OnPropertyChanged(nameof(RightHearingAid));
      }
      else
      {
        // The dictionary gets its own clone, so later edits to the caller's instance don't reach
        // it.
        m_hearingAids[earside] = (HearingAidSettings)settings.Clone(); // Use a copy
        // Switching one ear while in same-earside mode splits the shared entry, and the shared
        // settings move to the opposite ear so it keeps its values. Example: {Undefined: A} with
        // SetHearingAid(Left, X) gives {Left: copy of X, Right: A}. When X is A itself, A is
        // cloned so the two ears never hold one object.
        if (m_hearingAids.TryGetValue(Earside.Undefined, out var sameEarsideSettings))
        {
          _ = m_hearingAids.Remove(Earside.Undefined);
          if (sameEarsideSettings == settings)
            sameEarsideSettings = (HearingAidSettings)sameEarsideSettings.Clone(); ;
          m_hearingAids.Add(earside.Opposite(), sameEarsideSettings);
        }
        OnPropertyChanged(earside == Earside.Left ? nameof(LeftHearingAid) : nameof(RightHearingAid));
      }

      foreach (var hi in m_hearingAids)
      {
        hi.Value.PropertyChanged += OnHearingAidPropertyChanged;
      }

      m_changed = true;


    }

    /// <summary>
    /// Handles property update and notifies the listeners
    /// </summary>
    private void OnHearingAidPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      // Any edit other than the name clears Name, so edited settings stop showing the preset they
      // came from. Clearing Name raises a Name change that comes back here and is left alone, so
      // there is no loop.
      if (args.PropertyName != nameof(HearingAidSettings.Name))
      {
        (sender as HearingAidSettings).Name = null;
      }

      // In same-earside mode both getters return the shared entry, so one edit raises both ear
      // properties.
      if (sender == LeftHearingAid)
      {
        OnPropertyChanged(nameof(LeftHearingAid));
      }

      if (sender == RightHearingAid)
      {
        OnPropertyChanged(nameof(RightHearingAid));
      }

      m_changed = true;
    }

    /// <summary>
    /// Gets the left hearing aid
    /// </summary>
    public HearingAidSettings LeftHearingAid => GetHearingAid(Earside.Left, null, false);

    /// <summary>
    /// Gets the right hearing aid
    /// </summary>
    public HearingAidSettings RightHearingAid => GetHearingAid(Earside.Right, null, false); 

    /// <summary>
    /// Saves serializable properties.
    /// </summary>
    private void Save(bool force = false)
    {
      // Writes only when something changed, unless force is set.
      if (m_changed | force)
      {
        JsonTools.Save(this, Path.Combine(DirPath, c_SettingsFile), new JsonConverter[] { new Newtonsoft.Json.Converters.StringEnumConverter() });
        m_changed = false;
      }
    }
  }
}
