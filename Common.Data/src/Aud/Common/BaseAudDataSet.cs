/*
 * Collects audiometry curves as a data set tagged with a test id, and reports the earliest
 * transducer calibration date among the curves, skipping any curve that has no date.
 */
using System;
using System.Linq;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

#region

#endregion

namespace Common.Data.Aud.Common
{
	public class BaseAudDataSet<CurveDataT> : CollectionDataSet<CurveDataT>
		where CurveDataT : class, IBaseAudiometryCurveData, IData
	{
		/// <summary>
		/// The public constructor passes an undefined test id and a null session and data row. The
		/// internal one hands the session and row to the base and records the test id.
		/// </summary>
		public BaseAudDataSet() : this(TestId.Undefined, null, null)
		{
		}
		internal BaseAudDataSet(
			TestId testId,
			ISession session,
			System.Data.DataRow dataRow) : base(session, dataRow)
		{
			this.TestId = testId;
		}

		/// <summary>
		/// Reports the earliest calibration date across all curves, or null when none has one.
		/// </summary>
		[JsonIgnore()]
		public override DateTime? CalibrationDate => this.
			Where(n => (n as IBaseAudiometryCurveData)?.TransducerData?.CalibrationDate != null).
			OrderBy(n => (n as IBaseAudiometryCurveData).TransducerData?.CalibrationDate).
			FirstOrDefault()?.TransducerData?.CalibrationDate;
	}
}
