/*
 * Tone decay curve whose points stay ordered by frequency as they are added, with a per-frequency
 * view and a clone that keeps that order.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Data.Aud.Common;
using Newtonsoft.Json;

namespace Common.Data.Aud.ToneDecay
{
    [JsonObject]
    public class ToneDecayCurveData : BaseAudiometryCurveData<ToneDecayDataPoint>
    {
        public ToneDecayCurveData()
        {

        }

        internal ToneDecayCurveData(System.Windows.Threading.Dispatcher dispatcher) : base(dispatcher)
        {
        }

        /// <summary>
        /// The first point for each frequency wins, in the current collection order.
        /// </summary>
        public IEnumerable<ToneDecayDataPoint> GetUniquePoints()
        {
            var unique = new List<ToneDecayDataPoint>();

            foreach (var audiometryDataPoint in this)
            {
                if (!unique.Any((n) => n.Frequency == audiometryDataPoint.Frequency))
                {
                    unique.Add(audiometryDataPoint);
                }
            }

            return unique;
        }

        /// <summary>
        /// Inserts before the first point that has a higher frequency, or the same frequency and no
        /// masking; otherwise it appends. Example: adding a 500 point to [500 masked, 500 unmasked,
        /// 1000] gives [500 masked, new, 500 unmasked, 1000], and a 2000 point goes last. Because
        /// this method is declared with new and does not override, calls made through the base type
        /// skip this ordering.
        /// </summary>
        public new void Add(ToneDecayDataPoint dataPoint)
        {
            var nextPoint = this.FirstOrDefault(n => n.Frequency > dataPoint.Frequency || (n.Frequency == dataPoint.Frequency && !n.IsMasked));

            if (nextPoint == null)
            {
                base.Add(dataPoint);
            }
            else
            {
                Insert(IndexOf(nextPoint), dataPoint);
            }
        }

        /// <summary>
        /// A fresh curve is empty, so points are copied after SetClone whenever the source has any.
        /// Copying goes through Add, so the clone's order follows Add's rule.
        /// </summary>
        public override object Clone()
        {
            var newCurve = new ToneDecayCurveData(this.Dispatcher);
            SetClone(newCurve);

            if(newCurve.Count != this.Count)
                foreach (var point in this)
                {
                    newCurve.Add((ToneDecayDataPoint)point.Clone());
                }

            return newCurve;
        }
    }
}
