/*
 * Scores an ACT run between Start and Stop by listening to the ACT control and the patient button.
 * A playing stimulus opens a response window timed by a dispatcher timer. A push inside it records
 * a hit and closes it, and the timer tick records a miss. A push with no window open records a
 * false alarm. Stop unsubscribes, halts the timer and clears both flags.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using Common.Interfaces.Core.Aud;
using Modules.AudModule.ACT.Models;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudModule.ACT.ViewModels
{
    /// <summary>
    /// Turns the patient's button into ACT responses: a push while waiting after a stimulus is a
    /// hit, no push before the response time ends is a miss, a push while no stimulus is waiting
    /// for an answer is a false alarm.
    /// </summary>
    public class ActResponseControl : PropertyChangeHelper
    {
        /// <summary>
        /// Time from the start of a stimulus in which a push counts as a hit.
        /// </summary>
        public const int ResponseMilliseconds = 2500;

        private readonly ActControl m_actControl;
        private readonly IPatientResponse m_patientResponse;
        /// <summary>
        /// Created on the first stimulus and reused, so only one Tick handler is ever attached.
        /// </summary>
        private DispatcherTimer m_timer;
        /// <summary>
        /// Guards Start and Stop so handlers are attached at most once and detached only when
        /// attached.
        /// </summary>
        private bool m_isStarted;
        private bool m_isWaitingForResponse;
        private bool m_patientResponseState;

        public ActResponseControl(ActControl actControl, IPatientResponse patientResponse)
        {
            m_actControl = actControl;
            m_patientResponse = patientResponse;
        }

        public bool IsWaitingForResponse
        {
            get => m_isWaitingForResponse;
            private set => SetProperty(value, ref m_isWaitingForResponse);
        }

        /// <summary>
        /// True while the patient holds the button.
        /// </summary>
        public bool PatientResponseState
        {
            get => m_patientResponseState;
            private set => SetProperty(value, ref m_patientResponseState);
        }

        public void Start()
        {
            if (m_isStarted)
                return;

            m_isStarted = true;
            m_actControl.PropertyChanged += OnActControlPropertyChanged;
            // With no button source no pushes arrive, so only misses can be recorded.
            if (m_patientResponse != null)
                m_patientResponse.PropertyChanged += OnPatientResponsePropertyChanged;
        }

        public void Stop()
        {
            if (!m_isStarted)
                return;

            m_isStarted = false;
            m_actControl.PropertyChanged -= OnActControlPropertyChanged;
            if (m_patientResponse != null)
                m_patientResponse.PropertyChanged -= OnPatientResponsePropertyChanged;
            // After Stop clears the flag, a tick that still arrives finds no open window and
            // records nothing.
            m_timer?.Stop();
            IsWaitingForResponse = false;
            PatientResponseState = false;
        }

        private void OnActControlPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only the change to playing opens a window; a stimulus ending does not close it, so
            // the window runs its full time from stimulus start.
            if (args.PropertyName == nameof(ActControl.IsStimulusPlaying) && m_actControl.IsStimulusPlaying && m_actControl.IsStarted)
            {
                IsWaitingForResponse = true;
                if (m_timer == null)
                {
                    m_timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ResponseMilliseconds) };
                    m_timer.Tick += (s, e) => OnResponseTimeElapsed();
                }

                m_timer.Start();
            }
        }

        private void OnPatientResponsePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IPatientResponse.IsPushed))
                OnPatientResponse(m_patientResponse.IsPushed);
        }

        internal void OnPatientResponse(bool isPushed)
        {
            // Button state updates even when the test is not started or on release, so the view
            // always mirrors the button.
            PatientResponseState = isPushed;
            if (!isPushed || !m_actControl.IsStarted)
                return;

            // Example: a stimulus starts at 0 s, a push at 1.2 s records a hit and closes the
            // window, and a second push at 1.5 s finds no window and records a false alarm.
            if (IsWaitingForResponse)
                EndWaiting(ACTResponse.Hit);
            else
                m_actControl.Record(ACTResponse.FalseAlarm);
        }

        internal void OnResponseTimeElapsed()
        {
            // A tick after the window has already closed records nothing.
            if (IsWaitingForResponse)
                EndWaiting(ACTResponse.Miss);
        }

        private void EndWaiting(ACTResponse response)
        {
            // The timer stops first, so no tick arrives for this stimulus. The response is
            // recorded before the flag clears.
            m_timer?.Stop();
            m_actControl.Record(response);
            IsWaitingForResponse = false;
        }
    }
}
