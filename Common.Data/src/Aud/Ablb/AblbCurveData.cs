/*
 * Holds ABLB results: each curve is a sequence of points, each giving a left level, a right level
 * and a frequency. AblbDataSet is tagged TestId.Ablb and creates curves bound to its Dispatcher.
 * Point setters do nothing while the point is read-only, and Clone adds a Clone() of every point
 * to a new curve.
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

namespace Common.Data.Aud.Ablb
{
  [JsonObject]
  public class AblbCurveData : BaseAudiometryCurveData<AblbDataPoint>
  {
    #region Constructors

    public AblbCurveData()
    {
    }

    internal AblbCurveData(Dispatcher dispatcher)
      : base(dispatcher)
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Keeps the first point seen for each frequency and preserves curve order. For example,
    /// frequencies 500, 1000, 500 give the first 500 point and the 1000 point. An empty curve gives
    /// an empty list.
    /// </summary>
    public IEnumerable<AblbDataPoint> GetUniquePoints()
    {
      List<AblbDataPoint> points = new List<AblbDataPoint>();
      foreach (AblbDataPoint point in this)
      {
        if (!points.Any(n => n.Frequency == point.Frequency))
          points.Add(point);
      }
      return points;
    }

    /// <summary>
    /// Will make a clone of this object.
    /// </summary>
    /// <returns>A new object.</returns>
    public override object Clone()
    {
      AblbCurveData newCurve = new AblbCurveData(Dispatcher);
      SetClone(newCurve);

      List<AblbDataPoint> pointList = this.ToList();

      foreach (AblbDataPoint point in pointList)
      {
        // Each point is added as the result of its own Clone(), so the two curves don't hold the
        // same point instances.
        newCurve.Add((AblbDataPoint)point.Clone());
      }
      return newCurve;
    }
    #endregion
  }

  public class AblbDataPoint : ObservableData
  {
    #region Member variables

    private int m_levelLeft;
    private int m_levelRight;
    private int m_frequency;

    #endregion

    #region Properties

    public int LevelLeft
    {
      get => m_levelLeft;
      set
      {
        // A write to a read-only point is dropped without any error, and no property change is
        // raised.
        if (m_isReadOnly)
          return;
        SetProperty(value, ref m_levelLeft);
      }
    }

    public int LevelRight
    {
      get => m_levelRight;
      set
      {
        if (m_isReadOnly)
          return;
        SetProperty(value, ref m_levelRight);
      }
    }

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

    #endregion
  }

  public class AblbDataSet : BaseAudDataSet<AblbCurveData>
  {
    public AblbDataSet()
      : this(null, null)
    {
    }

    internal AblbDataSet(ISession session, DataRow dataRow)
      : base(TestId.Ablb, session, dataRow)
    {
    }

    #region Methods

    public AblbCurveData CreateCurve()
    {
      return new AblbCurveData(Dispatcher);
    }

    #endregion
  }
}
