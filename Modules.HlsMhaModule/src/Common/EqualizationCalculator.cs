/*
 * Turns a list of frequency/gain points into equalizer bands and sends them to the playback
 * control for one ear side. When simulation is off or no bands have been computed, it sends a
 * fixed flat equalization instead. Calculate stores the points, and changing Divisor or
 * IsSimulating reuses those stored points. Recalculate fills the points out to a 125–8000 grid of
 * octave and mid-octave frequencies, scales and caps the gains, and subtracts part of each
 * neighbour's gain. It writes the result into the shared Equalization before applying it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cores.Core.Common;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Modules.HlsMhaModule.Common
{
  enum EqMode
  {
    Undefined,
    Hls,
    Mha
  }

  class EqualizationCalculator
  {
    private const double c_maxGain = 60;
    private const double c_defaultBandwidth = 0.708;
    private const double c_mhaInputGain = -18;
    private const double c_mhaOutputGain = 18;
    private const double c_hlsInputGain = -0.1;
    private const double c_hlsOutputGain = 12;

    private const double c_compressorThreshold = 18;
    private const double c_compressorRatio = 0.25;
    private const double c_compressorGain = 6;

    private const int c_compressorAttackTime = 10;
    private const int c_compressorReleaseTime = 100;

    /// <summary>
    /// Every equalization for this calculator goes to the ear side given here.
    /// </summary>
    private readonly IPlaybackControl m_playbackControl;
    private readonly Earside m_earside;
    private bool m_isSimulating;

    private readonly Equalization m_equalization;
    private readonly Equalization m_flatEqualization;

    private readonly CompressorData m_compressorData;
    private readonly EqMode m_mode;

    private GainPoint[] m_points;

    private double m_divisor = 1;

    public double Divisor
    {
      get => m_divisor;
      set
      {
        if (value == m_divisor)
        {
          return;
        }

        m_divisor = value;
        Recalculate();
      }
    }

    public bool IsSimulating
    {
      get => m_isSimulating;
      set
      {
        if (m_isSimulating == value)
          return;

        m_isSimulating = value;

        // Recalculate clears the bands while simulation is off, so points passed to Calculate
        // earlier are only turned into bands when simulation is switched on.
        if (m_isSimulating && m_equalization.EqualizationPoints == null && m_points != null)
        {
          Recalculate();
          return;
        }

        SetEqualizer();
      }
    }

    public EqualizationCalculator(EqMode mode, IPlaybackControl playbackControl, Earside earside)
    {
      m_mode = mode;
      m_playbackControl = playbackControl;
      m_earside = earside;

      // Only Mha gets compressor settings; in the other modes both equalizations carry a null
      // CompressorData.
      if (mode == EqMode.Mha)
      {
        m_compressorData = new CompressorData
        {
          AttackTime = c_compressorAttackTime,
          ReleaseTime = c_compressorReleaseTime,
          Threshold = c_compressorThreshold,
          Ratio = c_compressorRatio,
          Gain = c_compressorGain
        };
      }

      m_equalization = new Equalization();
      m_flatEqualization = new Equalization
      {
        InputGain = m_mode == EqMode.Hls ? c_hlsInputGain : c_mhaInputGain,
        OutputGain = m_mode == EqMode.Hls ? c_hlsOutputGain : c_mhaOutputGain,
        CompressorData = m_compressorData
      };
    }

    private void Recalculate()
    {
      // Nothing is sent to playback on this path.
      if (!m_isSimulating)
      {
        m_equalization.EqualizationPoints = null;
        return;
      }

      // Recalculate needs at least one point: with an empty array, points[0] below throws.
      if (m_points == null)
      {
        m_equalization.EqualizationPoints = null;
        SetEqualizer();
        return;
      }

      // The points are copied into mutable objects so that inserting and scaling never touch
      // m_points, which later recalculations reuse.
      var points = new List<CalcGainPoint>(m_points.Select(p =>
      {
        var npt = new CalcGainPoint
        {
          Frequency = p.Frequency,
          Gain = p.Gain,
        };
        return npt;
      }));

      for (var i = 0; i < points.Count - 1; i++)
      {
        var f = points[i].Frequency;
        var nf = points[i + 1].Frequency;

        if (f >= 8000)
          break;

        // Inserts the next grid frequency whenever the following point is not already on it,
        // interpolating its gain; for example, between 375 and 1000 it inserts 500.
        var mid = NextFreq(f);
        if (nf != mid)
        {
          var npt = new CalcGainPoint
          {
            Frequency = mid,
            Gain = Calc.Interpolate(mid, f, points[i].Gain, nf, points[i + 1].Gain)
          };
          points.Insert(i + 1, npt);
        }
      }

      // Pads downward to 125 by repeating the lowest gain, for example 500 becomes 375 and then
      // 250.
      while (points[0].Frequency > 125)
      {
        points.Insert(0, new CalcGainPoint
        {
          Frequency = PrevFreq(points[0].Frequency),
          Gain = points[0].Gain
        });
      }

      while (points[points.Count - 1].Frequency < 8000)
      {
        points.Add(new CalcGainPoint
        {
          Frequency = NextFreq(points[points.Count - 1].Frequency),
          Gain = points[points.Count - 1].Gain
        });
      }

      foreach (var p in points)
      {
        p.Gain /= Divisor;
        // Gains are divided by Divisor and then capped at 60.
        p.Gain = Math.Min(p.Gain, c_maxGain);
      }

      // Each band loses 2/7 of the sum of its neighbours' gains; at either end, the point's own
      // gain stands in for the missing neighbour. For a flat 30 dB curve, an inner band gets 30 −
      // 2/7·60 ≈ 12.86.
      var alpha = 2.0 / 7.0;

      var eqPoints = new List<EqPoint>();
      eqPoints.Add(new EqPoint(points[0].Frequency, points[0].Gain - (points[1].Gain * alpha + points[0].Gain * alpha), c_defaultBandwidth));
      for (var i = 1; i < points.Count - 1; i++)
      {
        eqPoints.Add(new EqPoint(points[i].Frequency, points[i].Gain - (points[i - 1].Gain * alpha + points[i + 1].Gain * alpha), c_defaultBandwidth));
      }
      eqPoints.Add(new EqPoint(points[points.Count - 1].Frequency, points[points.Count - 1].Gain - (points[points.Count - 2].Gain * alpha + points[points.Count - 1].Gain * alpha), c_defaultBandwidth));



      m_equalization.EqualizationPoints = eqPoints.ToArray();
      m_equalization.InputGain = m_mode == EqMode.Hls ? c_hlsInputGain : c_mhaInputGain;
      m_equalization.OutputGain = m_mode == EqMode.Hls ? c_hlsOutputGain : c_mhaOutputGain;
      m_equalization.CompressorData = m_compressorData;

      SetEqualizer();
    }

    public void Calculate(GainPoint[] points)
    {
      m_points = points;
      Recalculate();
    }

    public void SetEqualizer()
    {
      if (!m_isSimulating || m_equalization?.EqualizationPoints == null)
      {
        m_playbackControl.SetOutputEqualization(m_flatEqualization, m_earside);
        return;
      }

      m_playbackControl.SetOutputEqualization(m_equalization, m_earside);
    }

    /// <summary>
    /// A frequency is mid-octave when freq/125 has more than one set bit, meaning it is not 125
    /// times a power of two. For example, 750 gives 6 (binary 110), which is mid-octave, while 1000
    /// gives 8, which is not. Values below 250 other than 125 count as mid-octave.
    /// </summary>
    private static bool IsMidOctave(int freq)
    {
      if (freq == 125)
        return false;

      if (freq < 250)
        return true;

      var f = freq / 125;
      var sum = 0;

      for (var i = 0; i < 31; i++)
      {
        if ((f & (1 << i)) != 0)
          sum++;
      }

      return sum > 1;
    }

    private static int NextFreq(int f)
    {
      // Mid-octave steps add a third, for example 375 → 500; octave steps add a half, for example
      // 250 → 375.
      if (IsMidOctave(f))
        return (int)(f * 4 / 3.0);

      return f + Calc.RoundI(f / 2.0);
    }

    private static int PrevFreq(int f)
    {
      // These are the inverse steps: 375 → 250 and 500 → 375.
      if (IsMidOctave(f))
        return f - Calc.RoundI(f / 3.0);

      return (int)(f * 0.75);
    }

    private class CalcGainPoint
    {
      public int Frequency;
      public double Gain;
    }
  }
}
