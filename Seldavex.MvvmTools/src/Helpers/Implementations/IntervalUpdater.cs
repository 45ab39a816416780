/*
 * Delays delivery of a changing value on the WPF dispatcher. Each new value restarts a one-shot
 * timer, and only when the timer runs out is UpdateAction called with the latest value. Equal
 * values are ignored, and an interval of zero or an immediate request delivers on the calling
 * thread at once. The timer ticks on the dispatcher of the thread that constructs the instance.
 */
using System;
using System.Windows.Threading;

namespace Seldavex.MvvmTools.Helpers.Implementations;

public class IntervalUpdater<T> : IDisposable
{
    private const int DefaultTimerIntervalMs = 40;

    #region Private Fields

    private DispatcherTimer m_timer;
    private T m_value;
    private int m_interval = DefaultTimerIntervalMs;

    #endregion Private Fields

    #region Constructors

    public IntervalUpdater(Action<T> updateAction = null, T initValue = default, int intervalMs = DefaultTimerIntervalMs)
    {
        UpdateAction = updateAction;
        m_value = initValue;
        m_interval = intervalMs;

        m_timer = new DispatcherTimer(DispatcherPriority.Normal)
        {
            Interval = new TimeSpan(0, 0, 0, 0, intervalMs)
        };
        m_timer.Tick += OnTimerEvent;
    }

    #endregion End Constructors

    #region Public Methods

    public void Stop()
    {
        m_timer.Stop();
    }

    /// <summary>
    /// Drops any pending delivery and replaces the value without calling UpdateAction.
    /// </summary>
    public void Stop(T resetValue = default)
    {
        m_timer.Stop();
        m_value = resetValue;
    }

    #endregion End Public Methods

    #region Private operations

    /// <summary>
    /// Stopping first makes the timer one-shot. With a 40 ms interval and values set every 10 ms
    /// for 100 ms, the action runs once, about 40 ms after the last value, with that value.
    /// </summary>
    private void OnTimerEvent(object source, EventArgs e)
    {
        m_timer.Stop();
        UpdateAction(m_value);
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
        if (Equals(m_value, value))
            return;

        m_value = value;
        if (immediate || m_interval == 0)
        {
            // UpdateAction is called here and on each tick without a null check, so it must be set
            // before any value changes.
            UpdateAction(m_value);
            return;
        }

        m_timer.Interval = new TimeSpan(0, 0, 0, 0, m_interval);
        m_timer.Start();
    }

    public int Interval
    {
        get => m_interval;
        set
        {
            if (m_interval == value)
                return;

            m_interval = value;
            if (m_timer.IsEnabled)
            {
                m_timer.Interval = new TimeSpan(0, 0, 0, 0, m_interval);
            }
        }
    }

    public Action<T> UpdateAction { get; set; }

    #endregion End public properties

    public void Dispose()
    {
        if (m_timer == null)
            return;

        m_timer.Stop();
        m_timer = null;
    }
}
