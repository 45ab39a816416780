/*
 * Holds QuickSin test points as a collection data set bound to a session and data row, and reports
 * the earliest calibration date found in the points' transducer data.
 */
using Common.Data.Aud.Speech;
using Common.Data.Aud.Speech.SpeechRecognition;
using Common.Data.Aud.WordRecognition;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Linq;

namespace Common.Data.Aud.QuickSin
{
    public class QuickSinDataSet : CollectionDataSet<QuickSinDataPoint>
    {
        /// <summary>
        /// Passes null for both session and data row to the internal constructor.
        /// </summary>
        public QuickSinDataSet() : this(null, null)
        {
        }

        /// <summary>
        /// Fixes the test identity to QuickSin and hands session and row to the base unchanged.
        /// </summary>
        internal QuickSinDataSet(ISession session, DataRow dataRow) : base(TestId.QuickSin, session, dataRow)
        {
        }

        /// <summary>
        /// The earliest calibration date among points that have one; null if no point carries a
        /// date.
        /// </summary>
        [JsonIgnore]
        public override DateTime? CalibrationDate => this.Where(n => n?.TransducerData?.CalibrationDate != null)?.OrderBy(n => n?.TransducerData?.CalibrationDate)?.FirstOrDefault()?.TransducerData?.CalibrationDate;
    }
}
