/*
 * Holds one ear's gain curve as an observable list of MhaGainPoint items. The list is built empty,
 * or by converting each GainPoint or each FittingPoint (frequency and gain) in the order supplied.
 */
using System.Collections.Generic;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using FittingPoint = Common.Interfaces.Targets.FittingPoint;

namespace Modules.HlsMhaModule.ViewModels.Mha
{
  public class MhaGainCurveViewModel
  {
    private readonly Earside m_earside;
    /// <summary>
    /// The collection instance is never replaced, so views bound to Points see every later add,
    /// insert and remove.
    /// </summary>
    private readonly IObservableCollection<MhaGainPoint> m_points = new ObservableCollection<MhaGainPoint>();

    public MhaGainCurveViewModel(Earside earside)
    {
      m_earside = earside;
    }

    public MhaGainCurveViewModel(Earside earside, IEnumerable<GainPoint> points) : this(earside)
    {
      // A null point source leaves the curve empty instead of throwing, in both filling
      // constructors.
      if (points == null)
        return;
      foreach (GainPoint point in points)
        m_points.Add(new MhaGainPoint(point));
    }

    public MhaGainCurveViewModel(Earside earside, IList<FittingPoint> points) : this(earside)
    {
      if (points == null)
        return;
      foreach (FittingPoint point in points)
        m_points.Add(new MhaGainPoint(point.Frequency, point.Gain));
    }

    public Earside Earside => m_earside;

    public IObservableCollection<MhaGainPoint> Points => m_points;
  }
}
