using System;
using System.Windows.Threading;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Enable action to be executed after a specified delay has passed.
    /// This can be used to enable delayed action, so you can do a certain action only if a certain amount of time happens between a change.
    /// </summary>
    public class IntervalAction<T>
    {
        private Action<T> m_action;
        private readonly T m_param;
        private readonly DispatcherTimer m_timer;
        private int m_interval = 1000;

        /// <summary>
        /// Default constructor, use Interval to set the time in millisecond to wait before to call the Action delegate.
        /// </summary>
        public IntervalAction(Action<T> action = null, Int32 initialIntervalMs = 0, T param = default)
        {
            m_action = action;
            m_param = param;
            m_timer = new DispatcherTimer(DispatcherPriority.Normal) { IsEnabled = false };
            m_timer.Tick += OnTimerEvent;
            // A zero interval leaves the timer stopped until Interval is set to a non-zero value.
            Interval = initialIntervalMs;
        }

        /// <summary>
        /// Stop the interval action.
        /// </summary>
        public void Stop()
        {
            m_timer.Stop();
        }

        /// <summary>
        /// Call when the timer has ticked.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnTimerEvent(Object source, EventArgs e)
        {
            // Stopped first so the action runs once per start and not again on every interval.
            m_timer.Stop();

            // Call the delegate
            m_action(m_param);
        }

        /// <summary>
        /// Get/Set the interval in milliseconds the action is waited before to be executed.
        /// </summary>
        public Int32 Interval
        {
            get => m_interval;
            set
            {
                m_interval = value;
                // The value is taken as milliseconds. For example 1500 gives a 1.5 second wait.
                m_timer.Interval = new TimeSpan(0, 0, 0, 0, m_interval);
                if (m_interval != 0)
                {
                    // Setting any non-zero interval restarts the countdown, so setting it again on
                    // each change delays the action until changes stop for one full interval.
                    m_timer.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Get/Set the action to call after the defined interval has expired.
        /// </summary>
        public Action<T> Action
        {
            set => m_action = value;
            get => m_action;
        }
    }// IntervalAction class
}
