namespace Cores.Hit.Tests
{
    using Common.Data.Helpers.Calc;
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Core.Hit;
    using Common.Interfaces.Core.RemHit;
    using Common.Interfaces.Enums;
    using EnumOutputType = Common.Interfaces.Enums.OutputType;
    using EnumSignalType = Common.Interfaces.Enums.SignalType;

    /// <summary>
    /// Base of the tests that measure a frequency curve: the core plays the test signal at the test
    /// level, and its averaged result (a swept tone gives one point per sweep frequency) is the
    /// curve. A test started with auto stop ends when the core's result is stable or the sweep is
    /// done; a manual measurement (MSC) runs until it is stopped. The curve so far is handed on as
    /// live data.
    /// </summary>
    internal abstract class BaseFrequencyTest : BaseHitTest
    {
        private HitSignalType m_signalType = HitSignalType.ToneSweep;
        private HitOutputType m_outputType;
        private bool m_autoStop;

        protected BaseFrequencyTest(HitControl hitControl)
            : base(hitControl)
        {
        }

        /// <summary>
        /// The test signal; it is handed to the core at once.
        /// </summary>
        public HitSignalType SignalType
        {
            get => m_signalType;
            set
            {
                m_signalType = value;
                HitCore.SignalType = ToSignalType(value);
                OnPropertyChanged(nameof(SignalType));
            }
        }

        /// <summary>
        /// The output the signal plays on; Undefined plays on the box speaker.
        /// </summary>
        public HitOutputType OutputType
        {
            get => m_outputType;
            set => SetProperty(value, ref m_outputType);
        }

        public IPrecalibrationControl Precalibrator => HitCore.OpenFitControl;

        /// <summary>
        /// The core's averaged curve.
        /// </summary>
        public virtual ProbePoint[] ResultData => HitCore.ResultData?.Points;

        public void StartMsc()
        {
            IsMsc = true;
            Start(false);
        }

        protected override void Start(bool autoStop)
        {
            m_autoStop = autoStop;
            OnStart();
        }

        protected override void Stop(bool saveResult)
        {
            if (!IsRunning)
                return;
            OnStop();
            base.Stop(saveResult);
        }

        /// <summary>
        /// Puts the signal on its output and runs the core; a derived test sets up the core first.
        /// </summary>
        protected virtual void OnStart()
        {
            HitCore.OutputType = m_outputType == HitOutputType.Undefined ? EnumOutputType.SlmOut1 : (EnumOutputType)m_outputType;
            HitCore.OnResultData -= OnResultData;
            HitCore.OnResultData += OnResultData;
            base.Start(m_autoStop);
        }

        protected virtual void OnStop()
        {
            HitCore.OnResultData -= OnResultData;
        }

        /// <summary>
        /// High-frequency average of the curve at the hearing aid's HFA frequencies; the output is
        /// taken relative to the input (the gain), other values as they are. Null without points.
        /// </summary>
        protected double? CalcHfa(ProbePoint[] points, ProbePoint.Type type)
        {
            var frequencies = HitControl.HearingAid?.HfaFrequencies;
            if (points == null || points.Length == 0 || frequencies == null)
                return null;
            return Calc.CalculateHfa(frequencies, points, type == ProbePoint.Type.Output ? ProbePoint.Type.Gain : type);
        }

        protected virtual void OnResultData(Earside earside, ProbePoint[] points)
        {
            if (NeedLiveData)
                ProcessLiveData(points);
        }

        /// <summary>
        /// The HIT signals that the device knows under another signal type.
        /// </summary>
        private static EnumSignalType ToSignalType(HitSignalType signal)
        {
            switch (signal)
            {
                case HitSignalType.MscTone:
                case HitSignalType.HiddenTone:
                    return EnumSignalType.Tone;
                case HitSignalType.WaveFile1:
                case HitSignalType.WaveFile2:
                    return EnumSignalType.Wave;
                case HitSignalType.PulsedPinkNoise:
                    return EnumSignalType.Pulsed;
                case HitSignalType.HiddenSpeechICRA:
                    return EnumSignalType.Icra;
                default:
                    return (EnumSignalType)signal;
            }
        }
    }
}
