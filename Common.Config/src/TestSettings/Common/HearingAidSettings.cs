/*
 * Holds one hearing aid preset: fitting properties, hearing aid test frequency lists and a
 * voltage, stored as a JSON file in the FolderName folder under the data path. Load resolves a
 * bare name or a rooted path, fills the object through JsonTools and makes sure a Guid exists.
 * Once an instance has been loaded or saved, each property notification goes through
 * OnPropertyChanged to SaveInternal and writes the file again. Element changes in the three
 * frequency lists are raised as changes of the list property, so they reach that same write. Clone
 * gives a copy with a new Guid and lists filled element by element.
 */
namespace Common.Config.TestSettings.Common
{
  using System;
  using System.Collections.Specialized;
  using System.IO;
  using System.Runtime.CompilerServices;
  using System.Runtime.Serialization;
  using global::Common.Config.Attributes;
  using global::Common.Interfaces.Enums;
  using global::Common.SuiteTools;
  using Seldavex.MvvmTools.Collections;
  using Seldavex.MvvmTools.Collections.Interfaces;
  using Seldavex.MvvmTools.Helpers.Implementations;
  using Newtonsoft.Json;
  using Newtonsoft.Json.Converters;

  /// <summary>
  /// Represents hearing aid setttings as seen in NOAHlink Control Center
  /// Note: The properties that have the availability list attribute are set by AH4
  /// Note2: Do not change the enum values due to persistence
  /// </summary>
  public partial class HearingAidSettings : Settings, ICloneable
  {
    /// <summary>
    /// HearingAidManager builds its preset folder and file pattern from these same two values, so a
    /// change here also moves its files.
    /// </summary>
    public static string FolderName = "HearingAids";
    public static string FileExtension = ".haid";

    private string m_name;
    private bool? m_isBinaural;
    private HiVentTypes m_ventSize;
    private HiType m_hearingAidType;
    private HiDepth m_fittingDepth;
    private HiCircuitType m_circuitType;
    private int m_numberOfChannels;
    /// <summary>
    /// The lists are created once and never replaced; the get-only JSON properties make Json.NET
    /// fill these existing instances when it reads a file.
    /// </summary>
    private readonly ObservableCollection<int> m_hfaFrequencies;
    private readonly ObservableCollection<int> m_agcTestFrequencies;
    private readonly ObservableCollection<int> m_crossoverFrequencies;
    private HiTubing m_tubing;
    private HiCompressionSpeed m_compressionSpeed;
    private double m_voltage;
    private int? m_levelFrequency;

    /// <summary>
    /// Initializes an HearingAidSettings object
    /// </summary>
    public HearingAidSettings(string fileName) : this() => Load(fileName);

    /// <summary>
    /// The defaults set here are the same ones OnDeserialized puts back when a file leaves a list
    /// empty.
    /// </summary>
    public HearingAidSettings()
    {
      m_hfaFrequencies = new ObservableCollection<int> { 1000, 1600, 2500 };
      m_agcTestFrequencies = new ObservableCollection<int> { 1000 };
      m_crossoverFrequencies = new ObservableCollection<int>();
      // Each element change is raised as a change of the owning list property, which also triggers
      // the automatic write once IsLoaded is true.
      m_hfaFrequencies.CollectionChanged += OnCollectionChanged;
      m_agcTestFrequencies.CollectionChanged += OnCollectionChanged;
      m_crossoverFrequencies.CollectionChanged += OnCollectionChanged;
    }

    /// <summary>
    /// Gets or sets the guid of an unique file setting.
    /// If a file has been loaded then the GUID it's initialized
    /// </summary>
    [DoNotShow]
    [CloneIgnore]
    public Guid Guid { get; set; }

    /// <summary>
    /// Gets or sets the name
    /// Paramater used in control center only
    /// </summary>
    [DoNotShow]
    public string Name
    {
      get => m_name;
      set
      {
        // Description is built from Name, so bindings to it are refreshed only when the name
        // actually changes.
        if (SetProperty(value, ref m_name))
        {
          OnPropertyChanged(nameof(Description));
        }
      }
    }

    public override string ToString() => Name;

