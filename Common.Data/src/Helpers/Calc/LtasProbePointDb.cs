/*
 * Moving average over ProbePoint arrays with separate running sums for Input and Output, both in
 * the amplitude domain. Values pass through Calc.Db2Amp into and out of the sum, and the mean
 * returns through Calc.Amp2Db.
 */
using Common.Interfaces.Core.Common;

namespace Common.Data.Helpers.Calc
{

  public class LtasProbePointDb : GenericLtas<ProbePoint, LtasProbePointDb.SumPoint>
  {
    /// <summary>
    /// Per-index running sums as amplitudes: i for Input, o for Output.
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
      toPoint.i = Calc.Db2Amp(fromPoint.Input);
      toPoint.o = Calc.Db2Amp(fromPoint.Output);
    }

    protected override void Add(ref SumPoint toPoint, ref ProbePoint fromPoint)
    {
      toPoint.i += Calc.Db2Amp(fromPoint.Input);
      toPoint.o += Calc.Db2Amp(fromPoint.Output);
    }

    protected override void Subtract(ref SumPoint toPoint, ref ProbePoint fromPoint)
    {
      toPoint.i -= Calc.Db2Amp(fromPoint.Input);
      toPoint.o -= Calc.Db2Amp(fromPoint.Output);
    }

    /// <summary>
    /// Only Input and Output are written; Frequency stays as in the frame that seeded the buffer.
    /// </summary>
    protected override void Average(ref ProbePoint point, ref SumPoint sumPoint, double divisor)
    {
      point.Input = Calc.Amp2Db(sumPoint.i / divisor);
      point.Output = Calc.Amp2Db(sumPoint.o / divisor);
    }
  }

}
