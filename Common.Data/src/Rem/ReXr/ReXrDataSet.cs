using System.Data;
using System.Diagnostics.CodeAnalysis;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Data.Rem.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Data.Rem.ReXr
{
	public class ReXrDataSet : BaseRemDataSet<RemCurveData>
	{
		[SuppressMessage ("ReSharper", "CommentTypo")]

		#region Ctors

		/// <summary>
		/// Creates an instance of the Reference Test Gain data set.
		/// </summary>
		/// <remarks>
		/// This ctor is public ONLY to work with automated serialization.
		/// Use other constructors - it will remember the program version build time.
		/// </remarks>
		public ReXrDataSet() : this (null, null, 0) { }

		/// <summary>
		/// Builds a set with no session or row, tagged with the given test id.
		/// </summary>
		public ReXrDataSet (TestId testId) : this (null, null, testId) { }

		/// <summary>
		/// Creates an instance of the Reference Test Gain data set using DataRow
		/// </summary>
		internal ReXrDataSet (ISession session, DataRow dataRow, TestId testId = TestId.Undefined) : base (session, dataRow) {
			// The test id is not fixed for this class, so the same type serves several REM tests;
			// the parameterless constructor leaves it at zero.
			TestId = testId;
		}
		#endregion
	}

}
