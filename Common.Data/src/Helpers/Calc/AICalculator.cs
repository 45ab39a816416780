/*
 * Scores an audiometric curve as one weighted index between 0 and 1. The score is kept in AIValue
 * and recomputed from CurveData each time OnChanged runs.
 */
using Common.Data.Aud.Audiometry;
using System.Collections.Generic;

namespace Common.Data.Helpers.Calc
{
  public class AICalculator : AudiogramObserver
  {
    private double? m_ai = null;

    public AICalculator(AudiometryCurveData dataCurve) : base(dataCurve)
    {
    }

    // table (frequency,weight(%),C(dB)), UNIT is (Hz,NONE,dB)
    private static readonly List<(int, double, double)> m_aiData = [
      (  250, 0.0617, 51.2 ),
      (  500, 0.1671, 56.5 ),
      ( 1000, 0.1943, 50.3 ),
      ( 1500, 0.1321, 48.4 ),
      ( 2000, 0.1328, 47.3 ),
      ( 3000, 0.1285, 48.4 ),
      ( 4000, 0.1039, 48.1 ),
      ( 6000, 0.0796, 33.0 )
      ];

    /// <summary>
    /// Each table band adds weight × (C − level), with the difference clamped to 0–30 dB. The
    /// weights sum to 1, so dividing by 30 gives a value from 0 to 1. Example: 20 dB at 1000 Hz
    /// gives 30.3, which is clamped to 30.
    /// </summary>
    public static double? CalculateAI(AudiometryCurveData curveData)
    {
      // Needs the curve sorted by ascending frequency. Below the curve's first point, the first
      // point's level is used.
      double? _FindLevel(double frequency)
      {
        for (int n = 0; n < curveData.Count; n++)
        {
          if (curveData[n].Frequency >= frequency)
          {
            if (curveData[n].Frequency == frequency)
              return curveData[n].Level;
            if (n == 0)
              return curveData[0].Level;
            else
              return Calc.LogInterpolate(frequency, curveData[n - 1].Frequency, curveData[n - 1].Level, curveData[n].Frequency, curveData[n].Level);
          }
        }
        return null;
      }

      double ai = 0;
      foreach (var (frequency, weight, level) in m_aiData)
      {
        double? _hhl = _FindLevel(frequency);
        // Past the curve's highest frequency the sum stops early, and an empty curve yields 0.
        if (!_hhl.HasValue)
          return ai / 30;
        double v = level - _hhl.Value;
        if (v < 0)
          v = 0;
        else if (v > 30)
          v = 30;
        ai += v * weight;
      }
      return ai / 30;
    }


    public double? AIValue
    {
      get => m_ai;
      set => SetProperty(value, ref m_ai);
    }

    protected override void OnChanged()
    {
      CalculateAI();
    }


    private void CalculateAI()
    {
      AIValue = CalculateAI(CurveData);
    }
  }
}
