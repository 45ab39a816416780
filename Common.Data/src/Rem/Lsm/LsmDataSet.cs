using System.Data;
using Common.Data.Helpers;
using Common.Data.Rem.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Data.Rem.Lsm
{
	/// <summary>
	/// Represents results of hearing aid REM test in loudspeaker mode
	/// </summary>
	public class LsmDataSet : BaseRemDataSet<LsmCurveData>
    {
		/// <summary>
		/// Creates an instance of the LSM data set.
		/// </summary>
		/// <remarks>
		/// Ctor is public ONLY to work with automated serialization.
		/// Use other constructors - it will remember the program version build time.
		/// </remarks>
		public LsmDataSet() : this (null, null, TestId.LiveSpeechMap) { }

		/// <summary>
		/// Creates an instance of the LSM data set using DataRow
		/// </summary>
        internal LsmDataSet(ISession session, DataRow dataRow, TestId testId = TestId.LiveSpeechMap) : base(session, dataRow) 
		{
			// Defaults to the loudspeaker mirror test id when none is given.
			TestId = testId;
        }
	}
}
