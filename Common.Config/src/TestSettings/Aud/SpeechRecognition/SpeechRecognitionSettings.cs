/*
 * Adds SRT, default-level and keyboard options to the shared speech settings and turns autoplay
 * off by default. The SRT method choices live in one observable list that is built on first read
 * and then edited in place, so bound views see each Add and Remove. Once SpeechNormSettings is
 * attached, its PropertyChanged event is watched, and each change of the selected curve rebuilds
 * the choices. That rebuild can reset SrtCalcualtionMethod to LastScored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Common.Config.Attributes;
using Common.Config.TestSettings.Aud.Common;
using Common.Config.TestSettings.Aud.Speech;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Aud.SpeechRecognition
{
  /// <summary>
  /// Speech recognition settings whose SRT method list grows to include NormCurve only while a
  /// non-empty speech norm curve is selected.
  /// </summary>
  public class SpeechRecognitionSettings : BaseSpeechSettings
  {
    /// <summary>
    /// Null until AvailableSrtCalculationMethods is first read or SpeechNormSettings is assigned.
    /// </summary>
    private ObservableCollection<object> m_srtCalculationMethods;
    private bool m_resetAtRetestLevel = true;
    private SrtCalculationMethod m_srtCalculationMethod = SrtCalculationMethod.LastScored;
    private bool m_showOnlyCurrentScore = true;
    private DefaultSpeechLevelMethod m_defaultLevelMethod = DefaultSpeechLevelMethod.Pta;
    private int m_levelUnits = 5;
    private bool m_reverseArrows;
    private SpeechNormCurveSettings m_speechNormSettings;

    public SpeechRecognitionSettings()
    {
      // Overrides the base default of true before anything can read it.
      m_autoPlayNextWord = false;
    }

    /// <summary>
    /// Not serialized; it is assigned from outside and must be set before NormCurve can be
    /// offered.
    /// </summary>
    [DoNotShow]
    [JsonIgnore]
    internal SpeechNormCurveSettings SpeechNormSettings
    {
      get
      {
        return m_speechNormSettings;
      }
      set
      {
        // Assigning the same instance is skipped, and the old instance is unhooked before the new
        // one is hooked, so the handler is attached to at most one instance, once.
        if (m_speechNormSettings != value)
        {
          if (m_speechNormSettings != null)
          {
            m_speechNormSettings.PropertyChanged -= OnSpeechNormSettingsPropChanged;
          }
          m_speechNormSettings = value;
          if (m_speechNormSettings != null)
          {
            m_speechNormSettings.PropertyChanged += OnSpeechNormSettingsPropChanged;
          }
          // Rebuilds the choices immediately, so clearing the settings drops NormCurve and can
          // reset the selected method.
          UpdateSrtCalculationMethods();
        } 
      }
    }

    /// <summary>
    /// Defaults to Pta; the choices are a fixed list of eight methods, unlike in
    /// WordRecognitionSettings.
    /// </summary>
    [Group(CommonGroups.StartUpGroup)]
    [View(ViewType.ComboBox)]
    [AvailableValuesList(DefaultSpeechLevelMethod.Default, DefaultSpeechLevelMethod.Pta, DefaultSpeechLevelMethod.PtaPlus20, 
      DefaultSpeechLevelMethod.PtaPlus25, DefaultSpeechLevelMethod.PtaPlus30, DefaultSpeechLevelMethod.PtaPlus40, DefaultSpeechLevelMethod.PtaPlus50,
      DefaultSpeechLevelMethod.PtaDiv2Plus50)]
    [Label("DefalutLevelMethod_Desc")]
    [AccessLevel(AccessLevel.User)]
    public DefaultSpeechLevelMethod DefaultLevelMethod
    {
      get { return m_defaultLevelMethod; }
      set { SetProperty(value, ref m_defaultLevelMethod); }
    }

    [Group(CommonGroups.ScoringGroup)]
    [Label("ResetAtRetestLevel_Desc")]
    public bool ResetAtRetestLevel
    {
      get { return m_resetAtRetestLevel; }
      set { SetProperty(value, ref m_resetAtRetestLevel); }
    }

    /// <summary>
    /// Choices come from AvailableSrtCalculationMethods; a saved NormCurve survives only if a
    /// non-empty curve is attached before that list is first built, since building it without one
    /// resets the method to LastScored.
    /// </summary>
    [Group(CommonGroups.ScoringGroup)]
    [Label("SrtCalculationMethod_Desc")]
    [AvailableValuesProperty(nameof(AvailableSrtCalculationMethods))]
    [AccessLevel(AccessLevel.User)]
    public SrtCalculationMethod SrtCalcualtionMethod
    {
      get { return m_srtCalculationMethod; }
      set { SetProperty(value, ref m_srtCalculationMethod); }
    }

    [DoNotShow]
    [JsonIgnore]
    public IList<object> AvailableSrtCalculationMethods
    {
      get
      {
        // The first read builds the list, which also runs the fallback check on the current
        // method.
        if (m_srtCalculationMethods == null)
        {
          UpdateSrtCalculationMethods();
        }
        return m_srtCalculationMethods;
      }
    }

    private void UpdateSrtCalculationMethods()
    {
      if (m_srtCalculationMethods == null)
      {
        m_srtCalculationMethods = new ObservableCollection<object> { SrtCalculationMethod.LastScored, 
          SrtCalculationMethod.BestScored, SrtCalculationMethod.Aproximate };
      }
      // NormCurve is offered only with a selected curve holding points; the Contains check keeps
      // it from being added twice.
      if (m_speechNormSettings != null && !m_speechNormSettings.IsEmpty)
      {
        if (!m_srtCalculationMethods.Contains(SrtCalculationMethod.NormCurve))
        {
          m_srtCalculationMethods.Add(SrtCalculationMethod.NormCurve);
        }
      }
      else
      {
        // Remove is a no-op when NormCurve is absent.
        m_srtCalculationMethods.Remove(SrtCalculationMethod.NormCurve);
      }
      // Raised on every rebuild, even when the list did not change.
      OnPropertyChanged(nameof(AvailableSrtCalculationMethods));
      // A method no longer on offer, such as NormCurve after its curve is cleared, falls back to
      // LastScored, which is always in the list.
      if (!m_srtCalculationMethods.Contains(SrtCalcualtionMethod))
      {
        // Set through the property so the change is announced; for example, NormCurve is chosen,
        // the curve selection moves to the "--" placeholder with no curves, IsEmpty turns true,
        // NormCurve is removed and the method becomes LastScored.
        SrtCalcualtionMethod = SrtCalculationMethod.LastScored;
      }
    }

    private void OnSpeechNormSettingsPropChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
      switch (propertyChangedEventArgs.PropertyName)
      {
        // Any other property name from the curve settings is ignored; the rebuild reads
        // m_speechNormSettings rather than the sender.
        case nameof(SpeechNormCurveSettings.SelectedCurve):
          if (sender is SpeechNormCurveSettings settings)
          {
            UpdateSrtCalculationMethods();
          }

          break;
      }
    }

    [Group(CommonGroups.ScoringGroup)]
    [Label("ShowOnlyCurrentScore_Desc")]
    public bool ShowOnlyCurrentScore
    {
      get { return m_showOnlyCurrentScore; }
      set { SetProperty(value, ref m_showOnlyCurrentScore); }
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

    [Group(CommonGroups.KeyboardGroup)]
    [Label("ReverseKeyboardArrows_Desc")]
    public bool ReverseArrows
    {
      get { return m_reverseArrows; }
      set { SetProperty(value, ref m_reverseArrows); }
    }
  }
}
