using System.Data;
using System.Diagnostics.CodeAnalysis;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
namespace Common.Data.Impedance.Reflex
{
	/// <summary>
	/// Represents results of reflex test in spectrum mode.
	/// </summary>
	[SuppressMessage ("ReSharper", "CommentTypo")]
	public class ReflexDataSet : CollectionDataSet<ReflexDataLine>
	{
		#region Ctors

		/// <summary>
		/// Creates an instance of the reflex data set
		/// </summary>
		/// <remarks>
		/// This ctor public ONLY to work with automated serialization.
		/// Use other constructor - it will remember the program version build time.
		/// </remarks>
		public ReflexDataSet() : this (null, null) { }

		/// <summary>
		/// Creates an instance of the reflex data using DataRow
		/// </summary>
		internal ReflexDataSet (ISession session, DataRow dataRow) : base (session, dataRow) {
			// Every data set built through this constructor is tagged as a reflex test, including
			// the parameterless one.
			TestId = TestId.Reflex;
		}

		#endregion

		#region Loading & Deleting

		/// <summary>
		/// Loads the data from specified row into the protected members of the object
		/// </summary>
		protected override bool LoadData (DataRow dataRow)
		{
			// No reflex-specific columns are read; only the base loading applies.
			return base.LoadData (dataRow);
		}

		#endregion 
		/// <summary>
		/// The line gets the set's dispatcher but is not added to the set; the caller must add it.
		/// </summary>
		public ReflexDataLine CreateDataLine()
		{
			return new ReflexDataLine (Dispatcher); 
		}
	}

}
