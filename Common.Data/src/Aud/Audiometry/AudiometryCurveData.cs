/*
 * Models tone audiometry: a curve holds points kept in frequency order. Each point has a level and
 * a status, an optional masking level, and an optional unmasked level and status that keep the
 * pre-masking result. The curve keeps three summary flags (HaveMasked, IsAllMasked, HaveUnmasked)
 * up to date. It recomputes them after its own Add, Remove and Clear, on collection changes, and
 * when a point reports an IsMasked or HaveUnmasked change. Points raise those changes only when
 * MaskingLevel or UnmaskedLevel switches between null and a value. AudiometryDataSet creates
 * curves and finds one by ear side, transducer, threshold type, audio mode and aided state.
 */
using Common.Data.Aud.Common;
using Common.Data.Helpers;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.JsonConverters;
using Seldavex.MvvmTools.Converters;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Threading;

namespace Common.Data.Aud.Audiometry
{
  public delegate void AudiogramObserverEvent(object sender);

  [JsonObject]
  public class AudiometryCurveData : BaseMaskedAudiometryCurveData<AudiometryDataPoint>, IToneAudiometryCurveData, IComparable<AudiometryCurveData>
  {
    #region Member variables

    private ThresholdType m_thresholdType;
    private bool m_isMasked;
    private bool m_isAllMasked;
    private bool m_haveUnmasked;

    #endregion

    #region Constructors

    public AudiometryCurveData()
    {
    }

    internal AudiometryCurveData(Dispatcher dispatcher)
      : base(dispatcher)
    {
    }

    #endregion


    #region Properties

    public ThresholdType ThresholdType
    {
      get => m_thresholdType;
      set
      {
        if (IsReadOnly)
          return;
        SetProperty(value, ref m_thresholdType);
      }
    }

    [JsonIgnore]
    public string TransducerName
    {
      get
      {
        // Falls back to the localized name of TransducerType.Undefined when there is no
        // transducer.
        return TransducerData?.Transducer != null
          ? TransducerData.Transducer.LongLocalName
          : EnumLocalizationConverter.Convert(TransducerType.Undefined);
      }
    }

    [JsonIgnore]
    public string TransducerShortName
    {
      get
      {
        return TransducerData?.Transducer != null
          ? TransducerData.Transducer.LocalName
          : EnumLocalizationConverter.Convert(TransducerType.Undefined, "short");
      }
    }

    [JsonIgnore]
    public override bool HaveMasked
    {
      get => m_isMasked;
      protected set => SetProperty(value, ref m_isMasked);
    }

    [JsonIgnore]
    public bool IsAllMasked
    {
      get => m_isAllMasked;
      private set => SetProperty(value, ref m_isAllMasked);
    }

    [JsonIgnore]
    public bool HaveUnmasked
    {
      get => m_haveUnmasked;
      private set => SetProperty(value, ref m_haveUnmasked);
    }

    #endregion

    #region Methods

    private void UpdateIsMasked()
    {
      HaveMasked = this.Any(p => p.IsMasked);
      // An empty curve counts as all masked, because no point fails the test.
      IsAllMasked = !this.Any(p => !p.IsMasked);
      // A masked point still counts here if it keeps an unmasked level.
      HaveUnmasked = this.Any(p => !p.IsMasked || p.HaveUnmasked);
    }

    protected override void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
      UpdateIsMasked();
    }

    protected override void OnItemPropertyChanged(AudiometryDataPoint point, PropertyChangedEventArgs args)
    {
      // Masking changes refresh the summary flags before the curve is marked modified.
      switch (args.PropertyName)
      {
        case nameof(AudiometryDataPoint.IsMasked):
        case nameof(AudiometryDataPoint.HaveUnmasked):
          UpdateIsMasked();
          IsModified = true;
          break;

        // Changes to these two names do not set IsModified.
        case nameof(IsModified):
        case nameof(HasNewData):
          break;

        default:
          IsModified = true;
          break;

      }
    }

    /// <summary>
    /// The new point goes before the first point with a higher frequency, or before the first
    /// unmasked point at the same frequency; otherwise it is appended. For example, [500, 1000
    /// unmasked] plus a masked 1000 gives [500, 1000 masked, 1000 unmasked].
    /// </summary>
    public void Add(AudiometryDataPoint point)
    {
      // Ensure points are ordered properly by frequency
      AudiometryDataPoint insertAfter = this.FirstOrDefault(n => n.Frequency > point.Frequency ||
        (n.Frequency == point.Frequency && !n.IsMasked));

      if (insertAfter == null)
      {
        base.Add(point);
      }
      else
      {
        int index = IndexOf(insertAfter);
        Insert(index, point);
      }

      UpdateIsMasked();
    }

