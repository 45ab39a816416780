/*
 * Stenger test data set that creates curves on its Dispatcher and reports whether the result is
 * positive.
 */
using System.Data;
using System.Linq;
using Common.Data.Aud.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Aud.Stenger
{
    public class StengerDataSet : BaseAudDataSet<StengerCurveData>
    {
        public StengerDataSet() : this(null, null)
        {
        }

        internal StengerDataSet(ISession session, DataRow dataRow) : base(TestId.Stenger, session, dataRow)
        {
        }

        /// <summary>
        /// Only the first curve is read: with no curve the result is false, and otherwise any
        /// stored point makes it true; the IsPositive values of the points are not checked.
        /// </summary>
        public bool IsStengerPositive()
        {
            var stengerData = this.FirstOrDefault();
            if (stengerData == null)
            {
                return false;
            }

            return stengerData.Any();
        }

        public StengerCurveData CreateCurve()
        {
            return new StengerCurveData(Dispatcher);
        }
    }
}
