/*
 * A saccade curve with the VNG statistics interfaces; Clear empties the base curve data first,
 * then the saccade data through ClearSaccade.
 */
using System.Runtime.CompilerServices;
using Common.Interfaces;

namespace Common.Data.Vng.Saccade
{
    public class SaccadeResultCurveData : SaccadeCurveData, IVngCurveData, IVngStatCurveData
    {
        public SaccadeResultCurveData()
        {
        }

        public override void Clear()
        {
            base.Clear();
            ClearSaccade();
        }
    }
}
