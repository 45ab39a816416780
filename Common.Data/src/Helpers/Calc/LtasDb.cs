/*
 * Averages dB values in the amplitude domain. Each frame goes through Calc.Db2Amp before entering
 * or leaving the running sum, and the mean is converted back with Calc.Amp2Db. The result is
 * therefore the dB of the mean amplitude, not the mean of the dB values.
 */
using Common.Interfaces.Core.Common;

namespace Common.Data.Helpers.Calc
{
  public class LtasDb : GenericLtas<double, double>
  {
    protected override double[] CreatePoints(int length)
    {
      return new double[length];
    }

    protected override double[] CreateSumPoints(int length)
    {
      return new double[length];
    }

    protected override void Copy(ref double toPoint, ref double fromPoint)
    {
      toPoint = Calc.Db2Amp(fromPoint);
    }

    protected override void Add(ref double toPoint, ref double fromPoint)
    {
      toPoint += Calc.Db2Amp(fromPoint);
    }

    protected override void Subtract(ref double toPoint, ref double fromPoint)
    {
      toPoint -= Calc.Db2Amp(fromPoint);
    }

    protected override void Average(ref double point, ref double sum, double divisor)
    {
      point = Calc.Amp2Db(sum / divisor);
    }
  }
}
