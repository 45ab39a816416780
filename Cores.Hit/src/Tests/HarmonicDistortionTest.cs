/*
 * Measures total harmonic distortion one tone at a time. Start picks the frequencies (Frequencies,
 * else halved HfA frequencies, else 500, 800 and 1600), then StartFrequency lets the level
 * regulator bring each tone to its level. OnLevelReached freezes the regulator and starts a timer.
 * OnStableData then waits over 2 s, has CalcThd add that frequency's harmonic levels and THD to
 * the result list, and calls NextFrequency, which advances or lets Stop(true) end the test.
 */
using Common.Data.Helpers.Calc;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Cores.Hit.Tests
{
    /// <summary>
    /// HDx Harmonic Distortion test
    /// </summary>
    class HarmonicDistortionTest : BaseHitTest, IHarmonicDistortionTest, IDisposable
    {
        private int[] m_freqs;
        private int m_fIndex;
        private bool m_measuring;
        private Stopwatch m_timer;
        private IList<IHarmonicDistortionResult> m_result;

        /// <summary>
        /// Number of harmonics above the fundamental; the default of 3 covers the 2nd to 4th
        /// harmonics, and CalcThd uses at least 1.
        /// </summary>
        public int HarmonicNumber { get; set; } = 3;

        public HarmonicDistortionTest(HitControl hitControl) : base(hitControl)
        {
        }

        public IList<int> Frequencies { get; set; } = null;

        /// <summary>
        /// Falls back to the base frequency while no frequency list is set.
        /// </summary>
        public override int Frequency => m_freqs?[m_fIndex] ?? base.Frequency;
        public override double Level => GetTestLevel();

        private double GetTestLevel()
        {
            // For 500, 800 and 1600 the levels are 70, 70 and then 65, since the third tone is not
            // below 1600.
            if (m_fIndex < 2 && m_freqs.Length > 2)
            {
                return 70;
            }
            if (Frequency < 1600)
            {
                return 70;
            }
            return 65;
        }

        protected override void Start(bool autoStop)
        {
            if (m_freqs == null || m_freqs.Length == 0)
            {
                m_freqs = Frequencies?.ToArray();
            }
            if (m_freqs == null || m_freqs.Length == 0)
            {
                // Start with lower frequencies.
                m_freqs = HitControl.HearingAid.HfaFrequencies?.Select(f => f = f / 2).ToArray();
                // HfA frequencies are halved, so 1000, 1600 and 2500 become 500, 800 and 1250.
                // When there are more than two and the aid is not special, the third is then
                // replaced by 1600.
                if (m_freqs?.Length > 2 && !((HitHearingAid)HitControl.HearingAid).IsSpecial)// không theo tiêu chuẩn th́ giảm đi 1 quăng cách.
                    m_freqs[2] = 1600;
            }
            if (m_freqs == null || m_freqs.Length == 0)
            {
                m_freqs = new int[] { 500, 800, 1600 };
            }
            m_fIndex = 0;
            // Results from an earlier run are cleared here rather than in Stop, so ResultThd stays
            // readable after the test ends.
            m_result?.Clear();
            HitCore.OctaveBands = 48;
            HitCore.TestSignal.SignalType = SignalType.Tone;
            HitCore.FftControl.AddFilter(FilterType.OneThird,
                60, 0);
            // Removing before adding keeps a single OnStableData subscription across restarts.
            HitCore.OnStableData -= OnStableData;
            HitCore.OnStableData += OnStableData;
            TestProgress = 0;
            m_timer = new Stopwatch();

            // The first tone is configured before the base start so the regulator begins at the
            // right frequency and level.
            StartFrequency(Frequency);
            base.Start(false);
        }
        protected override void Stop(bool saveResult)
        {
            base.Stop(saveResult);
            TestProgress = 0;
            HitCore.OnStableData -= OnStableData;
            m_freqs = null;
            m_timer?.Stop();
            m_timer = null;
            m_progress = null;
        }

        private void StartFrequency(int frequency)
        {
            // Reverses the regulator freeze from OnLevelReached, and m_measuring stays false until
            // the new level is reached, so stable data for the previous tone is ignored.
            HitCore.IsLevelRegulatorDisabled = null;
            HitCore.LevelRegulator.Mode = Common.Interfaces.Core.RemHit.LevelRegulatorMode.MenuSwitch;
            HitCore.TestSignal.Frequency = frequency;
            HitCore.Level = Level;
            HitCore.Reset(true);
            m_measuring = false;
        }

        private bool NextFrequency()
        {
            // Progress grows by one share per frequency and is set to 1 when the list is
            // exhausted; false tells the caller to stop.
            if (++m_fIndex >= m_freqs.Length)
            {
                TestProgress = 1;
                return false;
            }

            StartFrequency(m_freqs[m_fIndex]);
            TestProgress += 1.0 / m_freqs.Length;

            return true;
        }
        protected override void OnLevelReached()
        {
            HitCore.IsLevelRegulatorDisabled = true;
            m_timer.Restart();
            m_measuring = true;
        }
        private void OnStableData(Earside earside, ProbePoint[] points)
        {
            // Data is used only after more than 2000 ms at the reached level.
            if (m_measuring && m_timer.ElapsedMilliseconds > 2000)
            {
                CalcThd(points);
                if (!NextFrequency())
                {
                    Stop(true);
                }
            }
        }

        private double GetThd(IList<ProbePoint> points, Func<ProbePoint, double> getValue)
        {
            var thd = 0.0;
            for (var i = 1; i < points.Count; ++i)
            {
                var h = Calc.Db2Amp(getValue(points[i]));
                thd += h * h;
            }
            // THD in percent is the root-sum-square of the harmonic amplitudes over the
            // fundamental: harmonics of 30 and 40 against 1000 give √2500 / 1000 × 100 = 5.
            thd = 100.0 * Math.Sqrt(thd) / Calc.Db2Amp(getValue(points[0]));
            return thd;
        }

        private void CalcThd(ProbePoint[] points)
        {
            if (m_result == null)
            {
                m_result = new List<IHarmonicDistortionResult>();
            }
            var f = Frequency;
            var n = Math.Max(HarmonicNumber, 1);

            var point = new ProbePoint[n + 1];
            double thd;

            for (var i = 0; i < n + 1; ++i)
            {
                var fh = f * (i + 1);
                // Harmonics above the highest measured frequency are skipped, and so are all
                // higher ones.
                if (fh > points[points.Length - 1].Frequency)
                {
                    break;
                }
                Calc.RmsBandwidth(points, out var rms, out var rmsRef, fh, 0.041666666666666664);
                point[i] = new ProbePoint(fh, rms, rmsRef);
            }

            // Each harmonic's output amplitude is reduced by the share already in the input: an
            // input ratio of 0.01 and an output ratio of 0.05 with a fundamental output of 1000
            // leave (0.05 − 0.01) × 1000 = 40.
            for (var i = 1; i < point.Length; i++)
            {
                var refOutput = Calc.Db2Amp(point[i].Input) / Calc.Db2Amp(point[0].Input);
                var refInput = (Calc.Db2Amp(point[i].Output) / Calc.Db2Amp(point[0].Output) - refOutput) * Calc.Db2Amp(point[0].Output);
                point[i].Output = Calc.Amp2Db(refInput);
            }
            thd = GetThd(point, p => p.Output);

            m_result.Add(new HarmonicDistortionResult()
            {
                Frequency = f,
                Level = Level,
                Thd = thd,
                Points = point
            });
        }

        protected override bool ProcessResult()
        {
            return m_result != null;
        }

        #region IHarmonicDistortionTest Members

        public IList<IHarmonicDistortionResult> ResultThd => m_result;
        #endregion

        /// <summary>
        /// One entry per measured frequency, holding its level, THD percentage and the fundamental
        /// and harmonic points.
        /// </summary>
        internal class HarmonicDistortionResult : IHarmonicDistortionResult
        {
            public int Frequency { get; internal set; }
            public double Level { get; internal set; }
            public double Thd { get; internal set; }
            public IList<ProbePoint> Points { get; internal set; }
        }

        /// <summary>
        /// Releases the frequency list and timer; the result list stays available.
        /// </summary>
        public void Dispose()
        {
            m_freqs = null;
            m_timer?.Stop();
            m_timer = null;
        }
    }
}
