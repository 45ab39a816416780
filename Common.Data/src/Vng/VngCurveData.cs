/*
 * Holds one recorded eye-tracking curve: a list of frames, the saccades found in it, a comment and
 * a creation time. Property assignments notify through SetProperty. Clear, ClearSaccade and Notify
 * raise changes by hand after in-place edits, while Add, NormalizeTime and Trim raise none. Timing
 * helpers read the first and last frames, NormalizeTime shifts every frame so the first sits at
 * tick zero, and Trim drops frames outside a time window from both ends.
 */
using Common.Data.Helpers;
using Common.Interfaces.Data;
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

namespace Common.Data.Vng {
  public class VngCurveData : ObservableData, IVngCurveData {
    protected string m_comment;
    protected IList<EyesData> m_eyesList;

    protected SaccadesData m_saccades;

    protected DateTime m_createTime = DateTime.Now;
    
    public string Comment { get => m_comment; set => SetProperty(value, ref m_comment); }

    public DateTime CreateTime { get => m_createTime; set => SetProperty(value, ref m_createTime); }

    [JsonProperty(TypeNameHandling = TypeNameHandling.None, NullValueHandling = NullValueHandling.Ignore)]
    public IList<EyesData> EyesList { get => m_eyesList; set => SetProperty(value, ref m_eyesList); }

    [JsonProperty(TypeNameHandling = TypeNameHandling.None, NullValueHandling = NullValueHandling.Ignore)]
    public SaccadesData Saccades { get => m_saccades; set => SetProperty(value, ref m_saccades); }

    /// <summary>
    /// The backing list is not created here, so EyesList must be assigned first. Call Notify to
    /// announce the addition.
    /// </summary>
    public void Add(EyesData eyesData) {
      m_eyesList.Add(eyesData);
    }
    
    public virtual void Clear() {
      // A change is raised only when frames were actually removed; a null or empty list is left
      // alone.
      if (m_eyesList?.Any() == true) {
        m_eyesList.Clear();
        OnPropertyChanged("EyesList");
      }
    }

    /// <summary>
    /// Replaces the saccades with a fresh empty pair and raises the change of Saccades.
    /// </summary>
    public virtual void ClearSaccade() {
      // With the default two-slot array, Any() is true even when both lists are empty, so a
      // non-null SaccadesData is normally replaced.
      if (m_saccades?.Saccades.Any() == true) {
        m_saccades = new SaccadesData();
        OnPropertyChanged(nameof(Saccades));
      }      
    }

    /// <summary>
    /// Frames at 10.0 s and 12.5 s give 2.5. A null frame, null list or null first frame gives 0,
    /// and an empty list throws on index 0.
    /// </summary>
    public double GetSeconds(EyesData eyesData) =>
      (eyesData?.DateTime - m_eyesList?[0]?.DateTime)?.TotalSeconds ?? 0;

    /// <summary>
    /// Null when the list is null or empty.
    /// </summary>
    public TimeSpan? GetTotalTime() =>
      m_eyesList?.LastOrDefault()?.DateTime - m_eyesList?.FirstOrDefault()?.DateTime;
    
    public DateTime? GetStartTime() =>
      m_eyesList?.FirstOrDefault()?.DateTime;

    public DateTime? GetEndTime() =>
      m_eyesList?.LastOrDefault()?.DateTime;

    public TargetData FindTarget() =>
      m_eyesList?.FirstOrDefault(l => l.Target != null)?.Target;

    /// <summary>
    /// The first frame's ticks are subtracted from every frame in place; frames at ticks 1,000 and
    /// 26,000 become 0 and 25,000. No frame may be earlier than the first, since negative ticks
    /// make the DateTime constructor throw.
    /// </summary>
    public static void NormalizeTime(IList<EyesData> eyesList) {
      if (eyesList==null || eyesList.Count==0) return;
      var initialTicks = eyesList.First().DateTime.Ticks;
      foreach(var e in eyesList) {
        e.DateTime = new DateTime(e.DateTime.Ticks - initialTicks);
      }
    }

    public void NormalizeTime() =>
      NormalizeTime(m_eyesList);

    /// <summary>
    /// A default value for either bound disables trimming. Otherwise frames are removed from the
    /// front while earlier than minTime and from the back while later than maxTime. Each loop stops
    /// at the first frame inside the window, so out-of-window frames in the middle stay.
    /// </summary>
    public void Trim(DateTime minTime, DateTime maxTime) {
      if (m_eyesList == null || minTime==default || maxTime == default) return;
      while (m_eyesList.Count>0 && m_eyesList[0].DateTime < minTime) m_eyesList.RemoveAt(0);
      while (m_eyesList.Count > 0 && m_eyesList[m_eyesList.Count-1].DateTime > maxTime) m_eyesList.RemoveAt(m_eyesList.Count-1);
    }

    public void Notify() => OnPropertyChanged("EyesList");

    public override object Clone() {
      return (VngCurveData)base.Clone();
    }

  }
}
