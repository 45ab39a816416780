/*
 * Builds a collection data set for HIT curve types, with the HIT calibration conditions attached.
 * Its calibration date comes from those conditions.
 */
using System;
using System.Data;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
// ReSharper disable InconsistentNaming

namespace Common.Data.Hit.Common
{
    /// <summary>
    /// Data set for HIT.
    /// </summary>
    public class HitDataSet<T> : CollectionDataSet<T> where T : class, IData, IHitCurveData
    {
        #region Constructor

        /// <inheritdoc />
        public HitDataSet() : this(null, null, TestId.Undefined) { }

        /// <inheritdoc />
        public HitDataSet(TestId testId)
            : this(null, null, testId)
        {
        }

        /// <summary> Deserialize constructor </summary>
        internal HitDataSet(ISession session, DataRow dataRow, TestId testId)
            : base(session, dataRow)
        {
            // The public constructors pass a null session and row, so only this path can build a
            // set from stored data.
            this.TestId = testId;
        }

        #endregion

        #region Public

        /// <summary> HIT calibration conditions </summary>
        public HitCalibrationConditions HitCalibrationConditions { get; set; }

        /// <inheritdoc />
        [JsonIgnore]
        public override DateTime? CalibrationDate =>
            HitCalibrationConditions?.CalibrationTime;

        #endregion
    }
}
