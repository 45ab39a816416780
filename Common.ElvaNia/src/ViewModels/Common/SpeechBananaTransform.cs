/*
 * Scales a configured speech-banana shape onto one ear's audiogram, returning points in SPL for
 * drawing. For each banana point it finds a threshold within 5% of its frequency. If that
 * threshold's status is valid, it stretches the banana level over the ear's range between
 * threshold and UCL. Changing Offset raises TransformChanged through Update, while setting
 * AudiometryDataSet does not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.Views.Aud.Audiometry.Audiogram.Curves;

namespace Common.ElvaNia.Module.ViewModels.Common
{
  public class SpeechBananaTransform : ISpeechBananaTransform
  {
    private AudiometryDataSet m_audDataSet;

    private double m_offset;

    public AudiometryDataSet AudiometryDataSet
    {
      get { return m_audDataSet; }
      set { m_audDataSet = value; }
    }

    public double Offset
    {
      get { return m_offset; }
      set
      {
        if (m_offset == value)
          return;
        m_offset = value;
        this.Update();
      }
    }

    public IList<TonePoint> Transform(SpeechBananaSetting banana, Earside earside)
    {
      // Returns null, rather than an empty list, when the setting, its points, the data set or the
      // ear's common audiogram is missing.
      if (banana?.Points == null || m_audDataSet == null)
        return null;

      var thresholds = m_audDataSet.GetCommonAudiogram(earside);

      if (thresholds == null)
        return null;

      var uclPoints = m_audDataSet.FirstOrDefault(n => n.Earside == earside && n.ThresholdType == ThresholdType.UCL);

      var bananaPoints = new List<TonePoint>(banana.Points.Count);

      foreach (var bp in banana.Points)
      {
        // Matching tolerance is 5% of the banana frequency: 50 Hz at 1000 Hz. Banana points
        // without a matching valid threshold are left out.
        var tolerance = (bp.Frequency * 5.0) / 100.0d;

        var thresholdPoint = thresholds.FirstOrDefault(p => Math.Abs(p.Frequency - bp.Frequency) < tolerance);

        if (thresholdPoint != null && thresholdPoint.Status.IsLikeValid())
        {
          var uclPoint = uclPoints?.FirstOrDefault(p => Math.Abs(p.Frequency - bp.Frequency) < tolerance);
          // Without a UCL point the range top defaults to 110. Example: threshold 30, UCL 100
          // gives span 70 and scale 70/110 ≈ 0.64, so a banana level of 55 lands at 30 + 35 +
          // Offset before SPL conversion.
          var ucl = uclPoint != null ? uclPoint.Level : 110;
          var span = ucl - thresholdPoint.Level;
          var scale = span / 110.0d;
          var level = thresholdPoint.Level + scale * bp.Level + Offset;
          bananaPoints.Add(new TonePoint(bp.Frequency, HL2SPLCalculator.HL2SPL(bp.Frequency, level)));
        }
      }
      // Applies only when exactly two points sit at 250 Hz. The upper one, with Offset removed, is
      // raised to at least 65. The lower one is then pulled up so it is no more than 30 below it.
      var testTones = bananaPoints.Where(p => p.Frequency == 250.0d)?.OrderBy(p => p.Level)?.ToList();
      if (testTones?.Count == 2 && testTones[1].Level - Offset < 65.0d)
      {
        testTones[1].Level = 65.0d + Offset;
        if (testTones[1].Level - testTones[0].Level > 30.0d)
          testTones[0].Level = testTones[1].Level - 30.0d;
      }
      return bananaPoints;
    }

    public IList<PhonemePoint> TransformPhonemes(SpeechBananaSetting banana)
    {
      return null;
    }

    public void Update()
    {
      this.TransformChanged?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler TransformChanged;
  }
}
