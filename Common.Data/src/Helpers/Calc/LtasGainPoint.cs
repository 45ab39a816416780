/*
 * Two moving averages over GainPoint arrays that differ only in the domain of the running sum.
 * LtasGainPointLinear sums the Gain values as they are. LtasGainPointDb sums Calc.Db2Amp of them
 * and converts the mean back with Calc.Amp2Db.
 */
using Common.Interfaces.Core.Common;

namespace Common.Data.Helpers.Calc
{

  public class LtasGainPointLinear : GenericLtas<GainPoint, double>
  {
    protected override GainPoint[] CreatePoints(int length)
    {
      return new GainPoint[length];
    }
    protected override double[] CreateSumPoints(int length)
    {
      return new double[length];
    }

    protected override void Copy(ref double toPoint, ref GainPoint fromPoint)
    {
      toPoint = fromPoint.Gain;
    }

    protected override void Add(ref double toPoint, ref GainPoint fromPoint)
    {
      toPoint += fromPoint.Gain;
    }

    protected override void Subtract(ref double toPoint, ref GainPoint fromPoint)
    {
      toPoint -= fromPoint.Gain;
    }
    /// <summary>
    /// Only Gain is written; Frequency is left as set by the frame that seeded the buffer.
    /// </summary>
    protected override void Average(ref GainPoint point, ref double sum, double divisor)
    {
      point.Gain = sum / divisor;
    }
  }

  public class LtasGainPointDb : GenericLtas<GainPoint, double>
  {

    protected override GainPoint[] CreatePoints(int length)
    {
      return new GainPoint[length];
    }
    protected override double[] CreateSumPoints(int length)
    {
      return new double[length];
    }

    /// <summary>
    /// The sum holds amplitudes, so Copy, Add and Subtract all convert the incoming dB gain first.
    /// </summary>
    protected override void Copy(ref double toPoint, ref GainPoint fromPoint)
    {
      toPoint = Calc.Db2Amp(fromPoint.Gain);
    }

    protected override void Add(ref double toPoint, ref GainPoint fromPoint)
    {
      toPoint += Calc.Db2Amp(fromPoint.Gain);
    }

    protected override void Subtract(ref double toPoint, ref GainPoint fromPoint)
    {
      toPoint -= Calc.Db2Amp(fromPoint.Gain);
    }
    protected override void Average(ref GainPoint point, ref double sum, double divisor)
    {
      point.Gain = Calc.Amp2Db(sum / divisor);
    }
  }
}
