/*
 * Ties SISI curves to a data set registered under TestId.Sisi; CreateCurve builds a curve that
 * shares the set's dispatcher and has the given ear side, but does not add it to the set.
 */
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using System.Data;

namespace Common.Data.Aud.Sisi
{
    public class SisiDataSet : BaseAudDataSet<SisiCurveData>
    {
        public SisiDataSet() : this(null, null)
        {
        }

        internal SisiDataSet(ISession session, DataRow dataRow) : base(TestId.Sisi, session, dataRow)
        {
        }

        public SisiCurveData CreateCurve(Earside earside)
        {
            return new SisiCurveData(Dispatcher) { Earside = earside };
        }
    }
}
