/*
 * Gives the same delayed delivery on a thread-pool timer: every change re-arms a one-shot due
 * time, and the callback hands the latest value to the action on a pool thread. One lock on the
 * instance serializes value changes, interval changes, action swaps and the callback. As a result,
 * the action itself runs while that lock is held.
 */
using System;
using System.Threading;

namespace Seldavex.MvvmTools.Helpers.Implementations;

public class IntervalUpdaterAsync<T>
{
    private const int DefaultTimerIntervalMs = 25;

    #region Private Fields

    private Action<T> m_updateAction;
    private readonly Timer m_timer;

    private T m_value;
    private bool m_running;
    private int m_interval = DefaultTimerIntervalMs;

    #endregion Private Fields

    #region Constructors

    public IntervalUpdaterAsync(Action<T> updateAction = null, T initValue = default, int intervalMs = DefaultTimerIntervalMs)
    {
        m_updateAction = updateAction;
        m_value = initValue;
        m_interval = intervalMs;

        // The timer is created disarmed, so nothing fires until the first delayed UpdateValue.
        m_timer = new Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
    }

    #endregion End Constructors

    #region Private operations

    private void OnTimer(object state)
    {
        lock (this)
        {
            m_updateAction(m_value);
            // The timer is stopped after its tick, so one burst yields one call.
            m_timer.Change(Timeout.Infinite, Timeout.Infinite);
            m_running = false;
        }
    }

    #endregion End Private operations

    #region Public Properties

    public T Value
    {
        get => m_value;
        set => UpdateValue(value);
    }

    public void UpdateValue(T value, bool immediate = false)
    {
        lock (this)
        {
            if (Equals(m_value, value))
                return;

            m_value = value;
            if (immediate || m_interval == 0)
            {
                m_updateAction(m_value);
                return;
            }

            // Each call resets the due time with no period. A burst of changes every 10 ms with a
            // 25 ms interval therefore produces one callback 25 ms after the last change.
            m_timer.Change(m_interval, Timeout.Infinite);
            m_running = true;
        }
    }

    public int Interval
    {
        get => m_interval;
        set
        {
            if (m_interval == value)
                return;

            lock (this)
            {
                m_interval = value;
                // m_running marks an armed timer, so a new interval re-arms only a pending
                // delivery instead of starting one.
                if (m_running)
                    m_timer.Change(m_interval, Timeout.Infinite);

            }
        }
    }

    public Action<T> UpdateAction
    {
        get => m_updateAction;
        set
        {
            lock (this)
            {
                m_updateAction = value;
            }
        }
    }

    #endregion End public properties
}
