using System;
using System.Data;
using System.Linq;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Data.Rem.OcclusionEffect
{
	public class OcclusionDataSet : CollectionDataSet<OcclusionCurveData>
	{
		#region Ctors

		/// <summary>
		/// Creates an instance of the OE/HTL data set.
		/// </summary>
		/// <remarks>
		/// Ctor is public ONLY to work with automated serialization.
		/// Use other constructors - it will remember the program version build time.
		/// </remarks>
		public OcclusionDataSet() : this (null, null, TestId.REOE) { }

        /// <summary>
        /// Creates an instance of the OE/HTL data set using DataRow
        /// </summary>
        internal OcclusionDataSet(ISession session, DataRow dataRow, TestId testId = TestId.REOE) : base(session, dataRow) 
		{
            // The test id defaults to occlusion, but the same set also serves variants passed in
            // by callers.
            TestId = testId;
        }
        #endregion

        #region Public Properties

        /// <inheritdoc />
        [JsonIgnore]
        public override DateTime? CalibrationDate => this.Where (curve => curve?.CalConditions?.CalibrationTime != null).OrderBy (c => c.CalConditions.CalibrationTime).FirstOrDefault()
	        ?.CalConditions.CalibrationTime;

        #endregion
    }

}
