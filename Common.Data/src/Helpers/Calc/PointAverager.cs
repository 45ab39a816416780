/*
 * Exponentially smooths successive arrays of points, element by element. The first array, or any
 * array of a new length, is copied in as the starting state. Later arrays are folded into it by
 * the supplied AverageAction with the current Alpha, which updates Points in place. The four
 * subclasses supply actions that copy Frequency and blend Input and Output, or Gain, through
 * Calc.AverageDb or Calc.AverageLinear.
 */
using Common.Interfaces.Core.Common;
using System.Runtime.CompilerServices;

namespace Common.Data.Helpers.Calc
{
  /// <summary>
  /// 通用点数组平均器 (Points Averager)
  /// </summary>
  public class PointAverager<T>
  {
    private readonly AverageAction<T> m_averageProc;

    public PointAverager(AverageAction<T> averageProc, double alpha = 0.5)
    {
      Alpha = alpha;
      m_averageProc = averageProc;
    }

    /// <summary>
    /// 指数平滑系数 (0,1] - 值越小越稳定，值越大越灵敏
    /// </summary>
    public double Alpha { get; set; }

    /// <summary>
    /// 指数平滑系数 (0,1] 的反值，等效于平均次数
    /// </summary>
    public double Number
    {
      // An Alpha of 0 reports as 1 instead of dividing by zero; otherwise, Number 4 means Alpha
      // 0.25.
      get => Alpha == 0 ? 1 : 1 / Alpha;
      set => Alpha = value == 0 ? 1 : 1/ value;
    }


    public int Count { get; private set; }

    public T[]? Points { get; private set; }

    /// <summary>
    /// Returns Points as is, which is null before the first Average and after Reset.
    /// </summary>
    public static implicit operator T[](PointAverager<T> averager)
    {
      return averager.Points;
    }

    public void Reset()
    {
      Count = 0;
      Points = null;
    }

    /// <summary>
    /// 执行平均
    /// </summary>
    /// <param name="newPoints">新的测量数据点</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T[] Average(T[] newPoints)
    {
      // A null input leaves Points and Count unchanged.
      if (newPoints is null)
        return Points;
      if (Points is null || Points.Length != newPoints.Length)
      {
        // A length change discards the previous average but does not reset Count.
        Points = new T[newPoints.Length];
        for (int n = 0; n < newPoints.Length; n++)
          Points[n] = newPoints[n];
      }
      else
      {
        for (int n = 0; n < newPoints.Length; n++)
          m_averageProc(ref newPoints[n], ref Points[n], Alpha);
      }
      Count++;
      return Points;
    }
  }

  public class ProbePointDbAverager : PointAverager<ProbePoint>
  {
    public ProbePointDbAverager(double alpha = 1.0) : base((ref ProbePoint newValue, ref ProbePoint oldValue, double a) =>
    {
      oldValue.Frequency = newValue.Frequency;
      oldValue.Input = Calc.AverageDb(newValue.Input, oldValue.Input, a);
      oldValue.Output = Calc.AverageDb(newValue.Output, oldValue.Output, a);
    }, alpha)
    {
    }
  }

  public class ProbePointLinearAverager : PointAverager<ProbePoint>
  {
    public ProbePointLinearAverager(double alpha = 1.0) : base((ref ProbePoint newValue, ref ProbePoint oldValue, double a) =>
    {
      oldValue.Frequency = newValue.Frequency;
      oldValue.Input = Calc.AverageLinear(newValue.Input, oldValue.Input, a);
      oldValue.Output = Calc.AverageLinear(newValue.Output, oldValue.Output, a);
    }, alpha)
    {
    }
  }

  public class GainPointDbAverager : PointAverager<GainPoint>
  {
    public GainPointDbAverager(double alpha = 1.0) : base((ref GainPoint newValue, ref GainPoint oldValue, double a) =>
    {
      oldValue.Frequency = newValue.Frequency;
      oldValue.Gain = Calc.AverageDb(newValue.Gain, oldValue.Gain, a);
    }, alpha)
    {
    }
  }

  public class GainPointLinearAverager : PointAverager<GainPoint>
  {
    public GainPointLinearAverager(double alpha = 1.0) : base((ref GainPoint newValue, ref GainPoint oldValue, double a) =>
    {
      oldValue.Frequency = newValue.Frequency;
      oldValue.Gain = Calc.AverageLinear(newValue.Gain, oldValue.Gain, a);
    }, alpha)
    {
    }

  }

}
