/*
 * Plain arithmetic moving average of doubles with no unit conversion; frames 2, 4 and 9 held
 * together average to 5.
 */
using Common.Interfaces.Core.Common;

namespace Common.Data.Helpers.Calc
{

  public class LtasDouble : GenericLtas<double, double>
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
      toPoint = fromPoint;
    }

    protected override void Add(ref double toPoint, ref double fromPoint)
    {
      toPoint += fromPoint;
    }

    protected override void Subtract(ref double toPoint, ref double fromPoint)
    {
      toPoint -= fromPoint;
    }

    protected override void Average(ref double point, ref double sum, double divisor)
    {

      // divisor is the number of frames currently queued, which is at least 1 here.
      point = sum / divisor;

    }
  }

}
