// Stand-in for ZALNERO.Common.AudiometerCore.ACT.ActSignalHandler (assembly ZALNERO.Common),
// outside code no registry serves. The ACT signal engine is not rebuilt: this plain stand-in lets
// the ACT test run. It renders a noise carrier, amplitude modulated while a target stimulus (or a
// demo signal) plays, the modulation depth following the contrast level, through the signal
// filter of each ear.
using System;
using ZALNERO.Common.HardwareControl.Audiometer;

namespace ZALNERO.Common.AudiometerCore.ACT
{
    public class ActSignalHandler : IActSignalHandler
    {
        /// <summary>
        /// Length of one target stimulus.
        /// </summary>
        public const int StimulusMilliseconds = 1000;

        private const double CarrierAmplitude = 0.1;
        private const double ModulationFrequency = 4;
        private const int MaxContrastLevel = 16;

        private readonly int m_sampleRate;
        private readonly Random m_random = new Random();
        private readonly object m_lock = new object();
        private ISignalFilter m_leftFilter;
        private ISignalFilter m_rightFilter;
        private bool m_isStarted;
        private int m_contrastLevel;
        private bool m_repeat;
        private long m_stimulusRemaining;
        private long m_demoRemaining;
        private ACTDemoMode? m_demoMode;
        private long m_sampleIndex;

        public ActSignalHandler(int sampleRate)
        {
            m_sampleRate = sampleRate;
        }

        public event Action<int> OnTargetStimulusStarted;

        public event Action OnDemoEndedEvent;

        public void Start()
        {
            lock (m_lock)
                m_isStarted = true;
        }

        public void Stop()
        {
            lock (m_lock)
            {
                m_isStarted = false;
                m_stimulusRemaining = 0;
                m_demoRemaining = 0;
                m_demoMode = null;
            }
        }

        /// <summary>
        /// Starts one target stimulus at the contrast level (or a lasting one when repeated) and
        /// returns its length in milliseconds.
        /// </summary>
        public int Stimulate(int contrastLevel, bool repeat = false)
        {
            lock (m_lock)
            {
                m_contrastLevel = contrastLevel;
                m_repeat = repeat;
                m_stimulusRemaining = (long)m_sampleRate * StimulusMilliseconds / 1000;
            }

            OnTargetStimulusStarted?.Invoke(contrastLevel);
            return StimulusMilliseconds;
        }

        public void StopStimulate()
        {
            lock (m_lock)
            {
                m_stimulusRemaining = 0;
                m_repeat = false;
            }
        }

        public void PlayDemoSound(ACTDemoMode demoMode, int numberOfSamples, int contrastLevel)
        {
            lock (m_lock)
            {
                m_demoMode = demoMode;
                m_demoRemaining = numberOfSamples;
                m_contrastLevel = contrastLevel;
            }
        }

        public void SetSignalFilters(ISignalFilter newLeftFilter, ISignalFilter newRightFilter)
        {
            lock (m_lock)
            {
                m_leftFilter = newLeftFilter;
                m_rightFilter = newRightFilter;
            }
        }

        /// <summary>
        /// Renders the next samples of both ears (silence while stopped).
        /// </summary>
        public void Render(double[] left, double[] right)
        {
            bool demoEnded = false;
            lock (m_lock)
            {
                for (int i = 0; i < left.Length; i++)
                {
                    if (!m_isStarted)
                    {
                        left[i] = right[i] = 0;
                        continue;
                    }

                    var modulated = m_stimulusRemaining > 0 || m_demoMode == ACTDemoMode.Signal || m_demoMode == ACTDemoMode.Combined;
                    var carrier = m_demoMode == ACTDemoMode.Signal ? 0 : 1;
                    var depth = modulated ? Math.Pow(10, (m_contrastLevel - MaxContrastLevel) / 20.0) : 0;
                    var envelope = (carrier + depth * (1 + Math.Sin(2 * Math.PI * ModulationFrequency * m_sampleIndex / m_sampleRate))) / (1 + 2 * depth);
                    var noise = (m_random.NextDouble() * 2 - 1) * CarrierAmplitude * envelope;

                    left[i] = m_leftFilter?.SingleSample(noise) ?? noise;
                    right[i] = m_rightFilter?.SingleSample(noise) ?? noise;
                    m_sampleIndex++;

                    if (m_stimulusRemaining > 0 && !m_repeat)
                        m_stimulusRemaining--;
                    if (m_demoMode != null && --m_demoRemaining <= 0)
                    {
                        m_demoMode = null;
                        demoEnded = true;
                    }
                }
            }

            if (demoEnded)
                OnDemoEndedEvent?.Invoke();
        }
    }
}
