using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.Hit.Tests;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Cores.Hit.Tests
{
    /// <summary>
    /// Attack and release times of an AGC aid (ANSI S3.22): at each frequency the tone is regulated
    /// to 90 dB SPL at 0 dB output gain; then the regulator holds the signal and the input steps by
    /// the output gain alone: down to 55 dB to settle, up to 90 dB (attack) and down to 55 dB again
    /// (release). The probe level stream is recorded around each step; the attack (release) time runs
    /// from the step until the output stays within 3 (4) dB of its final level.
    /// </summary>
    internal class AttackReleaseTest : BaseHitTest, IAttackReleaseTest
    {
        private const double c_HighLevel = 90;
        private const double c_LowLevel = 55;
        private const double c_AttackTolerance = 3;
        private const double c_ReleaseTolerance = 4;
        private const int c_DefaultFrequency = 2000;

        /// <summary>Time [ms] at the low level before the attack step.</summary>
        private const int c_SettleTime = 2000;

        /// <summary>Time [ms] recorded before each step.</summary>
        private const int c_PreDelay = 200;

        /// <summary>Time [ms] recorded after the attack step.</summary>
        private const int c_AttackWindow = 2000;

        /// <summary>Time [ms] recorded after the release step.</summary>
        private const int c_ReleaseWindow = 5000;

        private enum Phase { Regulating, Settling, PreAttack, Attack, PreRelease, Release }

        private readonly List<AttackReleasePoint> m_points = new List<AttackReleasePoint>();
        private int[] m_freqs;
        private int m_fIndex;
        private Phase m_phase;
        private int? m_settleStart;
        private int m_curveStart;
        private int m_stepTime;
        private AttackReleaseResult m_current;
        private IList<IAttackReleaseResult> m_result;

        public AttackReleaseTest(HitControl hitControl)
            : base(hitControl)
        {
        }

        public IList<int> Frequencies { get; set; }

        public IList<IAttackReleaseResult> ResultAttackRelease => m_result;

        /// <summary>
        /// Frequencies come from Frequencies, else the aid's AGC frequencies, else 2000 Hz.
        /// </summary>
        protected override void Start(bool autoStop)
        {
            m_freqs = Frequencies?.ToArray();
            if (m_freqs == null || m_freqs.Length == 0)
                m_freqs = HitControl.HearingAid.AgcFrequencies?.ToArray();
            if (m_freqs == null || m_freqs.Length == 0)
                m_freqs = new[] { c_DefaultFrequency };

            m_fIndex = 0;
            m_result = new List<IAttackReleaseResult>();
            HitCore.TestSignal.SignalType = SignalType.Tone;
            // The core takes the level stream only when someone listens before it starts.
            HitCore.OnRmsStreamData -= OnRmsStreamData;
            HitCore.OnRmsStreamData += OnRmsStreamData;
            TestProgress = 0;
            StartFrequency(m_freqs[0]);
            base.Start(false);
        }

        protected override void Stop(bool saveResult)
        {
            base.Stop(saveResult);
            HitCore.OnRmsStreamData -= OnRmsStreamData;
            SetSignalGain(0);
            m_freqs = null;
            m_progress = null;
        }

        protected override bool ProcessResult()
        {
            return m_result?.Count > 0;
        }

        private void SetSignalGain(double gain)
        {
            HitCore.TestSignal.SetOutputGain(gain, Earside.Right);
        }

        private void StartFrequency(int frequency)
        {
            m_phase = Phase.Regulating;
            m_current = new AttackReleaseResult { Frequency = frequency };
            HitCore.IsLevelRegulatorDisabled = false;
            HitCore.TestSignal.Frequency = frequency;
            SetSignalGain(0);
            HitCore.Level = c_HighLevel;
            HitCore.Reset(true);
        }

        /// <summary>
        /// The signal now gives 90 dB at 0 dB output gain: the regulator is held and the input goes
        /// down to 55 dB to settle.
        /// </summary>
        protected override void OnLevelReached()
        {
            HitCore.IsLevelRegulatorDisabled = true;
            SetSignalGain(c_LowLevel - c_HighLevel);
            m_settleStart = null;
            m_phase = Phase.Settling;
        }

        private void OnRmsStreamData(Earside earside, StreamRmsPoint[] points)
        {
            foreach (var point in points)
            {
                if (m_freqs == null || !Process(point))
                    return;
            }
        }

        /// <summary>
        /// One point of the level stream [ms, dB]; false once the frequency is done.
        /// </summary>
        private bool Process(StreamRmsPoint point)
        {
            var time = point.Time;
            switch (m_phase)
            {
                case Phase.Settling:
                    m_settleStart ??= time;
                    if (time - m_settleStart.Value >= c_SettleTime)
                        StartCurve(time, Phase.PreAttack);
                    break;

                case Phase.PreAttack:
                case Phase.PreRelease:
                    Record(point);
                    if (time - m_curveStart >= c_PreDelay)
                    {
                        var attack = m_phase == Phase.PreAttack;
                        SetSignalGain(attack ? 0 : c_LowLevel - c_HighLevel);
                        // The step reaches the measured output after the latency of the signal path.
                        m_stepTime = time + (int)Math.Round(HitCore.TotalLatency);
                        m_phase = attack ? Phase.Attack : Phase.Release;
                    }
                    break;

                case Phase.Attack:
                    Record(point);
                    if (time - m_stepTime >= c_AttackWindow)
                    {
                        SetResult((AttackReleaseResultData)m_current.Attack, c_AttackTolerance);
                        StartCurve(time, Phase.PreRelease);
                    }
                    break;

                case Phase.Release:
                    Record(point);
                    if (time - m_stepTime >= c_ReleaseWindow)
                    {
                        SetResult((AttackReleaseResultData)m_current.Release, c_ReleaseTolerance);
                        m_result.Add(m_current);
                        NextFrequency();
                        return false;
                    }
                    break;
            }
            return true;
        }

        private void StartCurve(int time, Phase phase)
        {
            m_points.Clear();
            m_curveStart = time;
            m_phase = phase;
        }

        private void Record(StreamRmsPoint point)
        {
            m_points.Add(new AttackReleasePoint(point.Time - m_curveStart, point.ProbeRms));
        }

        /// <summary>
        /// Times are taken from the start of the curve; the step sits at StartTime. The final level is
        /// the mean of the last tenth of the curve; the measured time runs from the step to the first
        /// point after which the output stays within the tolerance of it (null when it never does).
        /// </summary>
        private void SetResult(AttackReleaseResultData data, double tolerance)
        {
            double start = m_stepTime - m_curveStart;
            var after = m_points.Where(p => p.Time >= start).ToList();
            data.Points = m_points.ToArray();
            data.StartTime = start;
            data.Time = null;
            if (after.Count == 0)
                return;

            var tail = after.Skip(after.Count - Math.Max(1, after.Count / 10)).ToList();
            var final = tail.Average(p => p.Output);
            var lastOutside = after.FindLastIndex(p => Math.Abs(p.Output - final) > tolerance);
            if (lastOutside < after.Count - 1)
                data.Time = lastOutside < 0 ? 0 : after[lastOutside + 1].Time - start;
        }

        private void NextFrequency()
        {
            TestProgress = (double)(m_fIndex + 1) / m_freqs.Length;
            if (++m_fIndex >= m_freqs.Length)
                Stop(true);
            else
                StartFrequency(m_freqs[m_fIndex]);
        }
    }
}
