/*
 * Measures a tone's input/output curve at each frequency. The core is first regulated to a
 * calibration level. Regulation is then switched off and the play level is stepped up to a stop
 * level. Each accepted peak reading adds a point and raises the level. After the top level, that
 * frequency's points are stored and the next frequency starts. Stop detaches the handler and
 * clears the frequency list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Cores.Hit.Tests
{
    internal class InputOutputTest : BaseHitTest, IInputOutputTest
    {
        private const int c_CalibrationLevel = 70;
        private const int c_StartLevel = 50;
        /// <summary>
        /// Top of the sweep and the gain reference: output gain is play level minus 90, so a level
        /// of 90 plays at 0 dB.
        /// </summary>
        private const int c_StopLevel = 90;
        /// <summary>
        /// Also the fixed rounding grid used in AddPoint, whatever LevelStep is set to.
        /// </summary>
        private const int c_LevelStep = 5;
        private const double c_toneRmsBandwidth = 1d / 6;

        /// <summary>
        /// Restarted on each level change so that readings wait out the core's total latency.
        /// </summary>
        private readonly Stopwatch m_stopWatch = new Stopwatch();

        private int[] m_freqs;
        private int m_fIndex;
        private int m_playLevel;
        private bool m_measuring;
        private List<ProbePoint> m_points;
        /// <summary>
        /// Holds one point array per finished frequency. Start clears this same list, so a list
        /// taken earlier from ResultData empties too.
        /// </summary>
        private IList<ProbePoint[]> m_result;
        private int m_errorCount;

        public InputOutputTest(HitControl hitControl)
            : base(hitControl)
        {
            LevelStep = c_LevelStep;
            LevelStart = hitControl.HitSettings?.HitTestSettings?.InputOutputStartLevel ?? c_StartLevel;
            UseTrueRms = hitControl.HitSettings?.HitTestSettings?.InputOutputUseTrueRMS == true;
        }

        public IList<int> Frequencies { get; set; }

        public int LevelStep { get; set; }

        public int LevelStart { get; set; }

        public bool UseTrueRms { get; set; }

        public override int Frequency =>
            m_freqs?[m_fIndex] ?? base.Frequency;

        public override double Level =>
            m_playLevel;

        public override double TestProgress =>
            m_freqs != null ? base.TestProgress / m_freqs.Length : 0;

        protected override void Start(bool autoStop)
        {
            m_result?.Clear();

            // Frequencies are taken from the first non-empty source in this order: a list kept
            // from before, Frequencies, the hearing aid's AGC frequencies, and finally 1000 Hz
            // alone.
            if (m_freqs == null || m_freqs.Length == 0) {
                m_freqs = Frequencies?.ToArray();
            }

            if (m_freqs == null || m_freqs.Length == 0) {
                m_freqs = HitControl.HearingAid.AgcFrequencies?.ToArray();
            }

            if (m_freqs == null || m_freqs.Length == 0) {
                m_freqs = new[] { 1000 };
            }

            m_fIndex = 0;

            HitCore.TestSignal.SignalType = SignalType.Tone;
            HitCore.Tolerance = 0.75d;
            HitCore.OnPeakData -= OnNewData;
            HitCore.OnPeakData += OnNewData;
            TestProgress = 0d;
            StartFrequency(Frequency);
            base.Start(false);
        }

        protected override void Stop(bool saveResult)
        {
            base.Stop(saveResult);
            TestProgress = 0d;
            HitCore.OnPeakData -= OnNewData;
            HitCore.Tolerance = null;
            SetSignalGain(0);
            m_stopWatch.Stop();
            m_freqs = null;
            m_progress = null;
            m_points?.Clear();
        }

        private void SetSignalGain(double gain)
        {
            HitCore.TestSignal.SetOutputGain(gain, Earside.Right);
        }

        private void StartFrequency(int frequency)
        {
            if (m_points == null) {
                m_points = new List<ProbePoint>();
            }

            m_points.Clear();

            // Each frequency starts with the regulator bringing the tone to 70 at -20 dB output
            // gain; OnLevelReached then begins the sweep.
            m_playLevel = c_CalibrationLevel;
            HitCore.IsLevelRegulatorDisabled = false;
            HitCore.TestSignal.Frequency = frequency;
            HitCore.Level = c_CalibrationLevel;
            HitCore.Reset(true);
            SetSignalGain(-20);

            m_errorCount = 0;
            m_measuring = false;
        }

        private bool NextFrequency()
        {
            if (m_result == null) {
                m_result = new List<ProbePoint[]>();
            }

            m_result.Add(m_points.ToArray());

            if (++m_fIndex >= m_freqs.Length) {
                Stop(true);
                return false;
            }

            StartFrequency(m_freqs[m_fIndex]);
            return true;
        }

        protected override void OnLevelReached()
        {
            // Regulation is switched off so the play level is set directly; for example, a start
            // level of 50 gives -40 dB gain.
            HitCore.IsLevelRegulatorDisabled = true;

            m_playLevel = LevelStart;
            SetSignalGain(LevelStart - c_StopLevel);
            HitCore.Level = Level;
            m_stopWatch.Restart();
            m_measuring = true;
        }

        private bool NextLevel()
        {
            // Ends the sweep once another step would pass 90. With start 50 and step 5 the levels
            // are 50, 55, ..., 90, which gives nine points.
            if (Level + LevelStep > c_StopLevel) {
                return false;
            }

            m_playLevel += LevelStep;
            SetSignalGain(Level - c_StopLevel);
            HitCore.Level = Level;
            m_stopWatch.Restart();
            return true;
        }

        private void OnNewData(Earside earside, ProbePoint[] points)
        {
            // Readings count only after OnLevelReached has started measuring and the latency since
            // the last level change has passed.
            if (!m_measuring) {
                return;
            }

            if (m_stopWatch.ElapsedMilliseconds < HitCore.TotalLatency) {
                return;
            }

            if (!AddPoint(points)) {
                return;
            }

            if (NeedLiveData) {
                ProcessLiveData(m_points.ToArray());
            }

            if (!NextLevel()) {
                NextFrequency();
            }
        }

        private bool AddPoint(ProbePoint[] points)
        {
            Calc.RmsBandwidth(points, out var rmsRef, out var rmsProbe, Frequency,
                c_toneRmsBandwidth);

            // A reference RMS that is not above the previous point's input means the new level has
            // not arrived. The reading is rejected and the wait restarts. More than 5000 ms' worth
            // of consecutive failures stops the test without saving; with a latency of 250 it
            // aborts on the 21st failure.
            if (m_points.Count != 0) {
                if (m_points.Last().Input >= rmsRef) {
                    TestState = HitTestState.Error;
                    m_stopWatch.Restart();
                    if (++m_errorCount > 5000d / HitCore.TotalLatency) {
                        // abort test
                        Stop(false);
                    }

                    return false;
                }
            }

            m_errorCount = 0;
            TestState = HitTestState.Measuring;

            if (UseTrueRms) {
                m_points.Add(new ProbePoint(Frequency, rmsRef, rmsProbe));
            } else {
                // Without true RMS, the input is snapped to the nearest multiple of 5 and the
                // measured gain is kept: reference 52.4 and probe 80.4 give input 50 and output
                // 78.
                var x = Math.Round(rmsRef / c_LevelStep, MidpointRounding.AwayFromZero) * c_LevelStep;
                m_points.Add(new ProbePoint(Frequency, x, x + (rmsProbe - rmsRef)));
            }

            return true;
        }

        protected override bool ProcessResult()
        {
            // Only checks that the list exists. It is created at the first finished frequency, and
            // Start only clears it, never removes it.
            return m_result != null;
        }

        public IList<ProbePoint[]> ResultData => m_result;

        public void Dispose()
        {
            m_freqs = null;
        }
    }
}