    /// <summary>
    /// Gets a name/description based on the available properties
    /// </summary>
    [DoNotShow]
    [JsonIgnore]
    public string Description
    {
      get
      {
        // Example: Name "Office" with HearingAidType BTE gives "Office (BTE)"; an empty or null
        // Name gives just "BTE".
        string name = "";
        if (!string.IsNullOrEmpty(Name))
        {
          name += Name + " (";
        }
        name += $"{HearingAidType}";

        if (!string.IsNullOrEmpty(Name))
        {
          name += ")";
        }

        return name;
      }
    }

    /// <summary>
    /// Whatever final extension is left after GetSafeFileName is replaced by FileExtension.
    /// </summary>
    public static string MakeFileName(string name) => Path.ChangeExtension(FileHelper.GetSafeFileName(name, true), FileExtension);

    [Target("Fitting")]
    [ExcludedValues(HiType.Unknown, HiType.RiteITERite, HiType.RiteCTE, HiType.User)]
    [Label("HearingAidType_Desc")]
    public HiType HearingAidType
    {
      get => m_hearingAidType;
      set
      {
        // Aggregate some values on device since AH4
        if (value == HiType.User)
        {
          value = HiType.BTE;
        }
        else if (value == HiType.RiteITERite || value == HiType.RiteCTE)
        {
          value = HiType.RITE;
        }

        // The value is compared after folding, so setting RiteCTE while the type is already RITE
        // counts as no change and raises nothing.
        if (SetProperty(value, ref m_hearingAidType))
        {
          OnPropertyChanged(nameof(Description));
        }
      }
    }

    [Target("Fitting")]
    [AvailableValuesList(HiVentTypes.Acry, HiVentTypes.Open, HiVentTypes.Close, HiVentTypes.Power, HiVentTypes.Tele, HiVentTypes.Cros, HiVentTypes.RIES)]
    [Label("VentSize_Desc")]
    public HiVentTypes VentSize
    {
      get => m_ventSize;
      set
      {
        if (SetProperty(value, ref m_ventSize))
        {
          OnPropertyChanged(nameof(Description));
        }
      }
    }

    [Target("Fitting")]
    [ExcludedValues(HiTubing.Unknown)]
    [Label("Tubing_Desc")]
    public HiTubing Tubing
    {
      get => m_tubing;
      set
      {
        if (SetProperty(value, ref m_tubing))
        {
          OnPropertyChanged(nameof(Description));
        }
      }
    }

    [Target("Fitting")]
    [ExcludedValues(HiDepth.Unknown)]
    [Label("FittingDepth_Desc")]
    public HiDepth FittingDepth
    {
      get => m_fittingDepth;
      set
      {
        if (SetProperty(value, ref m_fittingDepth))
        {
          OnPropertyChanged(nameof(Description));
        }
      }
    }

    [Target("Fitting")]
    [Label("IsBinaural_Desc")]
    public bool? IsBinaural
    {
      get => m_isBinaural;
      set => SetProperty(value, ref m_isBinaural);
    }

    [Target("Fitting")]
    [ExcludedValues(HiCompressionSpeed.Unknown)]
    [Label("CompressionSpeed_Desc")]
    public HiCompressionSpeed CompressionSpeed
    {
      get => m_compressionSpeed;
      set => SetProperty(value, ref m_compressionSpeed);
    }

    [Target("Fitting")]
    [ExcludedValues(HiCircuitType.Unknown)]
    [Label("CircuitType_Desc")]
    public HiCircuitType CircuitType
    {
      get => m_circuitType;
      set
      {
        if (SetProperty(value, ref m_circuitType))
        {
          // IsWDRC decides whether NumberOfChannels can be edited, and ActualNumberOfChannels
          // depends on the circuit, so both are re-raised.
          OnPropertyChanged(nameof(IsWDRC));
          OnPropertyChanged(nameof(ActualNumberOfChannels));
          OnPropertyChanged(nameof(Description));
        }
      }
    }

    [Target("Fitting")]
    [View(ViewType.ComboBox, 1, 18)]
    [Label("NumberOfChannels")]
    [EnabledBinding(nameof(IsWDRC))]
    public int NumberOfChannels
    {
      get => m_numberOfChannels;
      set => SetProperty(value, ref m_numberOfChannels);
    }

    [JsonIgnore]
    [DoNotShow]
    public bool IsWDRC => CircuitType == HiCircuitType.WDRC;

    [JsonIgnore]
    [DoNotShow]
    public int ActualNumberOfChannels
    {
      get
      {
        // Only Linear is forced to one channel. Example: Linear with NumberOfChannels 8 gives 1,
        // while WDRC or any other circuit, Unknown included, gives 8.
        if (CircuitType != HiCircuitType.Linear)
          return NumberOfChannels;

        return 1;
      }
    }

