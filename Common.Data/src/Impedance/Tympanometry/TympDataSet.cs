/*
 * Groups TympCurveData curves in a CollectionDataSet. Both constructors tag the set with
 * TestId.Tymp, since the public one routes through the internal one, and CreateCurve hands the
 * set's Dispatcher to each new curve.
 */
using System.Data;
using Common.Interfaces.Data;
using Common.Data.Helpers;
using Common.Interfaces.Enums;
using Common.Data.Common;
using System.Windows.Threading;

namespace Common.Data.Impedance.Tympanometry
{
    public class TympDataSet : CollectionDataSet<TympCurveData>
    {

        public TympDataSet( ) : this( null, null )
        {
        }

        internal TympDataSet(
            ISession session, DataRow dataRow )
            : base( session, dataRow )
        {
            // internal constructor for creating from the database
            TestId = TestId.Tymp;
        }

        public TympCurveData CreateCurve()
        {
            return new TympCurveData( Dispatcher );
        }
    }
}
