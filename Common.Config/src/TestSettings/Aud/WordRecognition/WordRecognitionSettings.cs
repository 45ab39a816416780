/*
 * Adds word recognition scoring, keyboard stepping, auto-advance and graph display options to the
 * shared speech settings, and raises the default presentation level from 30 to 60. The chosen
 * calculation method decides whether WrCalculationScore is shown: its setter re-announces
 * IsCalculationScoreVisible, which the score's VisibilityBinding reads. Every value is kept in a
 * private field with its default set at declaration, and is changed only through SetProperty.
 */
using Common.Config.Attributes;
using Common.Config.TestSettings.Aud.Common;
using Common.Config.TestSettings.Aud.Speech;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Aud.WordRecognition
{
  public class WordRecognitionSettings : BaseSpeechSettings
  {
    #region Fields

    private bool m_autoAdvanceGroup;
    /// <summary>
    /// Separate from the ReverseArrows in SpeechRecognitionSettings; each test keeps its own.
    /// </summary>
    private bool m_reverseArrows;
    private bool m_showPatientResponse;
    private WrCalculationMethod m_wrCalculationMethod = WrCalculationMethod.BestScore;
    private bool m_showSrtOnGraph = true;
    private int m_autoAdvanceLimit = 25;
    private DefaultSpeechLevelMethod m_defaultLevelMethod = DefaultSpeechLevelMethod.PtaPlus40;
    private int m_levelUnits = 5;
    private int m_levelUnitUpStep = 1;
    private int m_levelUnitDownStep = 2;
    private int m_wrCalculationScore = 50;

    #endregion

    public WordRecognitionSettings()
    {
      // The base field initializer has already set 30 when this body runs, so 60 is the value a
      // new instance starts with.
      m_defaultLevel = 60;
    }
    #region Properties
    /// <summary>
    /// Defaults to PtaPlus40 and offers every value except Undefined, rather than the fixed list
    /// used by SpeechRecognitionSettings.
    /// </summary>
    [Group(CommonGroups.StartUpGroup)]
    [View(ViewType.ComboBox)]
    [ExcludedValues(DefaultSpeechLevelMethod.Undefined)]
    [Label("DefalutLevelMethod_Desc")]
    [AccessLevel(AccessLevel.User)]
    public DefaultSpeechLevelMethod DefaultLevelMethod
    {
      get { return m_defaultLevelMethod; }
      set { SetProperty(value, ref m_defaultLevelMethod); }
    }

    [Group(CommonGroups.ScoringGroup)]
    [Label("WrCalculationMethod_Desc")]
    [AvailableValuesList(WrCalculationMethod.FirstAbove, WrCalculationMethod.Aproximate, WrCalculationMethod.BestScore)]
    [AccessLevel(AccessLevel.User)]
    public WrCalculationMethod WrCalcualtionMethod
    {
      get { return m_wrCalculationMethod; }
      set
      {
        // Only a real change re-announces visibility; for example, moving from BestScore to
        // Aproximate turns IsCalculationScoreVisible from false to true.
        if (SetProperty(value, ref m_wrCalculationMethod))
        {
          OnPropertyChanged(nameof(IsCalculationScoreVisible));
        }
      }
    }

    /// <summary>
    /// Derived from the method, so it is neither saved nor cloned; only Aproximate and FirstAbove
    /// use the score.
    /// </summary>
    [DoNotShow]
    [JsonIgnore]
    [CloneIgnore]
    public bool IsCalculationScoreVisible => WrCalcualtionMethod == WrCalculationMethod.Aproximate || WrCalcualtionMethod == WrCalculationMethod.FirstAbove;

    /// <summary>
    /// Hidden while BestScore is chosen, but keeps its value, 50 by default.
    /// </summary>
    [Group(CommonGroups.ScoringGroup)]
    [Label("CalculationScore_Desc")]
    [View(ViewType.ComboBox)]
    [AvailableValuesRange(50, 90, 5)]
    [AccessLevel(AccessLevel.User)]
    [VisibilityBinding(nameof(IsCalculationScoreVisible))]
    public int WrCalculationScore
    {
      get { return m_wrCalculationScore; }
      set { SetProperty(value, ref m_wrCalculationScore); }
    }

    [Group(CommonGroups.KeyboardGroup)]
    [View(ViewType.ComboBox)]
    [AvailableValuesList(1, 2, 5)]
    [Label("LevelUnits_Desc")]
    public int LevelUnits
    {
      get { return m_levelUnits; }
      set { SetProperty(value, ref m_levelUnits); }
    }

    /// <summary>
    /// The up and down steps default to 1 and 2 and are set independently; nothing here ties them
    /// to each other or to LevelUnits.
    /// </summary>
    [Group(CommonGroups.KeyboardGroup)]
    [View(ViewType.ComboBox)]
    [AvailableValuesList(1, 2, 3, 4)]
    [Label("LevelUnitUpStep_Desc")]
    public int LevelUnitUpStep
    {
      get { return m_levelUnitUpStep; }
      set { SetProperty(value, ref m_levelUnitUpStep); }
    }

    [Group(CommonGroups.KeyboardGroup)]
    [View(ViewType.ComboBox)]
    [AvailableValuesList(1, 2, 3, 4)]
    [Label("LevelUnitDownStep_Desc")]
    public int LevelUnitDownStep
    {
      get { return m_levelUnitDownStep; }
      set { SetProperty(value, ref m_levelUnitDownStep); }
    }

    [Group(CommonGroups.KeyboardGroup)]
    [Label("ReverseKeyboardArrows_Desc")]
    public bool ReverseArrows
    {
      get { return m_reverseArrows; }
      set { SetProperty(value, ref m_reverseArrows); }
    }

    /// <summary>
    /// Defaults to 25; the setter stores the value as given, with no bounds check.
    /// </summary>
    [Group(CommonGroups.AutoPlayGroup)]
    [View(ViewType.Slider, 1, 50, 1)]
    [Label("AutoAdvanceLimit")]
    [AccessLevel(AccessLevel.User)]
    public int AutoAdvanceLimit
    {
      get { return m_autoAdvanceLimit; }
      set { SetProperty(value, ref m_autoAdvanceLimit); }
    }

    [Group(CommonGroups.AutoPlayGroup)]
    [Label("AutoAdvanceGroup_Desc")]
    public bool AutoAdvanceGroup
    {
      get { return m_autoAdvanceGroup; }
      set { SetProperty(value, ref m_autoAdvanceGroup); }
    }

    [Group(CommonGroups.ViewGroup)]
    [Label("ShowSrtOnGraph_Desc")]
    public bool ShowSrtOnGraph
    {
      get { return m_showSrtOnGraph; }
      set { SetProperty(value, ref m_showSrtOnGraph); }
    }

    [Group(CommonGroups.ViewGroup)]
    [Label("ShowPatientResponse")]
    public bool ShowPatientResponse
    {
      get { return m_showPatientResponse; }
      set { SetProperty(value, ref m_showPatientResponse); }
    }

    #endregion
  }
}
