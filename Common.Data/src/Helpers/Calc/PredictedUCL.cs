/*
 * Builds a UCL curve in HL mode for the same ear from each valid point. Levels below 40 dB map to
 * 110; higher levels map to 110 plus half the excess over 40.
 */
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Enums;
using System;

namespace Common.Data.Helpers.Calc
{
  public class PredictedUCL
  {
    public static AudiometryCurveData? CalcPredictedUCL(AudiometryCurveData? audData)
    {
      if (audData is null || audData.Count == 0)
        return null;
      AudiometryCurveData uclData = new AudiometryCurveData()
      {
        ThresholdType = ThresholdType.UCL,
        Earside = audData.Earside,
        AudioMode = AudioMode.HL,
      };
      foreach (var hd in audData)
      {
        if (hd.Status.IsLikeValid())
        {
          // Math.Round rounds halves to even: 45 dB gives 112.5 and becomes 112, while 55 dB gives
          // 117.5 and becomes 118.
          int lev = hd.Level < 40 ? 110 : (int)Math.Round((hd.Level - 40) / 2.0 + 110);
          uclData.Add(new AudiometryDataPoint(hd.Frequency, lev, hd.Status));
        }
      }
      return uclData;
    }

  }
}
