/*
 * A bindable record for one reward video: name and URI raise change notifications, the path is
 * stored without notifying, and the size is kept out of JSON.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;

namespace Common.Data.VROA {
  public class RewardVideoDTO: PropertyChangeHelper {
    private string m_rewardVideoName;
    private string m_rewardVideoPath;
    private Uri m_rewardVideoPathUri;
    public string RewardVideoName {
      get => m_rewardVideoName;
      set => SetProperty(value, ref m_rewardVideoName);
    }

    /// <summary>
    /// The setter writes the field directly instead of calling SetProperty, so assigning a path
    /// raises no property change.
    /// </summary>
    public string RewardVideoPath {
      get => m_rewardVideoPath;
      set => m_rewardVideoPath = value;
    }

    [JsonIgnore]
    public long? FileSize { get; set; }

    public Uri RewardVideoPathUri {
      get => m_rewardVideoPathUri;
      set => SetProperty(value, ref m_rewardVideoPathUri);
    }

    /// <summary>
    /// Two entries match when any one of name, path or URI is equal and their sizes are also equal;
    /// static object.Equals counts two nulls as equal, so two entries with null names and equal
    /// sizes match.
    /// </summary>
    public bool Equals(RewardVideoDTO r) {
      return r != null && (Equals(m_rewardVideoName, r.m_rewardVideoName) ||
        Equals(m_rewardVideoPath, r?.m_rewardVideoPath) ||
        RewardVideoPathUri == r?.RewardVideoPathUri) &&
        Equals(FileSize, r.FileSize);
    }

  }
}
