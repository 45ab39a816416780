/*
 * Stenger curve that holds StengerDataPoint items, offers a per-frequency view and defines its own
 * cloning.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Data.Aud.Common;
using Newtonsoft.Json;

namespace Common.Data.Aud.Stenger
{
    [JsonObject]
    public class StengerCurveData : BaseAudiometryCurveData<StengerDataPoint>
    {
        public StengerCurveData()
        {
        }

        internal StengerCurveData(System.Windows.Threading.Dispatcher dispatcher) : base(dispatcher)
        {
        }
        /// <summary>
        /// Keeps the first point seen for each frequency, in collection order, and drops later
        /// duplicates; for example, 1000, 2000, 1000 yields the first 1000 and the 2000.
        /// </summary>
        public IEnumerable<StengerDataPoint> GetUniquePoints()
        {
            var unique = new List<StengerDataPoint>();

            foreach (var point in this)
            {
                if (!unique.Any((n) => n.Frequency == point.Frequency))
                {
                    unique.Add(point);
                }
            }
            return unique;
        }

        public override object Clone()
        {
            var newCurve = new StengerCurveData(this.Dispatcher);
            SetClone(newCurve);

            // Points are copied only when the counts differ, so a clone that SetClone has already
            // filled is not doubled.
            if (newCurve.Count != this.Count)
            {
                foreach (var point in this)
                {
                    newCurve.Add((StengerDataPoint)point.Clone());
                }
            }

            return newCurve;
        }
    }
}
