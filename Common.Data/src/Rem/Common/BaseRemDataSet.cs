/*
 * Builds a collection data set of REM curves. The calibration date is taken from the curves' own
 * calibration conditions.
 */
using System;
using System.Linq;
using System.Data;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Data.Rem.Common
{
    /// <inheritdoc />
    public class BaseRemDataSet<T> : CollectionDataSet<T>
        where T : BaseRemCurveData
    {
        #region Constructor

        /// <summary> Constructor for Empty session.</summary>
        public BaseRemDataSet(TestId testId = TestId.Undefined) 
            : base(testId)
        {
        }

        /// <summary> Deserialize constructor </summary>
        public BaseRemDataSet(ISession session, DataRow dataRow) 
            : base(session, dataRow)
        {
        }

        #endregion

        #region Public

        /// <summary> Calibration date of Ref Data </summary>
        [JsonIgnore]
        public override DateTime? CalibrationDate
        {
            get
            {
                // Curves with no calibration conditions or no time are dropped. The earliest
                // remaining time is returned, or null if none remains.
                return this.Where(curve =>
                {
                    var c = curve as BaseRemCurveData;
                    return c?.CalConditions?.CalibrationTime != null;

                }).OrderBy(c => (c as BaseRemCurveData)?.CalConditions?.CalibrationTime).FirstOrDefault()?.CalConditions?.CalibrationTime;
            }
        }

        /// <inheritdoc />
        public override DateTime? GetCalibrationDate(bool oldest = false)
        {
            // When oldest is true the result is the earliest calibration time, otherwise the
            // latest. The default is false, so it differs from CalibrationDate, which always gives
            // the earliest. For times t1 < t2, oldest gives t1 and the default gives t2.
            return oldest ?
                this.Where(curve =>
                {
                    // T is constrained to BaseRemCurveData, so the cast fails only for a null
                    // element, and that element is then skipped.
                    var c = curve as BaseRemCurveData;
                    return c?.CalConditions?.CalibrationTime != null;

                }).OrderBy(c => (c as BaseRemCurveData)?.CalConditions?.CalibrationTime).FirstOrDefault()?.CalConditions?.CalibrationTime
                :
                this.Where(curve =>
                {
                    var c = curve as BaseRemCurveData;
                    return c?.CalConditions?.CalibrationTime != null;

                }).OrderByDescending(c => (c as BaseRemCurveData)?.CalConditions?.CalibrationTime).FirstOrDefault()?.CalConditions?.CalibrationTime;
        }

        #endregion
    }
}