    /// <summary>
    /// Gets the frequency list for the HFA test
    /// </summary>
    [Target("HIT")]
    [View(ViewType.IntList, 1, 8000)]
    [Label("HFAFrequencies_Desc")]
    [JsonProperty(TypeNameHandling = TypeNameHandling.None)]
    public IObservableCollection<int> HfaFrequencies => m_hfaFrequencies;

    [Target("HIT")]
    [View(ViewType.IntText)]
    [Label("SingleFrequency")]
    public int? LevelFrequency
    {
      get => m_levelFrequency;
      set
      {
        // Clamp examples: -5 becomes 0, 60 becomes 125, 20000 becomes 12500. Zero and null pass
        // through unchanged, because every comparison with null is false.
        if (value < 0)
          value = 0;
        else if (value > 0 && value < 125) // Equipment lower-bound for frequency is 125 Hz
          value = 125;
        else if (value > 12500)            // Equipment upper-bound for frequency is 12.5 kHz 
          value = 12500;

        SetProperty(value, ref m_levelFrequency);
      }
    }

    /// <summary>
    /// Gets the frequency list for the AGC test
    /// </summary>
    [Target("HIT")]
    [View(ViewType.IntList, 1, 8000)]
    [Label("AgcTestFrequencies_Desc")]
    [JsonProperty(TypeNameHandling = TypeNameHandling.None)]
    public IObservableCollection<int> AgcTestFrequencies => m_agcTestFrequencies;

    /// <summary>
    /// Gets the crossover frequencies between the channels of a non-linear aid (edited in the fitting side panel)
    /// </summary>
    [DoNotShow]
    [JsonProperty(TypeNameHandling = TypeNameHandling.None)]
    public IObservableCollection<int> CrossoverFrequencies => m_crossoverFrequencies;

    [Target("HIT")]
    [AvailableValuesRange(0.1, 1.5, 0.1)]
    [View(ViewType.ComboBox)]
    [Label("Voltage_Desc")]
    public double Voltage
    {
      get => m_voltage;
      set => SetProperty(value, ref m_voltage);
    }

    /// <summary>
    /// Gets the path if a file was loaded or saved
    /// </summary>
    [DoNotShow]
    [JsonIgnore]
    [CloneIgnore]
    internal string FilePath { get; set; }

    [DoNotShow]
    [JsonIgnore]
    [CloneIgnore]
    public bool IsLoaded { get; set; }

    /// <summary>
    /// FilePath is set before the existence check. A failed load still leaves it pointing at the
    /// target file, which a later Save or SaveAs writes.
    /// </summary>
    public bool Load(string path) // name only or path with a full path
    {
      try
      {
        if (!string.IsNullOrEmpty(path))
        {
          if (Path.IsPathRooted(path))
          {
            FilePath = path;
          }
          else
          {
            FilePath = Path.Combine(SuiteProps.Configuration.DataPath, FolderName, MakeFileName(path));
          }
        }
        else
        {
          FilePath = Path.Combine(SuiteProps.Configuration.DataPath, FolderName, MakeFileName(Name));
        }

        // Keeping IsLoaded false while JsonTools fills the properties stops each setter from
        // writing the file back halfway through the load.
        IsLoaded = false;

        if (!File.Exists(FilePath))
        {
          return false;
        }

        // Only the HFA and AGC lists are wrapped in SuppressCollectionNotifications; changes to
        // the crossover list during the load are still raised.
        using (var hfaSuppression = new Seldavex.MvvmTools.Collections.SuppressCollectionNotifications(m_hfaFrequencies, true))
        using (var agcSuppression = new Seldavex.MvvmTools.Collections.SuppressCollectionNotifications(m_agcTestFrequencies, true))
        {
          if (!JsonTools.Load(this, FilePath, new JsonConverter[] { new Newtonsoft.Json.Converters.StringEnumConverter() }))
          {
            return false;
          }

          IsLoaded = true;
        }

        return true;

      }
      catch (Exception)
      {
      }
      finally
      {
        // The finally block runs on every return and after an exception. A Guid read from the file
        // is kept, and a new one is made only when none was set.
        if (Guid == Guid.Empty)
        {
          Guid = Guid.NewGuid();
        }
      }

      // Reached only when an exception was caught and swallowed.
      return false;

    }

