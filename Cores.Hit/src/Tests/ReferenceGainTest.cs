/*
 * Estimates a reference gain by cycling a level-60 tone through the HFA frequencies and taking the
 * probe RMS once the level regulator settles at each one. After every full pass, the average probe
 * RMS minus 60 becomes Gain. The cycle repeats until Stop, or until auto-stop finds Gain within 3
 * dB of TargetGain.
 */
using System;
using System.Linq;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Cores.Hit.Tests
{
    internal class ReferenceGainTest : BaseHitTest, IReferenceGainTest
    {
        private double? m_gain = null;
        private const int c_RefLevel = 60;
        private int[]    m_freqs;
        private double[] m_gains;
        private double?[] m_levels;
        private int m_index;

        public ReferenceGainTest(HitControl hitControl)
            : base(hitControl)
        {
        }

        protected override void Start(bool autoStop)
        {
            m_freqs = HitControl.HearingAid.HfaFrequencies.ToArray();
            m_gains = new double[m_freqs.Length];
            m_levels = new double?[m_freqs.Length];
            m_index = 0;
            Gain = null;

            HitCore.OnRms -= OnRms;
            HitCore.OnRms += OnRms;
            HitCore.TestSignal.SignalType = SignalType.Tone;
            HitCore.TestSignal.Frequency = m_freqs[0];
            HitCore.Level = 60;
            base.Start(false);
        }

        protected override void Stop(bool saveResult)
        {
            // Results are never saved, whatever saveResult says.
            base.Stop(false);
            HitCore.OnRms -= OnRms;
            m_gains = null;
            m_freqs = null;
        }

        private void OnRms(Earside earside, double refRms, double probeRms)
        {
            if (HitCore.LevelRegulator.IsLevelReached) {
                // The settled signal level is kept per frequency so that later passes start
                // regulation from it. m_gains holds raw probe RMS, not gain.
                m_levels[m_index] = HitCore.TestSignal.Level;
                m_gains[m_index] = probeRms;

                if (m_index == m_freqs.Length - 1) {
                    // For example, probe RMS values of 85, 87 and 89 average 87, which gives a
                    // Gain of 27.
                    Gain = m_gains.Sum() / m_gains.Length - c_RefLevel;
                    if (AutoStop && TargetGain != null && Math.Abs(Gain.Value - TargetGain.Value) <= 3) {
                        Stop();
                        return;
                    }
                }

                m_index = ++m_index % m_freqs.Length;
                HitCore.TestSignal.Frequency = m_freqs[m_index];
                if (m_levels[m_index] != null) {
                    HitCore.TestSignal.Level = m_levels[m_index].Value;
                }

                HitCore.LevelRegulator.Reset();
                HitCore.LevelRegulator.SkipCycle();
            }
        }

        /// <summary>
        /// Skippable when FogHfa already reaches TargetGain.
        /// </summary>
        public bool CanSkip =>
            HitControl.FogHfa != null &&
            TargetGain != null &&
            HitControl.FogHfa >= TargetGain;

        public bool AutoStop { get; set; }

        public double? Gain
        {
            get => m_gain;
            private set => SetProperty(value, ref m_gain);
        }

        /// <summary>
        /// For example, an Ospl90Hfa of 120 gives a target of 43.
        /// </summary>
        public double? TargetGain =>
            HitControl.Ospl90Hfa - 17 - c_RefLevel;
    }
}
