/*
 * Moving average over ProbePoint arrays, with Input and Output summed and divided as plain values
 * and no dB conversion.
 */
using Common.Interfaces.Core.Common;

namespace Common.Data.Helpers.Calc
{

  public class LtasProbePointLinear : GenericLtas<ProbePoint, LtasProbePointLinear.SumPoint>
  {
    /// <summary>
    /// Per-index running sums: i for Input, o for Output.
    /// </summary>
    public struct SumPoint
    {
      internal double i;
      internal double o;
    }

    protected override ProbePoint[] CreatePoints(int length)
    {
      return new ProbePoint[length];
    }
    protected override SumPoint[] CreateSumPoints(int length)
    {
      return new SumPoint[length];
    }

    protected override void Copy(ref SumPoint toPoint, ref ProbePoint fromPoint)
    {
      toPoint.i = fromPoint.Input;
      toPoint.o = fromPoint.Output;
    }

    protected override void Add(ref SumPoint toPoint, ref ProbePoint fromPoint)
    {
      toPoint.i += fromPoint.Input;
      toPoint.o += fromPoint.Output;
    }

    protected override void Subtract(ref SumPoint toPoint, ref ProbePoint fromPoint)
    {
      toPoint.i -= fromPoint.Input;
      toPoint.o -= fromPoint.Output;
    }
    /// <summary>
    /// Example: Input values 10, 20 and 30 held in the queue average to 20. Frequency is not
    /// written.
    /// </summary>
    protected override void Average(ref ProbePoint point, ref SumPoint sumPoint, double divisor)
    {
      point.Input = sumPoint.i / divisor;
      point.Output = sumPoint.o / divisor;
    }
  }
}