    public void Save()
    {
      // Setting IsLoaded afterwards turns on the automatic write, so every later property change
      // rewrites this file.
      JsonTools.Save(this, FilePath, JsonTools.Flags.None, new JsonConverter[] { new Newtonsoft.Json.Converters.StringEnumConverter() });
      IsLoaded = true;
    }

    public void SaveAs(string name, string path = null)
    {
      // The new path is set first: the name change saves a loaded preset at once, and must not
      // write over the file it came from.
      FilePath = path ?? Path.Combine(SuiteProps.Configuration.DataPath, FolderName, MakeFileName(name));
      // On an instance that is already loaded, a real name change also writes the file through the
      // automatic write. The explicit Save covers a new instance, so a loaded one can be written
      // twice.
      Name = name;
      Save();
    }

    public void Delete()
    {
      // Only the file is removed; FilePath and IsLoaded stay as they were, so a later property
      // change on a loaded instance writes the file again.
      if (File.Exists(FilePath))
      {
        File.Delete(FilePath);
      }
    }

    private void SaveInternal()
    {
      // The automatic write is off until Load succeeds or Save runs, so defaults and unsaved
      // copies are never written to disk.
      if (IsLoaded)
      {
        Save();
      }
    }

    private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
      // The sender is matched by reference to one of the three own lists; events from any other
      // sender are ignored.
      if (sender == m_hfaFrequencies)
      {
        OnPropertyChanged(nameof(HfaFrequencies));
        return;
      }

      if (sender == m_agcTestFrequencies)
      {
        OnPropertyChanged(nameof(AgcTestFrequencies));
        return;
      }

      if (sender == m_crossoverFrequencies)
      {
        OnPropertyChanged(nameof(CrossoverFrequencies));
        return;
      }
    }

    public override object Clone()
    {
      // The fresh Guid keeps a copy from ever matching its source by Guid, including the default
      // preset Guid that HearingAidManager checks.
      var clone = (HearingAidSettings)CloneHelper.CloneObject(this);
      clone.Guid = Guid.NewGuid();

      // The HFA and AGC lists are cleared before copying so the clone ends up equal to the source
      // and not added onto what it already holds; the crossover list is appended without clearing.
      clone.HfaFrequencies.Clear();
      foreach (var f in HfaFrequencies)
      {
        clone.HfaFrequencies.Add(f);
      }

      clone.AgcTestFrequencies.Clear();
      foreach (var f in AgcTestFrequencies)
      {
        clone.AgcTestFrequencies.Add(f);
      }

      foreach (var f in CrossoverFrequencies)
      {
        clone.CrossoverFrequencies.Add(f);
      }

      return clone;
    }

    /// <summary>
    /// Json.NET adds file entries to the existing lists, so without this clear a file holding [500,
    /// 4000] would give [1000, 1600, 2500, 500, 4000].
    /// </summary>
    [OnDeserializing]
    internal void OnDeserializing(StreamingContext context)
    {
      // Clear default values to prevent update on first-time deserialization (HFAFrequencies gets default values on instantiating)
      HfaFrequencies.Clear();
      AgcTestFrequencies.Clear();
    }

    [OnDeserialized]
    internal void OnDeserialized(StreamingContext context)
    {
      // A file with an empty or missing list gets the constructor defaults back, so a loaded
      // preset always has at least one HFA and one AGC frequency.
      if (HfaFrequencies.Count == 0)
      {
        HfaFrequencies.Add(1000);
        HfaFrequencies.Add(1600);
        HfaFrequencies.Add(2500);
      }

      if (AgcTestFrequencies.Count == 0)
      {
        AgcTestFrequencies.Add(1000);
      }
    }

    /// <summary>
    /// Target Configuration and logging will not see a subset of the test settings.
    /// </summary>
    /// <param name="propName"></param>
    /// <returns></returns>
    public bool IgnoreTargets(string propName)
    {
      // These three names are the whole exclusion set; every other property name returns false.
      var test = propName == nameof(Name) || 
                 propName == nameof(Description) || 
                 propName == nameof(Voltage);
      return test;
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      // The base notification is raised first, then the file is written if the instance is loaded.
      // One Name change raises Name and then Description, so it can write twice.
      base.OnPropertyChanged(propertyName);
      SaveInternal();
    }
  }
}