    public bool Remove(AudiometryDataPoint point)
    {
      if (base.Remove(point))
      {
        UpdateIsMasked();
        return true;
      }
      return false;
    }

    /// <summary>
    /// Only the first point at the frequency is considered. For a masked point with Level 50 and
    /// UnmaskedLevel 30: level 50 restores the point to 30 unmasked, level 30 drops only the
    /// unmasked value, and any other level returns false. Unmasked points, or any point when
    /// ignoreMasking is true, are removed whatever the level.
    /// </summary>
    public bool Remove(int frequency, int level, bool ignoreMasking = false)
    {
      AudiometryDataPoint point = this.FirstOrDefault(n => n.Frequency == frequency);
      if (point == null)
        return false; // Failed to find point to remove.

      if (point.IsMasked && !ignoreMasking)
      {
        // Masked point
        if (level == point.Level)
        {
          // A masked point with no stored unmasked result is removed entirely.
          if (!point.UnmaskedLevel.HasValue)
          {
            // No unmasked information so use normal remove functionality
            return Remove(point);
          }

          // Masked point, unmask the point
          point.Level = (int)point.UnmaskedLevel.Value;
          // Keeps the current status when no unmasked status was stored. The unmasked values are
          // read before they are nulled.
          point.Status = point.UnmaskedStatus ?? point.Status;
          point.UnmaskedLevel = null;
          point.UnmaskedStatus = null;
          point.MaskingLevel = null;
        }
        else if (level == point.UnmaskedLevel)
        {
          point.UnmaskedLevel = null;
        }
        else
          return false; // nothing matching so nothing to remove
      }
      else
      {
        return Remove(point);
      }


      // The point stays in the curve, but its masking state may have changed, so the flags are
      // recomputed.
      UpdateIsMasked();
      return true;
    }

    /// <summary>
    /// Hides the base Clear so that the masking flags are reset along with the points.
    /// </summary>
    public new void Clear()
    {
      base.Clear();
      UpdateIsMasked();
    }

    public double? FindLevel(int frequency, bool includeInvalid = false)
    {
      // The whole curve is used when invalid points are allowed or none exist; otherwise only
      // points whose status IsLikeValid are passed to Calc.FindPoint, by index.
      if (includeInvalid || !this.Any(p => !p.Status.IsLikeValid()))
        return Calc.FindPoint(this, frequency, i => this[i].Frequency, i => this[i].Level, true);
      else
      {
        var validPoints = this.Where(p => p.Status.IsLikeValid()).ToList();
        return Calc.FindPoint(validPoints, frequency, i => validPoints[i].Frequency, i => validPoints[i].Level, true);
      }
    }

    /// <summary>
    /// Sorting order on this object; first checks threshold type, second transducer type, then whether the curve is aided.
    /// </summary>
    /// <param name="cd">Object to compare against.</param>
    /// <returns>Negative when this object sorts first, positive when it sorts after, zero when equal.</returns>
    public int CompareTo(AudiometryCurveData cd)
    {
      if (this == cd)
        return 0;

      if (cd == null)
        return -1;

      if (ThresholdType < cd.ThresholdType) return -1;
      if (ThresholdType > cd.ThresholdType) return 1;

      // If either curve has no TransducerData, both nullable comparisons are false and the order
      // falls through to the aided check.
      if (TransducerData?.Type < cd.TransducerData?.Type) return -1;
      if (TransducerData?.Type > cd.TransducerData?.Type) return 1;

      // Curves that tie on the checks above get -1 when this one is unaided and 1 when it is
      // aided, whatever the other curve is.
      if (!IsAided)
        return -1;
      return 1;
    }

    public override object Clone()
    {
      AudiometryCurveData newCurve = new AudiometryCurveData(Dispatcher);
      SetClone(newCurve);
      newCurve.ThresholdType = m_thresholdType;

      // Points go through this class's Add, which orders them and refreshes the masking flags on
      // the new curve.
      foreach (AudiometryDataPoint point in this.ToList())
      {
        newCurve.Add((AudiometryDataPoint)point.Clone());
      }

      return newCurve;
    }

