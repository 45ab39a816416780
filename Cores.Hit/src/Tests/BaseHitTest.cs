namespace Cores.Hit.Tests
{
    using System;
    using System.ComponentModel;
    using Common.Config.TestSettings.Common;
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Core.Hit;
    using Common.Interfaces.Core.RemHit;
    using Seldavex.MvvmTools.Helpers.Implementations;

    /// <summary>
    /// Base of the HIT tests. A test sets up the HIT core (signal, frequency, level), runs it and
    /// turns its data into a result. While it runs it follows the core's level regulation: the
    /// first reached level moves the test from CalibratingLevel to Measuring and calls
    /// OnLevelReached (while the regulator is enabled); a regulation error ends the test with
    /// CannotReachLevel or TooMuchNoise. A core that stops on its own ends the test too. A test
    /// ended with a result (ProcessResult) reports Finished, then Complete.
    /// </summary>
    internal abstract class BaseHitTest : PropertyChangeHelper, IHitTest
    {
        private const double c_DefaultLevel = 60;

        protected readonly HitControl m_hitControl;

        /// <summary>
        /// The progress the test sets itself; null follows the core's progress.
        /// </summary>
        protected double? m_progress;

        private bool m_isRunning;
        private bool m_isMsc;
        private HitTestState m_testState = HitTestState.Ready;
        private int m_frequency = 1000;
        private double? m_level;

        protected BaseHitTest(HitControl hitControl)
        {
            m_hitControl = hitControl;
        }

        public event Action<ProbePoint[]> LiveDataReady;

        protected HitControl HitControl => m_hitControl;

        protected HitCore HitCore => m_hitControl.HitCore;

        /// <summary>
        /// The measurement settings the core runs the test with.
        /// </summary>
        protected virtual MeasurementSettings MeasurementSettings => m_hitControl.HitSettings.MeasurementSettings;

        /// <summary>
        /// The level a test plays when none was set.
        /// </summary>
        protected virtual double? DefaultLevel => null;

        /// <summary>
        /// The test frequency; it is handed to the test signal at once.
        /// </summary>
        public virtual int Frequency
        {
            get => m_frequency;
            set
            {
                m_frequency = value;
                HitCore.TestSignal.Frequency = value;
                OnPropertyChanged(nameof(Frequency));
            }
        }

        /// <summary>
        /// The test level [dB SPL]; it is handed to the core at once.
        /// </summary>
        public virtual double Level
        {
            get => m_level ?? DefaultLevel ?? c_DefaultLevel;
            set
            {
                m_level = value;
                HitCore.Level = value;
                OnPropertyChanged(nameof(Level));
            }
        }

        public bool IsRunning
        {
            get => m_isRunning;
            private set => SetProperty(value, ref m_isRunning);
        }

        /// <summary>
        /// True while the test runs as a manual measurement (no auto stop).
        /// </summary>
        public bool IsMsc
        {
            get => m_isMsc;
            protected set => SetProperty(value, ref m_isMsc);
        }

        public virtual double TestProgress
        {
            get => m_progress ?? HitCore.TestProgress;
            protected set
            {
                m_progress = value;
                OnPropertyChanged(nameof(TestProgress));
            }
        }

        public HitTestState TestState
        {
            get => m_testState;
            set => SetProperty(value, ref m_testState);
        }

        protected bool NeedLiveData => LiveDataReady != null;

        protected void ProcessLiveData(ProbePoint[] points)
        {
            LiveDataReady?.Invoke(points);
        }

        public void Start()
        {
            IsMsc = false;
            Start(true);
        }

        /// <summary>
        /// A manual measurement keeps what it measured when it is stopped; a test stopped before its
        /// end gives no result.
        /// </summary>
        public void Stop()
        {
            Stop(m_isMsc);
        }

        /// <summary>
        /// Runs the core; derived tests set the core up before they call this.
        /// </summary>
        protected virtual void Start(bool autoStop)
        {
            HitCore.MeasurementSettings = MeasurementSettings;
            TestState = HitTestState.CalibratingLevel;
            HitCore.Start(autoStop);
            HitCore.PropertyChanged += OnCorePropertyChanged;
            HitCore.LevelRegulator.PropertyChanged += OnLevelRegulatorPropertyChanged;
            IsRunning = true;
        }

        protected virtual void Stop(bool saveResult)
        {
            if (!m_isRunning)
                return;

            HitCore.PropertyChanged -= OnCorePropertyChanged;
            HitCore.LevelRegulator.PropertyChanged -= OnLevelRegulatorPropertyChanged;
            HitCore.Stop();
            // A test that switched the regulator off while it measured leaves it on for the next.
            HitCore.IsLevelRegulatorDisabled = null;
            if (saveResult && ProcessResult())
            {
                TestState = HitTestState.Finished;
                TestState = HitTestState.Complete;
            }
            else if (TestState == HitTestState.CalibratingLevel || TestState == HitTestState.Measuring)
            {
                TestState = HitTestState.Ready;
            }

            IsMsc = false;
            IsRunning = false;
        }

        /// <summary>
        /// Makes the result of a run that ended; false when there is none.
        /// </summary>
        protected virtual bool ProcessResult()
        {
            return false;
        }

        /// <summary>
        /// The core's regulator has reached the test level.
        /// </summary>
        protected virtual void OnLevelReached()
        {
        }

        private void OnCorePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(HitCore.IsRunning):
                    if (!HitCore.IsRunning)
                        Stop(HitCore.IsResultReady);
                    break;
                case nameof(HitCore.TestProgress):
                    if (m_progress == null)
                        OnPropertyChanged(nameof(TestProgress));
                    break;
            }
        }

        private void OnLevelRegulatorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(ILevelRegulator.State))
                return;

            var regulator = HitCore.LevelRegulator;
            switch (regulator.State)
            {
                case RegulationState.LevelReached:
                    if (TestState == HitTestState.CalibratingLevel)
                        TestState = HitTestState.Measuring;
                    if (HitCore.IsLevelRegulatorDisabled != true)
                        OnLevelReached();
                    break;
                case RegulationState.Error:
                    TestState = regulator.ErrorState == RegulationErrorState.TooMuchNoise ? HitTestState.TooMuchNoise : HitTestState.CannotReachLevel;
                    Stop(false);
                    break;
            }
        }
    }
}
