/*
 * Converts hearing levels to sound pressure levels by adding a frequency-dependent table offset,
 * interpolating between table rows. The curve overload applies this to each usable point of an
 * audiogram.
 */
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Enums;
using System.Collections.Generic;
using System.Linq;

namespace Common.Data.Helpers.Calc
{
  public class HL2SPLCalculator
  {
    // HL-SPL 修正值表，单位：Hz + dB
    private static readonly List<(int, double)> m_hl2spl =
      [
      (  125, 26.2 ),
      (  160, 21.2 ),
      (  200, 19.2 ),
      (  250, 16.2 ),
      (  315, 14.5 ),
      (  400, 13.6 ),
      (  500, 11.7 ),
      (  630, 10.7 ),
      (  800,  9.9 ),
      ( 1000,  9.5 ),
      ( 1250,  9.2 ),
      ( 1600, 11.2 ),
      ( 2000, 15.9 ),
      ( 2500, 17.7 ),
      ( 3150, 15.1 ),
      ( 4000, 13.4 ),
      ( 5000, 12.9 ),
      ( 6300, 16.9 ),
      ( 8000, 16.9 )
      ];

    /// <summary>
    /// Scans the ascending table for the first row at or above the frequency. An exact match adds
    /// that offset (1000 Hz at 30 dB gives 39.5). Below 125 Hz the 125 Hz offset is used, and
    /// between rows Calc.LogInterpolate blends the neighbouring offsets. Above 8000 Hz the result
    /// is 0, and a frequency of 0 or less returns 12.5 without adding hLevel.
    /// </summary>
    public static double HL2SPL(double frequency, double hLevel)
    {
      if (frequency <= 0)
        return 12.5;
      for (int n = 0; n < m_hl2spl.Count; n++)
      {
        if (m_hl2spl[n].Item1 >= frequency)
        {
          if (m_hl2spl[n].Item1 == frequency)
            return hLevel + m_hl2spl[n].Item2;
          else if (n == 0)
            return hLevel + m_hl2spl[0].Item2;
          else
            return hLevel + Calc.LogInterpolate(frequency, m_hl2spl[n - 1].Item1, m_hl2spl[n - 1].Item2, m_hl2spl[n].Item1, m_hl2spl[n].Item2);
        }
      }
      return 0;
    }

    public static AudiometryCurveData? HL2SPL(AudiometryCurveData? audData)
    {
      if (audData is null || audData.Count == 0)
        return null;
      AudiometryCurveData spl = new()
      {
        ThresholdType = audData.ThresholdType,
        Earside = audData.Earside,
      };
      foreach (var hd in audData)
      {
        // Drops points outside 125–8000 Hz and points whose Status is not IsLikeValid, so this
        // path never reaches the above-table branch.
        if (hd.Status.IsLikeValid() && hd.Frequency >= m_hl2spl.First().Item1 && hd.Frequency <= m_hl2spl.Last().Item1)
          spl.Add(new AudiometryDataPoint(hd.Frequency, HL2SPL(hd.Frequency, hd.Level), hd.Status));
      }
      return spl;
    }

  }
}
