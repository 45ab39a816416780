/*
 * Stores saccades per eye in a two-slot array, with the left eye at index 0 and the right at index
 * 1. The named properties are views onto those slots and are skipped by JSON and cloning, so only
 * the array is serialized.
 */
using Seldavex.MvvmTools.Helpers.Implementations;

using Newtonsoft.Json;
using System.Collections.Generic;


namespace Common.Data.Vng {
  public class SaccadesData {
    
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public IList<SaccadeData>[] Saccades { get; private set; } = { new List<SaccadeData>(), new List<SaccadeData>() };

    [JsonIgnore, CloneIgnore]
    public IList<SaccadeData> LeftEyeSaccades { get => Saccades[0]; set => Saccades[0] = value; }

    [JsonIgnore, CloneIgnore]
    public IList<SaccadeData> RightEyeSaccades { get => Saccades[1]; set => Saccades[1] = value; }

    /// <summary>
    /// Any eye other than 0 or 1 throws IndexOutOfRangeException.
    /// </summary>
    public IList<SaccadeData> GetSaccadeData(int eye) =>
      Saccades[eye];

  }
}
