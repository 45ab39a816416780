/*
 * Clears the inherited curve data and then its saccades in one call.
 */
namespace Common.Data.Vng.Spontaneous {
  public class SpontaneousResultCurveData : SpontaneousCurveData, IVngStatCurveData {

    public override void Clear() {
      base.Clear();
      ClearSaccade();
    }

  }
}
