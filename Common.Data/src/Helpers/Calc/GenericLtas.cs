/*
 * Keeps a moving average over the most recent AverageCount frames of points. Each Process call
 * queues a copy of the frame and updates a running per-index sum through the subclass's Add and
 * Subtract. It then writes sum ÷ frames held into a reused output array. Subclasses choose the
 * point and sum types and the domain the sum is kept in.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Data.Helpers.Calc
{
  /// <summary>
  /// 实现「长时间平均频谱（LTAS）行业经典算法」，线性 / dB 可切换，兼容 0 值，支持动态参数
  /// 如有除法用线性域
  /// </summary>
  public abstract class GenericLtas<TPoint, TSumPoint> : PropertyChangeHelper
  {
    private int m_averageCount;
    private TSumPoint[]? m_sum;
    private TPoint[]? m_points;

    protected abstract TPoint[] CreatePoints(int length);
    protected abstract TSumPoint[] CreateSumPoints(int length);
    protected abstract void Copy(ref TSumPoint toPoint, ref TPoint fromPoint);
    protected abstract void Add(ref TSumPoint toPoint, ref TPoint fromPoint);
    protected abstract void Subtract(ref TSumPoint toPoint, ref TPoint fromPoint);
    protected abstract void Average(ref TPoint point, ref TSumPoint sumPoint, double divisor);

    
    private readonly Queue<TPoint[]> m_measurements = [];
    public GenericLtas(int averageCount = 16)
    {
      m_averageCount = averageCount;
    }

    public double AverageCount
    {
      get => m_averageCount;
      set
      {
        // Rounded away from zero, so 2.5 becomes 3. Setting an equal value neither resets nor
        // notifies.
        int i = (int)Math.Round(value, MidpointRounding.AwayFromZero);
        if (i == m_averageCount)
          return;
        m_averageCount = i;
        Reset();
        OnPropertyChanged(nameof(AverageCount));
      }
    }

    /// <summary>
    /// Only drops the output array; the queue and sum are rebuilt on the next Process call. Until
    /// then, Count keeps its old value.
    /// </summary>
    public void Reset()
    {
      m_points = null;
    }
    public int Count => m_measurements.Count;
    public TPoint[]? Points => m_points;
    public TPoint[] Process(TPoint[] points)
    {
      // A count of 1 or less passes the input array straight through without queuing it.
      if (m_averageCount <= 1)
        return points;
      if (m_points is null || m_points.Length != points.Length)
      {
        m_points = CreatePoints(points.Length);
        // The seeding frame is returned as a plain copy; Average first runs on the second frame.
        points.CopyTo(m_points, 0);

        m_measurements.Clear();
        m_measurements.Enqueue(points.ToArray());

        m_sum = CreateSumPoints(points.Length);
        for (int n = 0; n < points.Length; n++)
        {
          Copy(ref m_sum[n], ref points[n]);
        }
      }
      else
      {
        m_measurements.Enqueue(points.ToArray());
        // Example with AverageCount 3: after frames a, b, c and d, the queue holds b, c and d, the
        // sum is b + c + d, and the divisor is 3.
        if (m_measurements.Count > m_averageCount)
        {
          var oldest = m_measurements.Dequeue();
          for (int n = 0; n < oldest.Length; n++)
          {
            Subtract(ref m_sum[n], ref oldest[n]);
          }
        }
        double count = m_measurements.Count;
        for (int n = 0; n < points.Length; n++)
        {
          Add(ref m_sum[n], ref points[n]);
          Average(ref m_points[n], ref m_sum[n], count);
        }

      }
      // The same array is returned and overwritten on every call, so callers that keep it see it
      // change.
      return m_points;
    }


  }


}
