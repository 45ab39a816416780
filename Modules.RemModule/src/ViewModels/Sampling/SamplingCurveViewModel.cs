/*
 * Keeps one ear's latest sample stream points and which channel of them, probe or reference, is
 * being viewed, and computes min, max and RMS over that channel; listeners recompute their
 * statistics when either property raises a change.
 */
using System;
using System.Runtime.CompilerServices;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.RemModule.ViewModels.Sampling
{
  public class SamplingCurveViewModel : PropertyChangeHelper
  {
    private SamplingCurveType m_curveType;
    private Common.Interfaces.Core.RemHit.SampleStreamPoint[] m_points;

    public SamplingCurveType CurveType
    {
      get => m_curveType;
      set => SetProperty(value, ref m_curveType);
    }

    public void Clear()
    {
      Points = null;
    }

    public Common.Interfaces.Core.RemHit.SampleStreamPoint[] Points
    {
      get => m_points;
      set
      {
        // The notification is skipped only when null is set while the points are already null;
        // assigning any array, even the current one, raises PropertyChanged.
        if (value == null && value == m_points)
          return;
        m_points = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Raises a Points change without replacing the array, so listeners recompute from points that
    /// were changed in place.
    /// </summary>
    public void Update()
    {
      OnPropertyChanged(nameof(Points));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool GetMinMaxRms(out double min, out double max, out double rms)
    {
      min = double.MaxValue;
      max = double.MinValue;
      rms = 0;

      // With no points it returns false and leaves min at double.MaxValue, max at double.MinValue
      // and rms at 0.
      if (m_points == null || m_points.Length == 0)
        return false;

      foreach (var point in m_points)
      { 
        // Only the channel chosen by CurveType is measured: samples 0.5 and -0.5 give min -0.5,
        // max 0.5, and rms sqrt((0.25+0.25)/2) = 0.5.
        var sample = CurveType == SamplingCurveType.Probe ? point.ProbeSample : point.ReferenceSample;
        if (sample < min)
          min = sample;
        if (sample > max)
          max = sample;
        rms += sample * sample;
      }

      rms = Math.Sqrt(rms / m_points.Length);

      return true;
    }
  }
}
