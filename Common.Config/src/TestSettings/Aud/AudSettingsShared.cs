/*
 * Holds AUD settings shared at root level and tagged with the Aud module id: a standard, the PTA
 * and HFA frequency sets, two flags, a limit and an output-to-transducer name map.
 */
using System.Collections.Generic;
using Common.Config.Attributes;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Aud
{
  /// <summary>
  ///   AUD Settings that are shared
  /// </summary>
  [SettingFlags(ModuleId.Aud)]
  public class AudSettingsShared : SharedRootSettings
  {
    public AudStandard Standard { get; set; }

    /// <summary>
    /// Replace makes Json.NET build a new list from the saved values. With the default reuse it
    /// would append them to the 500/1000/2000 initializer and give six entries.
    /// </summary>
    [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public AsyncObservableCollection<int> PTAFrequencies { get; set; } = new AsyncObservableCollection<int> { 500, 1000, 2000 };

    [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public AsyncObservableCollection<int> HFAFrequencies { get; set; } = new AsyncObservableCollection<int> { 1000, 2000, 4000 };
    public bool EnableMidFrequencies { get; set; }

    public int HighLevelWarningLimit { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public IDictionary<OutputType, string> TransducerMap { get; set; }
  }
}
