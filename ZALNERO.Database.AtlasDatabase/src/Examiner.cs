/*
 * Wraps an examiner row from the Atlas data service as an IExaminer. Each property reads the
 * wrapped row every time it is accessed, so later changes to that row show through.
 */
using System;
using SELDAVEX.Common.DatabaseInterface;

using ExaminerTable = ZALNERO.Atlas.Adapter.DataService.Examiner;

namespace ZALNERO.Database.AtlasDatabase
{
    /// <summary>
    /// Examiner model over an examiner row.
    /// </summary>
    public class Examiner : EternalMarshalByRefObject, IExaminer
    {
        private readonly ExaminerTable examiner;

        public Examiner(ExaminerTable examiner)
        {
            this.examiner = examiner;
        }

        public string Name => examiner.Name;

        /// <summary>
        /// A row with no unique id gives Guid.Empty rather than null.
        /// </summary>
        public Guid UniqueId => examiner.UniqueId ?? Guid.Empty;
    }
}
