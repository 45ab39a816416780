/*
 * Holds the results of one ACT test: a curve is an ordered run of points, each with a contrast
 * level, whether it was heard and whether it is the scored one, plus an optional NCL value and a
 * false-alarm count. SetScoredContrastLevel walks the points in order to flag the scored point,
 * and GetScoredContrastLevel reads that flag back. Clone copies the curve's own values and adds a
 * Clone() of each point. ActDataSet is tagged TestId.ACT and builds new curves bound to its
 * Dispatcher.
 */
using Common.Data.Aud.Common;
using System.Linq;
using System.Windows.Threading;
using Common.Data.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;
using Common.Interfaces.Data;
using System.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Aud.ACT
{
  [JsonObject]
  public class ActCurveData : BaseAudiometryCurveData<ActDataPoint>
  {
    #region Member variables

    private double? m_nCL;
    private int? m_falseAlarms;

    #endregion

    #region Constructors

    public ActCurveData()
    { }

    internal ActCurveData(Dispatcher dispatcher)
      : base(dispatcher)
    { }

    #endregion

    #region Properties

    public double? NCL
    {
      get { return m_nCL; }
      set
      {
        // NaN is stored as null, so a missing value has only one form; setting double.NaN leaves
        // NCL null.
        if (value.HasValue && double.IsNaN(value.Value))
          value = null;
        SetProperty(value, ref m_nCL);
      }
    }

    public int? FalseAlarms
    {
      get => m_falseAlarms;
      set => SetProperty(value, ref m_falseAlarms);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Only a heard point whose contrast level is higher than the previous point's is touched; the
    /// first point and all others keep their existing Scored value. For example, with levels 3, 5
    /// (heard), 4, 6 (heard) and contrastLevel 5, the second point becomes Scored and the fourth is
    /// cleared. Passing null clears Scored on every qualifying point, because no int equals null.
    /// </summary>
    public void SetScoredContrastLevel(int? contrastLevel)
    {
      ActDataPoint lastPoint = null;
      foreach (ActDataPoint point in this)
      {
        // Only mark the first heard contrastlevel as score marked, to prevent double pedestals, muppet proof.
        if (point.Heard && lastPoint != null && lastPoint.ContrastLevel < point.ContrastLevel)
          point.Scored = (point.ContrastLevel == contrastLevel);
        lastPoint = point;
      }
    }

    public int? GetScoredContrastLevel()
    {
      // Returns null when no point is scored; if several are, the earliest wins.
      return this.FirstOrDefault(p => p.Scored)?.ContrastLevel;
    }

    /// <summary>
    /// Will make a clone of this object.
    /// </summary>
    /// <returns>A new object.</returns>
    public override object Clone()
    {
      // The backing fields are copied directly instead of going through the setters.
      ActCurveData newCurve = new ActCurveData(Dispatcher);
      SetClone(newCurve);
      // FalseAlarms is copied to the clone.
      newCurve.m_falseAlarms = m_falseAlarms;
      newCurve.m_nCL = m_nCL;

      List<ActDataPoint> pointList = this.ToList();

      foreach (ActDataPoint point in pointList)
      {
        // Each point is added as the result of its own Clone(), not as the original instance.
        newCurve.Add((ActDataPoint)point.Clone());
      }
      return newCurve;
    }

    #endregion
  }

  public class ActDataPoint : ObservableData
  {
    #region Member variables

    private int m_contrastLevel;
    private bool m_heard;
    private bool m_scored;

    #endregion

    #region Constructors

    public ActDataPoint() { }

    public ActDataPoint(int contrastLevel, bool heard)
    {
      ContrastLevel = contrastLevel;
      Heard = heard;
    }
    #endregion

    #region Properties

    public int ContrastLevel
    {
      get => m_contrastLevel;
      set => SetProperty(value, ref m_contrastLevel);
    }

    public bool Heard
    {
      get => m_heard;
      set => SetProperty(value, ref m_heard);
    }

    public bool Scored
    {
      get => m_scored;
      set => SetProperty(value, ref m_scored);
    }
    #endregion

  }

  public class ActDataSet : BaseAudDataSet<ActCurveData>
  {
    #region Constructors

    public ActDataSet()
      : this(null, null)
    {
    }

    internal ActDataSet(ISession session, DataRow dataRow)
      : base(TestId.ACT, session, dataRow)
    {
    }
    #endregion

    #region Methods

    public ActCurveData CreateCurve()
    {
      // The curve shares this set's Dispatcher but is not added to the set; the caller must do
      // that.
      return new ActCurveData(Dispatcher);
    }

    #endregion
  }
}