    #endregion
  }

  public class AudiometryDataPoint : ObservableData
  {
    #region Member variables

    private int m_frequency;
    private double m_level;
    private AudStatus m_status;
    private double? m_maskingLevel;
    private double? m_unmaskedLevel;
    private AudStatus? m_unmaskedStatus;
    private object m_extraData;

    #endregion

    #region Constructors

    public AudiometryDataPoint() { }

    public AudiometryDataPoint(int frequency, double level, AudStatus status = AudStatus.Heard)
    {
      m_frequency = frequency;
      m_level = level;
      m_status = status;
    }

    #endregion

    #region Properties

    public int Frequency
    {
      get => m_frequency;
      set
      {
        if (m_isReadOnly)
          return;
        SetProperty(value, ref m_frequency);
      }
    }

    public AudStatus Status
    {
      get => m_status;
      set
      {
        if (m_isReadOnly)
          return;
        SetProperty(value, ref m_status);
      }
    }


    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public AudStatus? UnmaskedStatus
    {
      get => m_unmaskedStatus;
      set
      {
        if (m_isReadOnly)
          return;
        SetProperty(value, ref m_unmaskedStatus);
      }
    }

    /// <summary>
    /// Without a masking level: a masked point keeps its masked result and stores the new one as
    /// its unmasked result, and an unmasked point is simply overwritten. With a masking level: an
    /// unmasked point first saves its current level and status as unmasked, then takes the masked
    /// values. An already masked point overwrites them and keeps its old unmasked values.
    /// </summary>
    public void SetThreshold(int level, AudStatus status, int? maskingLevel = null)
    {
      if (maskingLevel == null)
      {
        // no masking
        if (IsMasked)
        {
          // Store signal values as unmasked values instead, as original masking is removed.
          UnmaskedLevel = level;
          UnmaskedStatus = status;
        }
        else
        {
          Level = level;
          Status = status;
        }
      }
      else
      {
        // Masking
        if (!IsMasked)
        {
          UnmaskedLevel = Level;
          UnmaskedStatus = Status;
        }
        Level = level;
        MaskingLevel = maskingLevel;
        Status = status;
      }
    }

    /// <summary>
    /// Clears any stored unmasked result. With keepMasked the masking level stays, so the point is
    /// still masked at the new level.
    /// </summary>
    public void SetUnmaskedThreshold(int level, AudStatus status, bool keepMasked = false)
    {
      Level = level;
      UnmaskedLevel = null;
      UnmaskedStatus = null;
      if (!keepMasked)
        MaskingLevel = null;
      Status = status;
    }

    [JsonConverter(typeof(NumberPrecisionConverter), 1, true)]
    public double Level
    {
      get => m_level;
      set
      {
        if (m_isReadOnly)
          return;
        SetProperty(value, ref m_level);
      }
    }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    [JsonConverter(typeof(NumberPrecisionConverter), 1, true)]
    public double? MaskingLevel
    {
      get => m_maskingLevel;
      set
      {
        if (m_isReadOnly)
          return;
        // Computed before SetProperty because it compares against the old value. Only a
        // null/non-null change raises IsMasked, so 40 to 45 raises nothing extra, while 40 to null
        // does, which is what makes the curve recompute its flags.
        bool changed = (!m_maskingLevel.HasValue && value.HasValue) || (m_maskingLevel.HasValue && !value.HasValue);
        SetProperty(value, ref m_maskingLevel);
        if (changed)
          OnPropertyChanged(nameof(IsMasked));
      }
    }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    [JsonConverter(typeof(NumberPrecisionConverter), 1, true)]
    public double? UnmaskedLevel
    {
      get => m_unmaskedLevel;
      set
      {
        if (m_isReadOnly)
          return;
        // Same rule as MaskingLevel: HaveUnmasked is raised only when the unmasked level appears
        // or disappears.
        bool changed = (!m_unmaskedLevel.HasValue && value.HasValue) || (m_unmaskedLevel.HasValue && !value.HasValue);
        SetProperty(value, ref m_unmaskedLevel);
        if (changed)
          OnPropertyChanged(nameof(HaveUnmasked));
      }
    }

    [JsonIgnore]
    public bool IsMasked => MaskingLevel != null;

    [JsonIgnore]
    public bool HaveUnmasked => UnmaskedLevel != null;

    /// <summary>
    /// This property is for storing extra information that an ObservableData obect requires, i.e.
    /// noisemask external filename.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public object ExtraData
    {
      get => m_extraData;
      set => SetProperty(value, ref m_extraData);
    }

    #endregion

    #region Methods

    public override string ToString()
    {
      // Gives output such as "1000: 45, Mask: 60, Unmasked: 40"; the levels are rounded by N0, and
      // the status is appended only when it is not like valid.
      string str = string.Format("{0}: {1:N0}", m_frequency, m_level);
      if (m_maskingLevel != null)
        str += string.Format(", Mask: {0:N0}", m_maskingLevel);
      if (m_unmaskedLevel != null)
        str += string.Format(", Unmasked: {0:N0}", m_unmaskedLevel);
      if (!m_status.IsLikeValid())
        str += string.Format(", {0}", m_status);
      return str;
    }

    [OnDeserialized]
    internal void OnDeserialized(StreamingContext context)
    {
      // Drops an unmasked status that was read without a matching unmasked level.
      if (!HaveUnmasked)
        UnmaskedStatus = null;
    }

    #endregion
  }

  public class AudiometryDataSet : BaseAudDataSet<AudiometryCurveData>
  {
    #region Constructors

    public AudiometryDataSet()
      : this(null, null)
    {

    }

    internal AudiometryDataSet(ISession session, DataRow dataRow)
      : base(TestId.ToneAudiometry, session, dataRow)
    {

    }

    #endregion

    #region Methods

    public AudiometryCurveData CreateCurve()
    {
      return new AudiometryCurveData(Dispatcher);
    }

    public AudiometryCurveData GetAudiogram(Earside earside, ITransducer transducer = null,
      AudioMode audioMode = AudioMode.HL, ThresholdType thresholdType = ThresholdType.Threshold, bool? aided = null)
    {
      // A null transducer maps to Undefined, which the other overload treats as any transducer.
      return GetAudiogram(earside, transducer == null ? TransducerType.Undefined : transducer.Type, audioMode, thresholdType, aided);
    }

    public AudiometryCurveData GetAudiogram(Earside earside,
      TransducerType transducerType = TransducerType.Undefined,
      AudioMode audioMode = AudioMode.HL, ThresholdType thresholdType = ThresholdType.Threshold, bool? aided = null)
    {
      // Returns the first match in set order. A null aided value matches both aided and unaided
      // curves.
      return this.FirstOrDefault(c => c != null && c.Earside == earside &&
        (transducerType == TransducerType.Undefined || c.TransducerData.Type == transducerType) &&
        c.ThresholdType == thresholdType && c.AudioMode == audioMode && (aided == null || aided == c.IsAided));
    }

    public AudiometryCurveData GetCommonAudiogram(Earside earside, ITransducer transducer = null,
      ThresholdType thresholdType = ThresholdType.Threshold, AudioMode audioMode = AudioMode.HL)
    {
      // Returns null for an empty set.
      if (Count == 0)
        return null;

      IEnumerable<AudiometryCurveData> curves = null;
      if (transducer != null)
      {
        // A transducer without an Id is matched by type; one with an Id must match that specific
        // transducer.
        if (string.IsNullOrEmpty(transducer.Id))
          curves = this.Where(c => c != null && c.TransducerData?.Type == transducer.Type && c.Earside == earside &&
            c.ThresholdType == thresholdType && c.AudioMode == audioMode);
        else
          curves = this.Where(c => c != null && c.TransducerData?.Transducer?.Id == transducer.Id && c.Earside == earside &&
            c.ThresholdType == thresholdType && c.AudioMode == audioMode);
      }
      else
      {
        // Bone-conduction curves are left out; a curve without TransducerData also passes this
        // filter. Air-conduction curves are then preferred, with free-field as the fallback.
        var tmpCurves = this.Where(c => c.Earside == earside && c.TransducerData?.Type.IsBC() != true && c.ThresholdType == thresholdType &&
          c.AudioMode == audioMode);
        if (tmpCurves == null)
          return null;
        curves = tmpCurves.Where(c => c != null && c.TransducerData?.Type.IsAC() == true);
        if (!curves.Any())
          curves = tmpCurves.Where(c => c != null && c.TransducerData?.Type.IsFF() == true);
      }

      if (curves != null)
        return curves.FirstOrDefault(c => c != null && c.HaveMasked) ?? curves.FirstOrDefault();

      return null;
    }

    #endregion

  }
}
