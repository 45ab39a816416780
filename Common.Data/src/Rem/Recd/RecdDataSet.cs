using System.Data;
using Common.Data.Rem.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Rem.Recd
{
    public class RecdDataSet : BaseRemDataSet<RecdCurveData>
	{
		#region Ctors

		/// <summary>
		/// Creates an instance of the RECD data set.
		/// </summary>
		/// <remarks>
		/// This ctor is public ONLY to work with automated serialization.
		/// Use other constructors - it will remember the program version build time.
		/// </remarks>
		public RecdDataSet() : this (null, null, TestId.RECD) { }

		/// <summary>
		/// Creates an instance of the RECD data set using DataRow
		/// </summary>
		internal RecdDataSet (ISession session, DataRow dataRow, TestId testId = TestId.RECD) : base (session, dataRow) {
			// Defaults to the foundation RECD test; other RECD variants pass their own id.
			TestId = testId;
		}
		#endregion
	}

}
