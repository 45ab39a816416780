/*
 * Tone decay test data set bound to TestId.ToneDecay; its only extra member creates curves that
 * share its Dispatcher, and these are not added to the set.
 */
using Common.Data.Aud.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using System.Data;

namespace Common.Data.Aud.ToneDecay
{
    public class ToneDecayDataSet : BaseAudDataSet<ToneDecayCurveData>
    {
        public ToneDecayDataSet() : this(null, null)
        {
        }

        internal ToneDecayDataSet(ISession session, DataRow dataRow) : base(TestId.ToneDecay, session, dataRow)
        {
        }
        
        public ToneDecayCurveData CreateCurve()
        {
            return new ToneDecayCurveData(Dispatcher);
        }
    }
}
