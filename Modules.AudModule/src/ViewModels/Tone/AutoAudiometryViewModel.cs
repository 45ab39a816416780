/*
 * Runs an automatic threshold search driven by one DispatcherTimer that alternates between two
 * phases: a silence, then a tone held for the response time. StartTest queues the frequencies,
 * subscribes to the response button and calls NextFrequency. Each tick either starts a tone or
 * ends it and passes whether the button was pushed to OnPresentationDone. That method steps
 * m_level and, once a result is found, stores it and moves on to the next frequency. StopTest runs
 * when the user stops or the queue empties; it stops the timer, unsubscribes and silences the
 * signal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudModule.ViewModels.Tone
{
    /// <summary>
    /// Automatic tone audiometry on the ear being tested, by the ascending method of the auto test
    /// settings: a tone heard steps the level down, a tone missed steps it up, and the first level
    /// heard twice on the way up is stored as the threshold of the frequency. A frequency with no
    /// response up to the maximal level is stored as no response.
    /// </summary>
    public class AutoAudiometryViewModel : PropertyChangeHelper
    {
        private readonly AudiometryTestViewModel m_testViewModel;
        private readonly Random m_random = new Random();
        /// <summary>
        /// Counts the responses heard after a missed tone, keyed by level; cleared for each
        /// frequency.
        /// </summary>
        private readonly Dictionary<int, int> m_ascendingResponses = new Dictionary<int, int>();
        private readonly Queue<int> m_frequencies = new Queue<int>();
        private DispatcherTimer m_timer;
        private IPatientResponse m_patientResponse;
        private bool m_isTesting;
        private bool m_isPresenting;
        private bool m_heard;
        /// <summary>
        /// Starts true, and is reset for each frequency, so the first response at a frequency never
        /// counts as ascending.
        /// </summary>
        private bool m_lastHeard = true;
        private int m_level;

        internal AutoAudiometryViewModel(AudiometryTestViewModel testViewModel)
        {
            m_testViewModel = testViewModel;
            StartTestCommand = new ManualCommand(StartTest, () => !IsTesting);
            StopTestCommand = new ManualCommand(StopTest, () => IsTesting);
        }

        private AutoAudiometrySettings Settings => m_testViewModel.AudiometryGeneralSettings.AutoAudiometrySettings;

        public bool IsTesting
        {
            get => m_isTesting;
            private set
            {
                if (SetProperty(value, ref m_isTesting))
                {
                    StartTestCommand.Update();
                    StopTestCommand.Update();
                }
            }
        }

        public ManualCommand StartTestCommand { get; }

        public ManualCommand StopTestCommand { get; }

        public void StartTest()
        {
            if (IsTesting)
                return;

            m_frequencies.Clear();
            foreach (var frequency in Settings.TestFrequencies)
                m_frequencies.Enqueue(frequency);
            // The repeat goes to the end of the queue, and only when 1000 is also a test
            // frequency.
            if (Settings.Repeat1KHz && Settings.TestFrequencies.Contains(1000))
                m_frequencies.Enqueue(1000);
            // With nothing to test, the test does not start and IsTesting stays false.
            if (m_frequencies.Count == 0)
                return;

            m_patientResponse = m_testViewModel.PatientResponse;
            if (m_patientResponse != null)
                m_patientResponse.PropertyChanged += OnPatientResponsePropertyChanged;

            // The timer must exist before NextFrequency, which schedules the first silence on it.
            m_timer = new DispatcherTimer();
            m_timer.Tick += OnTimerTick;
            IsTesting = true;
            NextFrequency();
        }

        public void StopTest()
        {
            if (!IsTesting)
                return;

            m_timer.Stop();
            m_timer.Tick -= OnTimerTick;
            m_timer = null;
            if (m_patientResponse != null)
                m_patientResponse.PropertyChanged -= OnPatientResponsePropertyChanged;
            m_patientResponse = null;
            m_testViewModel.IsSignalPresented = false;
            IsTesting = false;
        }

        /// <summary>
        /// Bone conduction outputs use MaxLevelBc; without an outputs view model, the air
        /// conduction maximum applies.
        /// </summary>
        private int MaxLevel => m_testViewModel.OutputsViewModel?.OutputType.IsBC() == true ? Settings.MaxLevelBc : Settings.MaxLevelAc;

        private void NextFrequency()
        {
            if (m_frequencies.Count == 0)
            {
                StopTest();
                return;
            }

            m_testViewModel.Frequency = m_frequencies.Dequeue();
            m_ascendingResponses.Clear();
            m_lastHeard = true;
            // E.g. a default of 40 with a maximum of 30 starts at 30.
            m_level = Math.Min(m_testViewModel.AudiometryGeneralSettings.DefaultLevel, MaxLevel);
            Schedule(Settings.SilenceMin);
        }

        private void Schedule(int milliseconds)
        {
            // At least 1 ms, so a zero or negative setting still ticks.
            m_timer.Interval = TimeSpan.FromMilliseconds(Math.Max(1, milliseconds));
            m_timer.Start();
        }

        private void OnPatientResponsePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only a push during a tone counts. Pushes during the silence, and releases, are
            // ignored.
            if (args.PropertyName == nameof(IPatientResponse.IsPushed) && m_patientResponse.IsPushed && m_isPresenting)
                m_heard = true;
        }

        private void OnTimerTick(object sender, EventArgs args)
        {
            // Stopping at each tick makes each phase fire once; Schedule restarts the timer for
            // the next phase.
            m_timer.Stop();
            if (!m_isPresenting)
            {
                // Present the tone; responses count until the response time has passed.
                m_heard = false;
                m_isPresenting = true;
                m_testViewModel.Level = m_level;
                m_testViewModel.IsSignalPresented = true;
                Schedule(Settings.ResponseTimeOut);
                return;
            }

            m_isPresenting = false;
            m_testViewModel.IsSignalPresented = false;
            OnPresentationDone(m_heard);
        }

        /// <summary>
        /// Steps the level after one presentation; returns the stored status once the frequency is
        /// done, null while it goes on.
        /// </summary>
        internal AudStatus? OnPresentationDone(bool heard)
        {
            AudStatus? result = null;
            // Example with down step 10, up step 5, from 40: heard at 40 goes to 30, missed goes
            // to 35, heard after a miss counts 1 and goes to 25, two misses go to 35, and heard
            // there counts 2, storing 35 as heard.
            if (heard)
            {
                // Only a response after a missed tone is a response on the way up.
                if (!m_lastHeard)
                {
                    // An unseen level leaves count at 0, so the first ascending response there
                    // makes 1.
                    m_ascendingResponses.TryGetValue(m_level, out var count);
                    m_ascendingResponses[m_level] = ++count;
                    if (count >= 2)
                        result = AudStatus.Heard;
                }

                if (result == null)
                    m_level -= Settings.AcscendingDownStepSize;
            }
            else if (m_level + Settings.AscendingUpStepSize > MaxLevel)
            {
                result = AudStatus.NoResponse;
            }
            else
            {
                m_level += Settings.AscendingUpStepSize;
            }

            m_lastHeard = heard;
            if (result != null)
            {
                m_testViewModel.Level = m_level;
                m_testViewModel.StorePoint(result.Value);
                // This method is internal and may run with no test going; then nothing more is
                // scheduled, since the timer is null after StopTest.
                if (IsTesting)
                    NextFrequency();
                return result;
            }

            if (IsTesting)
                Schedule(m_random.Next(Settings.SilenceMin, Math.Max(Settings.SilenceMin, Settings.SilenceMax) + 1));
            return null;
        }
    }
}
