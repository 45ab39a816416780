/*
 * Reports a frequency response together with the band over which the gain comes within 20 of the
 * output HfA. GetResult reads the measured points, derives the lower and upper limits from them,
 * and sets ResultHfa to the output HfA plus the test level.
 */
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using System;

namespace Cores.Hit.Tests
{
    /// <summary>
    /// Like a frequency recorder but get lower limit auto
    /// </summary>
    class FrequencyResponseTest : FrequencyTest, IFrequencyResponseTest
    {
        /// <summary>
        /// The band edges are where gain reaches output HfA minus this offset, so an HfA of 40 puts
        /// the threshold at 20.
        /// </summary>
        private const double c_HfaOffset = 20;

        public FrequencyResponseTest(HitControl hitControl)
            : base(hitControl)
        {
        }

        private void DetectFrequencyRange(ProbePoint[] points, out int? minFreq, out int? maxFreq)
        {
            minFreq = null;
            maxFreq = null;
            var testLevel = CalcHfa(points, ProbePoint.Type.Output);
            // With no HfA value, both limits stay null.
            if (testLevel == null)
            {
                return;
            }
            testLevel -= c_HfaOffset;

            // get lower freq
            int i;
            // Scans upward for the first point at or above the threshold. If the scan reaches the
            // last index, minFreq falls back to the first point's frequency.
            for (i = 0; i < points.Length && points[i].Gain - testLevel < 0 && i < points.Length - 1; i++) ;
            minFreq = i == points.Length - 1 ? points[0].Frequency : points[i].Frequency;

            // get upper freq
            for (i = points.Length - 1; i >= 0 && points[i].Gain - testLevel < 0 && i > 0; i--) ;
            // This is the mirrored downward scan; if it reaches index 0, maxFreq falls back to the
            // highest measured frequency.
            maxFreq = i == 0 ? points[points.Length - 1].Frequency : points[i].Frequency;
        }
        protected override bool ProcessResult()
        {
            return ResultData != null;
        }
        public ProbePoint[] GetResult(out int? minFrequerncy, out int? maxFrequency)
        {
            var result = ResultData;
            DetectFrequencyRange(result, out minFrequerncy, out maxFrequency);
            // Output HfA is relative to the test level, so Level is added back to give an absolute
            // value.
            ResultHfa = CalcHfa(result, ProbePoint.Type.Output) + Level;
            return result;
        }
    }
}
