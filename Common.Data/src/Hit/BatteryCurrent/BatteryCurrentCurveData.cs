using Common.Data.Hit.Common;
using Common.Interfaces.Core.Common;

namespace Common.Data.Hit.BatteryCurrent
{
    /// <summary>
    /// Data for Battery Current Drain.
    /// </summary>
    public class BatteryCurrentCurveData : HitProbeCurveData
    {
        #region Constructor

        /// <summary>
        /// Default constructor, for sake of deserialization.
        /// </summary>
        public BatteryCurrentCurveData()
        { }


        /// <summary>
        /// Use to construct new probe data.
        /// </summary>
        /// <param name="points"></param>
        public BatteryCurrentCurveData(ProbePoint[] points)
            :base(points)
        {
        }

        #endregion
    }
}
