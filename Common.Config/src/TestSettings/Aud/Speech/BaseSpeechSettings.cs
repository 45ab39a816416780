/*
 * Holds the start-up, scoring and playback options shared by the speech tests. Each option is kept
 * in a protected field, so a derived settings class can change a default in its constructor before
 * any setter runs. Every setter goes through SetProperty, and only its true result triggers the
 * follow-up notifications. The output type drives two derived flags,
 * IsResetOutputOnActivateEnabled and IsAllowDefaultBcOutputEnabled, that other properties bind to.
 * Picking a BC output also switches AllowDefaultBcOutput on.
 */
using System.Collections.Generic;
using Common.Config.Attributes;
using Common.Config.TestSettings.Aud.Common;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.SuiteTools;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Aud.Speech
{
  [JsonObject]
  public class BaseSpeechSettings : Settings
  {
    /// <summary>
    /// Base default of 30; WordRecognitionSettings overwrites it with 60 in its constructor.
    /// </summary>
    protected int m_defaultLevel = 30;
    protected OutputType m_defaultOutputType;
    protected bool m_resetOutputOnActivate;
    protected SignalType m_defaultSignal = SignalType.Speech;
    protected SpeechScoringType m_scoreWeighting;
    protected bool m_defaultStartWordlist;
    protected bool m_allowDefaultBcOutput;

    protected bool m_autoPlayNextWord = true;
    protected bool m_showWordPopup = true;

    public BaseSpeechSettings()
    {
      // Masked and unmasked scores start out separated only when the region code is exactly "DE";
      // elsewhere the field keeps its default of false.
      m_separateMaskedScore = CultureProps.RegionCode == "DE";
    }

    [Group(CommonGroups.StartUpGroup)]
    [View(ViewType.ComboBox)]
    [AvailableValuesRange(0, 80, 5)]
    [Label("DefaultLevel_Desc")]
    public int DefaultLevel
    {
      get { return m_defaultLevel; }
      set { SetProperty(value, ref m_defaultLevel); }
    }

    [Group(CommonGroups.StartUpGroup)]
    [Label("DefaultOutput_Desc")]
    [AvailableValuesResolver("TransducerOutputsWithUndefined", typeof(AvailableOutputsHelper), false)]
    [AvailableValueNames("SameAsTone_Desc")]
    public OutputType DefaultOutputType
    {
      get { return m_defaultOutputType; }
      set
      {
        // Both derived flags read DefaultOutputType, so they are re-announced only after a real
        // change; assigning the same value does nothing.
        if (SetProperty(value, ref m_defaultOutputType))
        {
          OnPropertyChanged(nameof(IsAllowDefaultBcOutputEnabled));
          OnPropertyChanged(nameof(IsResetOutputOnActivateEnabled));

          // If clinician set default output to BC, therefore AllowDefBcOut should be enabled
          if (m_defaultOutputType.IsBC())
          {
            // At the same moment IsAllowDefaultBcOutputEnabled turns false, so the option is left
            // on and locked; moving back to a non-BC output does not clear it.
            AllowDefaultBcOutput = true;
          }
        }
      }
    }

    [Group(CommonGroups.StartUpGroup)]
    [AccessLevel(AccessLevel.Developer)]
    [VisibilityBinding(nameof(IsResetOutputOnActivateEnabled))]
    public bool ResetOutputOnActivate
    {
      get { return m_resetOutputOnActivate; }
      set { SetProperty(value, ref m_resetOutputOnActivate); }
    }

    /// <summary>
    /// False only for Undefined, which hides ResetOutputOnActivate through its VisibilityBinding.
    /// </summary>
    [DoNotShow]
    [JsonIgnore]
    public bool IsResetOutputOnActivateEnabled => DefaultOutputType != OutputType.Undefined;

    [JsonIgnore]
    [DoNotShow]
    public bool IsAllowDefaultBcOutputEnabled => !DefaultOutputType.IsBC();

    [Group(CommonGroups.StartUpGroup)]
    [Label("AllowDefaultBcOutput_Desc")]
    [EnabledBinding(nameof(IsAllowDefaultBcOutputEnabled))]
    public bool AllowDefaultBcOutput
    {
      get { return m_allowDefaultBcOutput; }
      set { SetProperty(value, ref m_allowDefaultBcOutput); }
    }

    [Group(CommonGroups.StartUpGroup)]
    [Label("DefaultInput_Desc")]
    [AvailableValuesList(SignalType.Int16, SignalType.Speech, SignalType.Wave)]
    [ExcludedValues(nameof(ExcludedSignals))]
    public SignalType DefaultSignal
    {
      get { return m_defaultSignal; }
      set { SetProperty(value, ref m_defaultSignal); }
    }

    [Group(CommonGroups.StartUpGroup)]
    [Label("DefaultStartWordlist_Desc")]
    public bool DefaultStartWordlist
    {
      get { return m_defaultStartWordlist; }
      set { SetProperty(value, ref m_defaultStartWordlist); }
    }

    protected bool m_autoLockMaskingLevel;

    [Group(CommonGroups.SignalGroup)]
    [Label("AutoLockMaskingLevel")]
    public bool AutoLockMaskingLevel
    {
      get { return m_autoLockMaskingLevel; }
      set { SetProperty(value, ref m_autoLockMaskingLevel); }
    }

    [DoNotShow]
    [JsonIgnore]
    public IList<SignalType> ExcludedSignals
    {
      get
      {
        // Wave is excluded only when a hardware manager resolves and reports no CD-ROM; if Resolve
        // yields null, null == false is false, so null is returned and no signal is excluded.
        if (SuiteProps.Resolve<IHardwareManager>()?.IsCdRomAvailable == false)
        {
          return new List<SignalType> { SignalType.Wave };
        }

        return null;
      }
    }

    /// <summary>
    /// It has only a setter, so it can only receive a value, such as one read from JSON through
    /// JsonProperty; true maps to Weighted and false to Undefined on ScoreWeighting.
    /// </summary>
    [DoNotShow]
    [JsonProperty]
    private bool UseWeightedScoring
    {
      set { ScoreWeighting = value ? SpeechScoringType.Weighted : SpeechScoringType.Undefined; }
    }

    [Group(CommonGroups.ScoringGroup)]
    [Label("SpeechScoreWeighting")]
    [View(ViewType.ComboBox)]
    [AvailableValueNames("Normal")]
    [AccessLevel(AccessLevel.User)]
    public SpeechScoringType ScoreWeighting
    {
      get { return m_scoreWeighting; }
      set { SetProperty(value, ref m_scoreWeighting); }
    }

    protected bool m_separateMaskedScore;

    [Group(CommonGroups.ScoringGroup)]
    [Label("SeparateMaskedAndUnmasked_Desc")]
    [AccessLevel(AccessLevel.User)]
    public bool SeparateMaskedScore
    {
      get { return m_separateMaskedScore; }
      set { SetProperty(value, ref m_separateMaskedScore); }
    }

    [Group(CommonGroups.AutoPlayGroup)]
    [Label("AutoPlayNextWord_Desc")]
    public bool AutoPlayNextWord
    {
      get { return m_autoPlayNextWord; }
      set { SetProperty(value, ref m_autoPlayNextWord); }
    }

    [Group(CommonGroups.ViewGroup)]
    [Label("ShowWordPopup_Desc")]
    public bool ShowWordPopup
    {
      get { return m_showWordPopup; }
      set { SetProperty(value, ref m_showWordPopup); }
    }
  }
}
