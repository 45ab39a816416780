/*
 * Keeps the list of device tests to show plus an optional default test, and widens that list when
 * a module reports tests not seen before. KnownTestSettings records, per module, every test
 * already reported. That record lets UpdateKnownTests tell new tests from ones the user chose to
 * hide.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Common
{
  /// <summary>
  ///   The settings of the device tests to show
  /// </summary>
  public class ShownTestSettings : Settings
  {
    private TestId? m_defaultTest;
    private ObservableCollection<TestId> m_testsToShow = new ObservableCollection<TestId>();

    /// <summary>
    /// A null or empty argument leaves the list empty. Duplicates are kept here, unlike in the
    /// TestsToShow setter.
    /// </summary>
    public ShownTestSettings(params TestId[] testsToShow)
    {
      if (testsToShow != null && testsToShow.Any())
      {
        m_testsToShow.AddRange(testsToShow);
      }
    }

    public ShownTestSettings(ObservableCollection<TestId> testsToShow)
    {
      if (testsToShow != null && testsToShow.Any())
      {
        m_testsToShow.AddRange(testsToShow);
      }
    }

    public ShownTestSettings()
    {
    }

    public ObservableCollection<TestId> TestsToShow
    {
      get
      {
        return m_testsToShow;
      }

      // Distinct drops repeats and keeps first-seen order, so A, B, A becomes A, B. The collection
      // instance is replaced, not edited.
      set
      {
        m_testsToShow = new ObservableCollection<TestId>(value.Distinct());
      }
    }

    [DoNotShow]
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public TestId? DefaultTest
    {
      get
      {
        return m_defaultTest;
      }

      set
      {
        SetProperty(value, ref m_defaultTest);
      }
    }

    /// <summary>
    /// A null list gives false rather than throwing.
    /// </summary>
    public bool IsShown(TestId testId)
    {
      return m_testsToShow?.Any(t => t == testId) ?? false;
    }

    public void UpdateKnownTests(ModuleId moduleId, IEnumerable<TestId> knownTests)
    {
      var knownTestSetting = SettingsManager?.GetSetting<KnownTestSettings>();
      if (knownTestSetting == null)
      {
        return;
      }

      // On first sight of a module every test is recorded but none is added to TestsToShow; a
      // copy of the list passed in is stored, so later changes to it do not show up
      // here.
      if (knownTestSetting.KnownTests == null || !knownTestSetting.KnownTests.Keys.Contains(moduleId))
      {
        knownTestSetting.KnownTests ??= new Dictionary<ModuleId, IList<TestId>>();
        knownTestSetting.KnownTests[moduleId] = knownTests.ToList();
        return;
      }

      // Only tests missing from the stored list are added, and they go to both lists. For example,
      // stored A, B and reported A, B, C appends C. A B that the user removed from TestsToShow
      // stays hidden.
      var knownTestList = knownTestSetting.KnownTests[moduleId];
      foreach (var knownTest in knownTests)
      {
        if (!knownTestList.Contains(knownTest))
        {
          knownTestList.Add(knownTest);
          TestsToShow.Add(knownTest);
        }
      }
    }
  }

  internal class KnownTestSettings : RootSettings
  {
    [DoNotShow]
    public Dictionary<ModuleId, IList<TestId>> KnownTests { get; set; }
  }
}
