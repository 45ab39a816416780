using System;
using Common.Interfaces.Core.RemHit;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// Level regulation of a test signal: each new RMS reading [dB SPL] is compared with the target
    /// level, and in Regulate mode the signal level is moved by the difference until the reading
    /// stays within the tolerance for <see cref="StableCycles"/> readings in a row. Derived classes
    /// decide where the readings come from (SubscribeEvents) and hand them to ProcessNewRms.
    /// </summary>
    public abstract class BaseLevelRegulator : PropertyChangeHelper, ILevelRegulator
    {
        /// <summary>Readings within tolerance in a row before the level counts as reached.</summary>
        public const int StableCycles = 3;

        /// <summary>Raised signal steps without a rising reading before NotIncreasing is reported.</summary>
        private const int NotIncreasingCycles = 3;

        /// <summary>The target must lie this far above the noise floor.</summary>
        private const double NoiseMargin = 3.0;

        protected readonly ITestSignal m_testSignal;
        protected LevelRegulatorMode m_mode;
        private double m_targetLevel = 70.0;
        private double m_tolerance = 1.0;
        private bool m_autoStop;
        private double m_signalLevel;
        private RegulationState m_state;
        private RegulationProcessState m_processState;
        private RegulationErrorState m_errorState;
        private double? m_noiseFloor;
        private double? m_probeLimit;
        private bool m_useProbeReference;
        private double? m_averagingTime;
        private bool m_detectReferenceMicrophone;
        private int m_skipCycles;
        private int m_withinToleranceCount;
        private int m_notIncreasingCount;
        private double? m_lastRaise;
        private double m_lastRms;

        protected BaseLevelRegulator(ITestSignal testSignal)
        {
            m_testSignal = testSignal;
        }

        public event Action<double> NewRms;

        public LevelRegulatorMode Mode
        {
            get => m_mode;
            set
            {
                if (m_mode == value)
                    return;
                UnsubscribeEvents();
                m_mode = value;
                Reset();
                SubscribeEvents();
                OnPropertyChanged(nameof(Mode));
            }
        }

        public double TargetLevel
        {
            get => m_targetLevel;
            set
            {
                if (SetProperty(value, ref m_targetLevel))
                    RestartRegulation();
            }
        }

        public double Tolerance { get => m_tolerance; set => SetProperty(value, ref m_tolerance); }

        public bool AutoStop { get => m_autoStop; set => SetProperty(value, ref m_autoStop); }

        /// <summary>
        /// The last measured level [dB SPL].
        /// </summary>
        public double SignalLevel { get => m_signalLevel; set => SetProperty(value, ref m_signalLevel); }

        public RegulationState State => m_state;

        public string StateText => m_state.ToString();

        public RegulationProcessState ProcessState { get => m_processState; set => SetProperty(value, ref m_processState); }

        public RegulationErrorState ErrorState { get => m_errorState; set => SetProperty(value, ref m_errorState, () => OnPropertyChanged(nameof(ErrorText))); }

        public string ErrorText => m_errorState == RegulationErrorState.Undefined ? string.Empty : m_errorState.ToString();

        public bool IsLevelReached => m_state == RegulationState.LevelReached;

        public bool IsWithinTolerance => m_processState == RegulationProcessState.WithinTolerance;

        public double? NoiseFloor { get => m_noiseFloor; protected set => SetProperty(value, ref m_noiseFloor); }

        public double? ProbeLimit { get => m_probeLimit; set => SetProperty(value, ref m_probeLimit); }

        public bool UseProbeReference { get => m_useProbeReference; set => SetProperty(value, ref m_useProbeReference); }

        public double? AveragingTime { get => m_averagingTime; set => SetProperty(value, ref m_averagingTime); }

        public bool DetectReferenceMicrophone { get => m_detectReferenceMicrophone; set => SetProperty(value, ref m_detectReferenceMicrophone); }

        public void SkipCycle(int cycles = 1)
        {
            m_skipCycles += cycles;
        }

        public virtual void Reset()
        {
            m_skipCycles = 0;
            m_notIncreasingCount = 0;
            m_lastRaise = null;
            NoiseFloor = null;
            SetState(RegulationState.Undefined);
            RestartRegulation();
            ProcessState = RegulationProcessState.Reset;
        }

        protected abstract void SubscribeEvents();

        protected abstract void UnsubscribeEvents();

        protected void SetState(RegulationState state, RegulationErrorState errorState = RegulationErrorState.Undefined)
        {
            ErrorState = errorState;
            if (m_state == state)
                return;
            m_state = state;
            OnPropertyChanged(nameof(State));
            OnPropertyChanged(nameof(StateText));
            OnPropertyChanged(nameof(IsLevelReached));
        }

        private void RestartRegulation()
        {
            m_withinToleranceCount = 0;
            if (m_state != RegulationState.Error)
                SetState(m_mode == LevelRegulatorMode.Regulate ? RegulationState.Start : RegulationState.Undefined, m_errorState);
        }

        /// <summary>
        /// Handles one RMS reading [dB SPL].
        /// </summary>
        protected void ProcessNewRms(double rms)
        {
            SignalLevel = rms;
            NewRms?.Invoke(rms);

            if (!m_mode.IsActive() || m_mode == LevelRegulatorMode.Idle)
                return;

            // The first reading taken while the signal is silent is the noise floor.
            if (m_testSignal != null && !m_testSignal.IsPlaying)
            {
                if (!m_noiseFloor.HasValue)
                {
                    ProcessState = RegulationProcessState.FindingNoiseFloor;
                    NoiseFloor = rms;
                    ProcessState = RegulationProcessState.FoundNoiseFloor;
                }
                return;
            }

            if (m_skipCycles > 0)
            {
                m_skipCycles--;
                ProcessState = RegulationProcessState.Stabilizing;
                return;
            }

            var deviation = m_targetLevel - rms;
            var within = Math.Abs(deviation) <= m_tolerance;
            ProcessState = within ? RegulationProcessState.WithinTolerance : deviation > 0 ? RegulationProcessState.TooLow : RegulationProcessState.TooHigh;

            if (m_mode != LevelRegulatorMode.Regulate)
            {
                // Measure and Passive only report where the level stands.
                SetState(within ? RegulationState.LevelReached : RegulationState.Regulating);
                return;
            }

            if (within)
            {
                m_lastRaise = null;
                m_notIncreasingCount = 0;
                if (++m_withinToleranceCount >= StableCycles)
                {
                    SetState(RegulationState.LevelReached);
                    if (m_autoStop)
                        Mode = LevelRegulatorMode.Idle;
                }
                return;
            }

            m_withinToleranceCount = 0;
            if (m_noiseFloor.HasValue && m_targetLevel < m_noiseFloor.Value + NoiseMargin)
            {
                SetState(RegulationState.Error, RegulationErrorState.TooMuchNoise);
                return;
            }

            // A raised signal must show in the reading; else the loop has no feedback.
            if (m_lastRaise.HasValue && deviation > 0 && rms - m_lastRms < m_lastRaise.Value / 2)
            {
                if (++m_notIncreasingCount >= NotIncreasingCycles)
                {
                    SetState(RegulationState.Error, RegulationErrorState.NotIncreasing);
                    return;
                }
            }
            else
            {
                m_notIncreasingCount = 0;
            }

            var level = m_testSignal.Level;
            var newLevel = Math.Max(m_testSignal.MinLevel, Math.Min(m_testSignal.MaxLevel, level + deviation));
            if (deviation > 0 && newLevel <= level)
            {
                SetState(RegulationState.Error, RegulationErrorState.CannotReachLevel);
                return;
            }

            SetState(RegulationState.Regulating);
            ProcessState = RegulationProcessState.RegulationStarted;
            m_lastRaise = newLevel > level ? newLevel - level : (double?)null;
            m_lastRms = rms;
            m_testSignal.Level = newLevel;
            // The reading that follows still holds the old level.
            SkipCycle();
            OnLevelChanged();
        }

        /// <summary>
        /// The signal level was changed: readings averaged over the old level are of no use.
        /// </summary>
        protected virtual void OnLevelChanged()
        {
        }

        public virtual void Dispose()
        {
            UnsubscribeEvents();
        }
    }
}
