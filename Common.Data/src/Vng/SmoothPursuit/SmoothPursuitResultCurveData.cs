/*
 * Holds smooth pursuit results as three point lists (gain, asymmetry and phase) that share one
 * point type. Each point records a frequency, a direction, a list of gains for each eye and an
 * AgeStandart value.
 */
using Seldavex.MvvmTools.Collections;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Common.Data.Vng.SmoothPursuit {
  public class SmoothPursuitResultCurveData : VngStatCurveData {
    private IList<SmoothPursuitResultGainPoint> m_gainPoints;
    private IList<SmoothPursuitResultGainPoint> m_asymmetryPoints;
    private IList<SmoothPursuitResultGainPoint> m_phasePoints;

    public IList<SmoothPursuitResultGainPoint> GainPoints { get => m_gainPoints; set => SetProperty(value, ref m_gainPoints); }

    public IList<SmoothPursuitResultGainPoint> AsymmetryPoints { get => m_asymmetryPoints; set => SetProperty(value, ref m_asymmetryPoints); }

    public IList<SmoothPursuitResultGainPoint> PhasePoints { get => m_phasePoints; set => SetProperty(value, ref m_phasePoints); }

    /// <summary>
    /// Empties each list in place rather than replacing it, so anyone holding a list sees it
    /// cleared; a null list is skipped.
    /// </summary>
    public override void Clear() {
      base.Clear();
      GainPoints?.Clear();
      AsymmetryPoints?.Clear();
      PhasePoints?.Clear();
    }
  }


  public class SmoothPursuitResultGainPoint {
    public SmoothPursuitResultGainPoint(
      double frequency,
      int direction,
      List<double> leftGains,
      List<double> rightGains,
      double ageStandart) {
      Frequency = frequency;
      Direction = direction;
      // Null gain lists become empty lists, so both gain lists are non-null right after
      // construction.
      LeftEyeGains = leftGains ?? new List<double>();
      RightEyeGains = rightGains ?? new List<double>();
      AgeStandart = ageStandart;
    }

    public double Frequency { get; set; }
    public int Direction { get; set; }
    public IList<double> LeftEyeGains { get; set; }
    public IList<double> RightEyeGains { get; set; }
    public double AgeStandart { get; set; }
  }

}
