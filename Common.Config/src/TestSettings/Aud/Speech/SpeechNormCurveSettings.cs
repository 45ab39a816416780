/*
 * SpeechNormCurveSetting is one norm curve read from a JSON file, with an optional colour, zero
 * level and text labels that are written back only when set. SpeechNormCurveSettings lists a "--"
 * placeholder followed by every .snc file in the SpeechNorms folder under the data path. It then
 * preselects the first entry whose Language the current culture has. SelectedCurve is not
 * serialized; the choice is stored by file name through SelectedCurveFileName.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Common.Config.Attributes;
using Common.SuiteTools;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Aud.Speech
{
  public class SpeechNormCurveSetting
  {
    private readonly string m_filePath;

    public SpeechNormCurveSetting(string filePath)
    {
      m_filePath = filePath;
      // A null path makes a placeholder with no file and empty curves.
      if (filePath != null)
      {
        Load(filePath);
      }
    }

    public string FileName => Path.GetFileName(m_filePath);

    public string Name { get; set; }

    public string Language { get; set; }

    public List<List<Point>> Curves { get; set; } = new List<List<Point>>();

    public double? ZeroLevel { get; set; }

    public Dictionary<Point, string> Text { get; set; }

    public double? TextSize { get; set; }

    public Color? Color { get; set; }

    public Color? FillColor { get; set; }

    public override string ToString()
    {
      return Name;
    }

    public void Save(string path)
    {
      // Nothing is written for a placeholder or for a setting with no curves; the target is the
      // given path, not the one it was loaded from.
      if (Curves.Count != 0 && m_filePath != null)
      {
        JsonTools.Save(this, path);
      }
    }

    public void Load(string path = null)
    {
      // Curves and labels are emptied first, so a load onto this instance starts from nothing; a
      // null or empty path, after falling back to the file path, leaves them empty.
      Curves?.Clear();
      Text?.Clear();
      path = path ?? m_filePath;
      if (!string.IsNullOrEmpty(path))
      {
        JsonTools.Load(this, path);
      }
    }

    public bool ShouldSerializeZeroLevel()
    {
      return ZeroLevel != null;
    }

    public bool ShouldSerializeText()
    {
      return Text != null;
    }

    public bool ShouldSerializeColor()
    {
      return Color != null;
    }

    public bool ShouldSerializeFillColor()
    {
      return FillColor != null;
    }
  }

  public class SpeechNormCurveSettings : Settings
  {
    public const string StorageFolder = "SpeechNorms";
    public const string FileExtension = ".snc";

    public SpeechNormCurveSettings()
    {
      m_availableSettings.Add(new SpeechNormCurveSetting(null) { Name = "--" });
      var path = Path.Combine(SuiteProps.Configuration.DataPath, StorageFolder);
      if (Directory.Exists(path))
      {
        foreach (var file in Directory.EnumerateFiles(path, $"*{FileExtension}"))
        {
          var setting = new SpeechNormCurveSetting(file);
          m_availableSettings.Add(setting);
        }
      }

      // Assigned to the field rather than to SelectedCurve, so no change is announced during
      // construction; if nothing matches, the selection is null and IsEmpty is true.
      m_selectedCurve = m_availableSettings.FirstOrDefault(s => CultureProps.HasCulture(s.Language));
    }

    [JsonIgnore]
    [DoNotShow]
    public bool IsEmpty => SelectedCurve == null || SelectedCurve.Curves?.Count == 0;

    [JsonIgnore]
    [DoNotShow]
    public IEnumerable<SpeechNormCurveSetting> AvailableSettings => m_availableSettings;

    private SpeechNormCurveSetting m_selectedCurve;
    private readonly List<SpeechNormCurveSetting> m_availableSettings = new List<SpeechNormCurveSetting>();

    [JsonIgnore]
    [DoNotShow]
    [View(ViewType.ComboBox)]
    [Group(CommonGroups.SpeechGroup)]
    [Label("SpeechNormCurve_Desc")]
    public SpeechNormCurveSetting SelectedCurve
    {
      get
      {
        return m_selectedCurve;
      }
      set
      {
        if (SetProperty(value, ref m_selectedCurve))
        {
          OnPropertyChanged(nameof(SelectedCurveFileName));
        }
      }
    }

    [DoNotShow]
    public string SelectedCurveFileName
    {
      get { return m_selectedCurve?.FileName; }
      // A name that matches no file selects null; a null name selects the "--" placeholder,
      // because Path.GetFileName(null) is null.
      set { SelectedCurve = m_availableSettings.FirstOrDefault(n => n.FileName == value); }
    }
  }
}
