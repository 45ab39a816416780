/*
 * Steps a test tone across a list of frequencies taken from incoming probe-point batches,
 * recording one output point per frequency. It works either as a measuring sweep or as a
 * calibration pass that regulates the tone to a fixed target level. Start or StartCalibration
 * resets the state, and Process is then called once per batch. The first Process call builds the
 * frequency list. The played frequency then advances while the read frequency lags behind it by
 * the system latency, so each recorded point belongs to an earlier tone. Stop clears the
 * OctaveBands, MaxFrequency and ProbeGainControlMode overrides this class writes into HitCore and
 * restores the regulator tolerance.
 */
namespace Cores.Hit
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common.Data.Helpers.Calc;
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Core.RemHit;
    using Common.Interfaces.Enums;

    internal class SweepControl
    {
        #region Constructors
        /// <summary>
        /// Only stores the core; the frequency range and band count keep their field defaults of
        /// 125, 8000 and 24.
        /// </summary>
        public SweepControl(HitCore hitCore)
        {
            m_hitCore = hitCore;
        }

        /// <summary>
        /// A null calibration means no per-frequency correction, because CalGain then returns 0.
        /// </summary>
        public SweepControl(HitCore hitCore, int minFrequency, int maxFrequency, List<GainPoint> calibration = null)
            : this(hitCore)
        {
            m_minFrequency = minFrequency;
            m_maxFrequency = maxFrequency;
            Calibration = calibration;
        }
        #endregion
        #region Properties
        private ILevelRegulator LevelRegulator => m_hitCore.LevelRegulator;

        public OutputModes OutputMode { get; set; }

        public int MinFrequency
        {
            // While calibrating, the lower bound is forced to 125 whatever was set, so calibration
            // covers the low end even when a sweep starts higher.
            get => m_calibrating ? 125 : m_minFrequency;
            set
            {
                if (m_minFrequency == value)
                    return;

                m_minFrequency = value;
                // Drops the frequency list built from probe points; StartProcess builds a new one
                // from the next batch once the play index is negative.
                m_frequencies = null;
            }
        }

        public int MaxFrequency
        {
            get => m_maxFrequency;
            set
            {
                if (m_maxFrequency == value)
                    return;

                m_maxFrequency = value;
                m_frequencies = null;
            }
        }

        public int OctaveBands
        {
            get => m_octaveBands;
            set
            {
                if (m_octaveBands == value)
                    return;

                m_octaveBands = value;
                m_frequencies?.Clear();
            }
        }

        double Latency => m_hitCore.TotalLatency;

        ITestSignal TestSignal => m_hitCore.TestSignal;

        double MaxCalGain => m_maxCalGain;

        /// <summary>
        /// Returns the gain of the first calibration point at or above the play frequency. With
        /// points 500→2 and 1000→-1, a 700 tone gets -1. Above the last point, or with no
        /// calibration or while calibrating, it is 0.
        /// </summary>
        double CalGain
        {
            get
            {
                if (Calibration == null || m_calibrating)
                    return 0;

                for (var f = 0; f < Calibration.Count; f++)
                    if (Calibration[f].Frequency >= PlayFrequency)
                        return Calibration[f].Gain;

                return 0;
            }
        }

        public List<GainPoint> Calibration { get; set; }
        /// <summary>
        /// Fraction of frequencies already read past the first index; e.g. first index 3, read
        /// index 13, 40 frequencies gives 0.25. The Max clamps the -1 start indices to 0.
        /// </summary>
        public double Progress => m_state != State.Sweep ? 0 : Math.Max(0, (double)(m_readIndex - m_firstIndex) / Calc.NumberOfFrequencies(MinFrequency, MaxFrequency, OctaveBands));

        /// <summary>
        /// False when TestSignal is null, since the null-conditional comparison then fails; manual
        /// output keeps the gain and reference untouched.
        /// </summary>
        bool IsFixedGain => TestSignal?.OutputType == OutputType.Manual;

        bool IsFixedReference => TestSignal?.OutputType == OutputType.Manual;
        #endregion
        #region Properties / Methods

        private void SetSignalGain(double gain)
        {
            if (!IsFixedGain && TestSignal != null)
                TestSignal.InputGain = gain;
        }

        public bool IsCalibratingSweep => m_calibrating;

        /// <summary>
        /// A precalibrated start goes straight to Sweep, or to Wait for manual gain; otherwise it
        /// begins in Calibrate. MaxFrequency is lowered to the last calibration frequency so no
        /// tone plays beyond the calibrated range.
        /// </summary>
        public void Start(bool precalibrated = false)
        {
            m_calibrating = false;
            // Signal gain is later set to CalGain minus this maximum, so it is at most 0; with a
            // maximum of 6 and a point gain of 2 the tone runs at -4.
            m_maxCalGain = (Calibration != null && Calibration.Count > 0) ? Calibration.Max(p => p.Gain) : 0;
            m_state = precalibrated ? IsFixedGain ? State.Wait : State.Sweep : State.Calibrate;
            if (!m_calibrating && Calibration?.Any() == true)
            {
                var calLast = Calibration.Last();
                if (calLast.Frequency < MaxFrequency)
                {
                    calLast = Calibration.Last();
                    MaxFrequency = calLast.Frequency;
                }
            }
            // Negative indices make the next Process call run StartProcess.
            m_playIndex = m_readIndex = m_firstIndex = -1;
            m_hitCore.OctaveBands = OctaveBands;
            // Kept so PlayNextFrequency can scale from it and Stop can restore it.
            m_defaultTolerance = LevelRegulator.Tolerance;
            TestSignal.SetSpeakerCalibration(null);
            TestSignal.Frequency = PlayFrequency;
            SetSignalGain(-MaxCalGain + (precalibrated ? CalGain : 0));

            if (m_points == null)
                m_points = new List<ProbePoint>();
            else
                m_points.Clear();
        }

        /// <summary>
        /// Discards any earlier calibration, fixes the core at 24 bands and regulates the tone
        /// toward level 80 while gains per frequency are collected.
        /// </summary>
        public void StartCalibration()
        {
            m_calibrating = true;
            Calibration = null;
            m_maxCalGain = 0;
            m_state = State.Calibrate;
            m_playIndex = m_readIndex = m_firstIndex = -1;
            m_hitCore.MaxFrequency = m_maxFrequency;
            m_hitCore.OctaveBands = 24;
            m_defaultTolerance = LevelRegulator.Tolerance;
            LevelRegulator.Mode = LevelRegulatorMode.Regulate;
            LevelRegulator.TargetLevel = c_CalibrationLevel;
            TestSignal.SetSpeakerCalibration(null);
            TestSignal.Frequency = PlayFrequency;
            SetSignalGain(0);
            if (m_points == null)
                m_points = new List<ProbePoint>();
            else
                m_points.Clear();
        }

        /// <summary>
        /// Returns early when already stopped, so repeated calls are harmless; the null assignments
        /// hand the core's settings back to its own values.
        /// </summary>
        public void Stop()
        {
            if (m_state == State.Undefined)
                return;

            m_state = State.Undefined;
            m_playIndex = m_readIndex = m_firstIndex = -1;
            m_calibrating = false;
            m_hitCore.OctaveBands = null;
            m_hitCore.MaxFrequency = null;
            m_hitCore.ProbeGainControlMode = null;
            SetSignalGain(0);
            LevelRegulator.Tolerance = m_defaultTolerance;
            m_points?.Clear();
        }
        public bool IsStarted => m_state != State.Undefined;
        public bool IsCalibrating => m_state == State.Calibrate;

        public bool IsSweeping => m_state == State.Sweep;

        /// <summary>
        /// Calibrate state always plays 1000; before the sweep has an index, MinFrequency is
        /// played.
        /// </summary>
        public int PlayFrequency => IsCalibrating ? c_CalibrationFrequency : (m_playIndex >= 0 ? m_frequencies[m_playIndex] : MinFrequency);

        /// <summary>
        /// Valid only once the read index lies inside the list; at -1 the List indexer throws.
        /// </summary>
        public int ReadFrequency => m_frequencies[m_readIndex];

        private void SetFrequency()
        {
            // Frequency and gain are both set before the SuspendUpdate scope is disposed.
            using (new SuspendUpdate(TestSignal))
            {
                TestSignal.Frequency = PlayFrequency;
                SetSignalGain(-MaxCalGain + CalGain);
            }
        }

        /// <summary>
        /// Acts only on the first entry into Sweep; later calls do nothing. A null probeRms fails
        /// the &gt; 100 test and selects ProbeLevel. While calibrating, the current signal level
        /// becomes the reference for calibration gains.
        /// </summary>
        public void StartSweep(double? refRms = null, double? probeRms = null)
        {
            if (m_state != State.Sweep)
            {
                if (!m_calibrating)
                {
                    LevelRegulator.Mode = LevelRegulatorMode.Regulate;
                    m_hitCore.ProbeGainControlMode = probeRms > 100 ? GainControlMode.All : GainControlMode.ProbeLevel;
                    m_skipCycles = 2;
                }
                else
                {
                    m_referenceGain = m_hitCore.TestSignal.Level;
                    LevelRegulator.SkipCycle(2);
                }
                // Resetting to -1 makes the next Process call run StartProcess again, rebuilding
                // the list and indices from that batch.
                m_playIndex = -1;
                m_state = State.Sweep;
                SetFrequency();
            }
        }

        /// <summary>
        /// Returns false only when the last frequency is already playing. Tolerance widens at the
        /// edges: with default 1, tones above 10000 or below 250 get 1.5 and 8000–10000 get 1.25; a
        /// default of 2 is capped at 1.5.
        /// </summary>
        private bool PlayNextFrequency()
        {
            if (m_state != State.Sweep)
            {
                StartSweep();
                return true;
            }

            if (m_playIndex < m_frequencies.Count - 1)
            {
                ++m_playIndex;
                SetFrequency();

                if (PlayFrequency > 10000 || PlayFrequency < 250)
                    LevelRegulator.Tolerance = Math.Min(1.5, m_defaultTolerance * 1.5);
                else if (PlayFrequency > 8000)
                    LevelRegulator.Tolerance = Math.Min(1.25, m_defaultTolerance * 1.25);
                else
                    LevelRegulator.Tolerance = m_defaultTolerance;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Mean Output of points whose frequency lies inclusively inside the band Calc derives
        /// around the tone; with no point in the band, the double division yields NaN.
        /// </summary>
        private double CalcLinearAverage(ProbePoint[] points, int frequency)
        {
            (int lower, int upper) = Calc.BandwidthToFrequency(frequency, c_toneRmsBandwidth);
            var sum = 0.0;
            var count = 0;
            for (var n = 0; n < points.Length; n++)
            {
                if (points[n].Frequency < lower || points[n].Frequency > upper)
                    continue;

                sum += points[n].Output;
                ++count;
            }
            return sum / count;
        }


        /// <summary>
        /// The result is written through ref into the caller's variable. Calibration stores the
        /// target level as input and the tone peak as output. Otherwise the input is the peak, or 0
        /// for manual output, and OutputMode picks the output.
        /// </summary>
        private void SetPoint(ProbePoint[] points, ref ProbePoint point, int frequency)
        {
            Calc.RmsBandwidth(points, out double tonePeakLevel, out double toneRmsLevel, frequency, c_toneRmsBandwidth);
            point.Frequency = frequency;
            if (m_calibrating)
            {
                point.Input = LevelRegulator.TargetLevel;
                point.Output = tonePeakLevel;
                return;
            }
            point.Input = IsFixedReference ? 0 : tonePeakLevel;
            switch (OutputMode)
            {
                case OutputModes.Rms: point.Output = toneRmsLevel; break;
                case OutputModes.SingleValue: point.Output = Calc.FindPoint(points, frequency).Value; break;
                case OutputModes.LinearAverage: point.Output = CalcLinearAverage(points, frequency); break;
            }
        }

        private void AddPoint(ProbePoint[] points, int frequency)
        {
            // Frequencies outside the current range are dropped, so no point is added for them.
            if (frequency < MinFrequency || frequency > MaxFrequency) return;
            ProbePoint newPoint = default;
            SetPoint(points, ref newPoint, frequency);
            m_points.Add(newPoint);
        }

        /// <summary>
        /// The list follows the batch's own frequency order. All three indices start at the first
        /// entry at or above MinFrequency, or at -1 if there is none.
        /// </summary>
        private void StartProcess(ProbePoint[] points)
        {
            m_frequencies = points.Select(p => p.Frequency).ToList();
            // Makes sure the sweep reaches MaxFrequency when the probe points end below it.
            if (m_frequencies.Last() < MaxFrequency)
                m_frequencies.Add(MaxFrequency);
            m_firstIndex = m_playIndex = m_readIndex = m_frequencies.FindIndex(f => f >= MinFrequency);
        }

        /// <summary>
        /// Returns false when the sweep or calibration is finished. Lag example: Latency 20
        /// (divided by 1000, so treated as milliseconds), SamplesPerSecond 100 and no wait cycles
        /// give 2, so while index 7 plays, index 5 is read.
        /// </summary>
        public bool Process(ProbePoint[] newPoints)
        {
            if (m_playIndex < 0)
            {
                StartProcess(newPoints);
            }

            if (m_calibrating)
                return Calibrate(newPoints);

            if (m_skipCycles != 0)
            {
                --m_skipCycles;
                return true;
            }

            ProbePoint[] points = newPoints;
            int frequency;

            // Once the last tone is playing, play stops advancing and reading steps one index per
            // batch until it passes the end.
            if (m_playIndex >= m_frequencies.Count - 1)
            {
                if (++m_readIndex >= m_frequencies.Count)
                    return false;
                frequency = m_frequencies[m_readIndex];
            }
            else
            {
                int index = (int)(Latency / 1000.0 * m_hitCore.SamplesPerSecond) - m_waitCycles;
                m_readIndex = m_playIndex - index;
                // The latency has not yet elapsed for any played tone, so only the play side moves
                // on.
                if (m_readIndex < 0)
                {
                    PlayNextFrequency();
                    return true;
                }
                frequency = m_frequencies[m_readIndex];
            }
            AddPoint(points, frequency);
            PlayNextFrequency();
            m_skipCycles = m_waitCycles;

            return true;
        }

        /// <summary>
        /// The frequency is taken from the previous read index before that index is synced to the
        /// play index, with no latency lag. A tone is recorded only after the regulator reports its
        /// level reached. At the end the points are cleared but Calibration is kept.
        /// </summary>
        public bool Calibrate(ProbePoint[] points)
        {
            int frequency = m_frequencies[m_readIndex];
            m_readIndex = m_playIndex;
            if (m_readIndex < 0)
            {
                PlayNextFrequency();
                return true;
            }
            if (!LevelRegulator.IsLevelReached)
                return true;
            AddPoint(points, frequency);
            AddCalibrationPoint(frequency);

            if (!PlayNextFrequency())
            {
                m_points.Clear();
                return false;
            }
            LevelRegulator.Reset();
            return true;
        }

        /// <summary>
        /// The gain is the signal level needed relative to the reference captured in StartSweep; a
        /// level of -3 against a reference of -10 stores 7.
        /// </summary>
        private void AddCalibrationPoint(int frequency)
        {
            if (Calibration == null)
                Calibration = new List<GainPoint>();
            Calibration.Add(new GainPoint(frequency, m_hitCore.TestSignal.Level - m_referenceGain));
        }

        /// <summary>
        /// Returns a copy, so later clearing does not affect callers.
        /// </summary>
        public ProbePoint[] Points => m_points.ToArray();

        #endregion
        #region Fields
        private const int c_CalibrationFrequency = 1000;
        /// <summary>
        /// Bandwidth passed to Calc for the band around each tone in peak, RMS and linear-average
        /// evaluation.
        /// </summary>
        private const double c_toneRmsBandwidth = 1.0 / 6;
        private const int c_CalibrationLevel = 80;
        private readonly HitCore m_hitCore;
        private State m_state = State.Undefined;
        private List<int> m_frequencies;
        /// <summary>
        /// The play index is the tone being output, the read index is the tone whose response is
        /// recorded, and the first index anchors Progress.
        /// </summary>
        private int m_playIndex;
        private int m_readIndex;
        private int m_firstIndex;

        IList<ProbePoint> m_points;

        private double m_maxCalGain;
        private bool m_calibrating;
        private double m_referenceGain;
        private double m_defaultTolerance;

        private int m_minFrequency = 125;
        private int m_maxFrequency = 8000;
        private int m_octaveBands = 24;
        private int m_skipCycles;
        private int m_waitCycles;
        #endregion
        #region Types
        public enum OutputModes { Rms, SingleValue, LinearAverage }
        private enum State { Undefined, Calibrate, Sweep, Wait }
        #endregion
    }
}
