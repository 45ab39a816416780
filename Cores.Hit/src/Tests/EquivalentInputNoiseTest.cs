/*
 * Measures equivalent input noise in two phases. First, OnRms steps a level-50 tone through each
 * HfA frequency, adding the probe-minus-reference RMS gain each time the level regulator reports
 * the level reached, and then averages those gains. Next it fixes the gain, stops the signal, sets
 * measurement time 3 and hands over to OnData. OnData subtracts the mean gain from the probe input
 * RMS over 200–5000 Hz and stops the test. Start must run first, because it fills the frequency
 * list that both handlers index.
 */
using Common.Data.Helpers.Calc;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using System;
using System.Linq;

namespace Cores.Hit.Tests
{
    /// <summary>
    /// Measure level of HfA then do stable analysis to get EIN.
    /// </summary>
    class EquivalentInputNoiseTest : FrequencyTest, IEquivalentInputNoiseTest
    {
        private const int c_RefLevel = 50;

        public EquivalentInputNoiseTest(HitControl hitControl)
            : base(hitControl)
        {
        }
        /// <summary>
        /// Running sum of per-frequency gain during the tone phase; it becomes the mean once every
        /// frequency is done.
        /// </summary>
        private double m_hfa50;
        private int[] m_freqs;
        private int m_index;
        private double? m_eqNoise;

        protected override void Start(bool autoStop)
        {
            m_freqs = HitControl.HearingAid.HfaFrequencies.ToArray();
            m_index = 0;
            m_hfa50 = 0;
            m_eqNoise = null;
            // OnRms is removed before being added so a restarted test gets one call per event, and
            // OnData stays detached until the tone phase ends.
            HitCore.OnResultData -= OnData;
            HitCore.OnRms -= OnRms;
            HitCore.OnRms += OnRms;
            HitCore.TestSignal.SignalType = Common.Interfaces.Enums.SignalType.Tone;
            HitCore.TestSignal.Frequency = m_freqs[0];
            HitCore.Level = c_RefLevel;
            HitCore.MeasurementTime = 1;
            HitCore.FftControl.AddFilter(Common.Interfaces.Core.RemHit.FilterType.OneThird,
                125, 0);
            TestProgress = 0;
            base.Start(false);
        }
        protected override void Stop(bool saveResult)
        {
            base.Stop(saveResult);
            HitCore.OnRms -= OnRms;
            HitCore.OnResultData -= OnData;
            HitCore.ProbeGainControlMode = null;
            HitCore.MeasurementTime = null;
            TestProgress = 0;
            m_freqs = null;
        }

        private void OnRms(Earside earside, double refRms, double probeRms)
        {
            if (HitCore.LevelRegulator.IsLevelReached)
            {
                // Gains of 30, 32 and 34 sum to 96 here and are divided by 3 below to give 32.
                m_hfa50 = m_hfa50 + probeRms - refRms;
                ++m_index;
                // The tone phase fills progress up to 0.75; with 4 frequencies the second step
                // gives 2 / 4 × 0.75 = 0.375, and OnData sets 1.
                TestProgress = (double)m_index / m_freqs.Length * 0.75;
                if (m_index >= m_freqs.Length)
                {
                    // Detached first so later RMS events cannot alter the averaged gain.
                    HitCore.OnRms -= OnRms;

                    // m_index equals the frequency count at this point, so this turns the sum into
                    // the mean gain.
                    m_hfa50 = m_hfa50 / m_index;
                    HitCore.LevelRegulator.Mode = Common.Interfaces.Core.RemHit.LevelRegulatorMode.FixedGain;
                    HitCore.IsLevelRegulatorDisabled = true;
                    HitCore.TestSignal.IsPlaying = false;
                    HitCore.TestSignal.OutputType = Common.Interfaces.Enums.OutputType.Undefined;
                    HitCore.ProbeGainControlMode = GainControlMode.Free;
                    HitCore.MeasurementTime = 3;
                    HitCore.Reset(true);
                    HitCore.OnResultData += OnData;
                    return;
                }
                HitCore.TestSignal.Frequency = m_freqs[m_index];
                HitCore.Reset(true);
            }
        }

        /// <summary>
        /// Stays null until OnData runs; ProcessResult uses the same field to decide success.
        /// </summary>
        public double? ResultEin => m_eqNoise;

        public double? ResultHfa50 => m_hfa50;

        protected override bool ProcessResult()
        {
            return m_eqNoise != null;
        }

        private void OnData(Earside earside, ProbePoint[] points)
        {
            TestProgress = 1;
            // The mean gain is removed to refer the noise to the input: a probe input RMS of 60
            // with a mean gain of 32 gives an EIN of 28.
            m_eqNoise = Calc.RmsRange(points, ProbePoint.Type.ProbeInput, 200, 5000) - m_hfa50;
            // Calc HfA as normal
            ResultHfa = CalcHfa(points, ProbePoint.Type.ProbeInput);
            Stop(true);
        }
    }
}
