/*
 * A gaze curve with the VNG statistics interfaces; Clear empties the base curve data first, then
 * the saccade data through ClearSaccade.
 */
using System.Runtime.CompilerServices;
using Common.Interfaces;

namespace Common.Data.Vng.Gaze
{
    public class GazeResultCurveData : GazeCurveData, IVngCurveData, IVngStatCurveData
    {
        public GazeResultCurveData()
        {
        }

        public override void Clear()
        {
            base.Clear();
            ClearSaccade();
        }
    }
}
