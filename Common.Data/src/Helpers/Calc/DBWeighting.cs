/*
 * Turns a weighting type into per-frequency gains in dB and applies them to arrays of probe
 * points. Gains are cached together with the frequency list they were built for. IsValid compares
 * that list with each incoming array and rebuilds the cache when it differs, so both Process
 * overloads can read the gains by array position. Setting Type clears the cache, and Undefined
 * makes processing do nothing.
 */
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Common.Data.Helpers.Calc
{
  /// <summary>
  /// Calculates the weighting gain based on the weighting type and frequency.
  /// </summary>
  public class DBWeighting
  {
    private WeightingType m_type;
    /// <summary>
    /// Cached gains, one per frequency in the order last seen. Null forces a rebuild on the next
    /// Process call.
    /// </summary>
    private IList<GainPoint>? m_gains;

    public DBWeighting(WeightingType type = WeightingType.Undefined) => m_type = type;

    public WeightingType Type
    {
      get => m_type;
      set
      {
        m_type = value;
        m_gains = null;
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static double CalcWeight(WeightingType type, int frequency)
    {
      double c;
      switch (type)
      {
        default:
        case WeightingType.A:
          double f2 = (double)frequency * frequency;
          double f4 = Math.Pow(frequency, 4.0);
          // A uses f⁴ over four pole factors, B uses f³ over three and C uses f² over two. Each
          // curve adds its own constant offset after Calc.Amp2Db.
          double f = 1.48693636E8 * f4;
          double den = (f2 + 424.36) * (f2 + 1.48693636E8) * Math.Sqrt((f2 + 11599.29) * (f2 + 544496.41));
          c = 2.0 + Calc.Amp2Db(f / den);
          break;
        case WeightingType.B:
          double f2b = (double)frequency * frequency;
          double f3b = Math.Pow(frequency, 3.0);
          double fb = 1.48693636E8 * f3b;
          double denb = (f2b + 424.36) * (f2b + 1.48693636E8) * Math.Sqrt(f2b + 25122.25);
          c = 0.17 + Calc.Amp2Db(fb / denb);
          break;
        case WeightingType.C:
          double f2c = (double)frequency * frequency;
          double fc = 1.48693636E8 * f2c;
          double denc = (f2c + 424.36) * (f2c + 1.48693636E8);
          c = 0.06 + Calc.Amp2Db(fc / denc);
          break;
        case WeightingType.Z:
          // Z is returned as a flat 0 dB here.
          c = 0;
          break;
      }
      return c;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void Init(IEnumerable<int> frequencies)
    {
      m_gains = [];
      // Gains keep the order of the frequencies, which lets Process pair m_gains[n] with
      // points[n].
      foreach (var freq in frequencies)
      {
        // 动态构建 GainPoint (Frequency, Gain)
        m_gains.Add(new GainPoint(freq, CalcWeight(m_type, freq)));
      }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void Init(IProbePoint[] points)
    {
      m_gains = new List<GainPoint>(points.Length);
      for (int n = 0; n < points.Length; n++)
      {
        int freq = points[n].Frequency;
        // 动态构建 GainPoint (Frequency, Gain)
        m_gains[n] = new GainPoint(freq, CalcWeight(m_type, freq));
      }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Process(ProbePoint[] points)
    {
      // IsValid also rebuilds the cached gains when the frequencies change, so it must run before
      // the gains are indexed.
      if (!IsValid(points))
        return;
      for (int n = 0; n < points.Length; n++)
      {
        double gain = m_gains[n].Gain;
        points[n].Input += gain;
        points[n].Output += gain;
      }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Process<TPoint>(TPoint[] points, Action<int, double> setValuePredicate) where TPoint : IProbePoint
    {
      if (!IsValid(points))
        return;
      for (int n = 0; n < points.Length; n++)
      {
        setValuePredicate(n, m_gains[n].Gain);
      }
    }


    /// <summary>
    /// Only caller of Init. When it returns true, the cache matches the points one to one. Example:
    /// a cache built for 1000 and 2000 Hz is rebuilt when 1000, 2000 and 4000 Hz arrive.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool IsValid<TPoint>(TPoint[] points) where TPoint : IProbePoint
    {
      // Undefined turns processing into a no-op.
      if (m_type == WeightingType.Undefined)
        return false;

      if (points is null || points.Length == 0)
        return false;

      // The cache is matched on the full frequency list; any change rebuilds the gains.
      if (m_gains is null || !m_gains.Select(g => g.Frequency).SequenceEqual(points.Select(p => p.Frequency)))
        Init(points.Select(p => p.Frequency));
      return true;

    }
  }
}
