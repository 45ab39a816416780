/*
 * Drives a scrollable tone-decay graph with a fixed level axis and a 120-unit time window.
 * StartTime is the only way the window moves; the commands, the wheel handler and the touch
 * handler all funnel into it. StartTime recomputes StopTime and reconciles the 5-unit TimeLines
 * collection incrementally rather than rebuilding it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.ToneDecay;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;
using Common.SuiteTools;

namespace Common.ElvaNia.Module.ViewModels.Aud.ToneDecay
{
  public class ToneDecayGraphViewModel : PropertyChangeHelper
  {
    private ToneDecayDataPoint m_dataPoint;
    private double m_startTime;
    private double m_stopTime;
    private readonly List<int> m_levels = new List<int>();
    private readonly int m_startLevel = 120;
    private readonly int m_stopLevel = -10;
    private readonly ManualCommand m_moveTimeDownCommand;
    private readonly ManualCommand m_moveTimeUpCommand;
    private readonly double m_windowSize = 120;
    private readonly ObservableCollection<double> m_timeLines = new ObservableCollection<double>();
    private double m_scrollDelta;

    public ToneDecayGraphViewModel()
    {
      m_stopTime = m_startTime + m_windowSize;

      // Fills 110, 100, … 0: twelve levels strictly between the start and stop levels.
      for (var l = m_startLevel - 10; l > m_stopLevel; l = l - 10)
      {
        m_levels.Add(l);
      }

      // Gridlines sit at the next multiple of 5 strictly after StartTime up to StopTime: from 0
      // this gives 5, 10 … 115.
      for (var t = m_startTime + (5.0d - m_startTime % 5.0d); t < m_stopTime; t += 5.0d)
      {
        m_timeLines.Add(t);
      }

      this.m_moveTimeDownCommand = new ManualCommand(() => StartTime -= 5);
      this.m_moveTimeUpCommand = new ManualCommand(() => StartTime += 5);
    }

    public ToneDecayDataPoint DataPoint
    {
      get
      {
        return m_dataPoint;
      }
      set
      {
        this.SetProperty(value, ref m_dataPoint);
      }
    }

    public double StartTime
    {
      get
      {
        return m_startTime;
      }
      set
      {
        // Clamps at 0, so MoveTimeDown and negative scrolls stop at the origin; an unchanged value
        // skips all updates and notification.
        if (value < 0) value = 0;
        if (value == m_startTime) return;
        m_startTime = value;

        // sets the windowing time interval
        this.StopTime = m_startTime + m_windowSize;

        // Existing lines still in the window are kept and the rest removed. Moving 0→5 removes 5
        // and adds 120, so bound views see individual adds and removes instead of a reset.
        var toRemove = m_timeLines.ToList();

        for (var t = m_startTime + (5.0d - m_startTime % 5.0d); t < m_stopTime; t += 5.0d)
        {
          if (m_timeLines.Contains(t))
          {
            toRemove.Remove(t);
            continue;
          }

          m_timeLines.Add(t);
        }

        foreach (var t in toRemove)
        {
          m_timeLines.Remove(t);
        }

        OnPropertyChanged(nameof(StartTime));
      }
    }

    public double StopTime
    {
      get
      {
        return m_stopTime;
      }
      private set
      {
        this.SetProperty(value, ref m_stopTime);
      }
    }

    public List<int> Levels
    {
      get
      {
        return m_levels;
      }
    }

    public int StartLevel
    {
      get
      {
        return m_startLevel;
      }
    }

    public int StopLevel
    {
      get
      {
        return m_stopLevel;
      }
    }

    public ObservableCollection<System.Double> TimeLines
    {
      get
      {
        return m_timeLines;
      }
    }

    public ManualCommand MoveTimeDownCommand
    {
      get
      {
        return m_moveTimeDownCommand;
      }
    }

    public ManualCommand MoveTimeUpCommand
    {
      get
      {
        return m_moveTimeUpCommand;
      }
    }

    public Action<int> Scroll => ScrollHandler;
    public Action<double, double> TouchScroll => TouchScrollHandler;

    private void TouchScrollHandler(double deltaX, double deltaY)
    {
      // Accumulates small drags until more than 5 units build up, then moves StartTime by the
      // whole part and keeps the fraction: deltas 3 and 3 give 6, a shift of 6 with 0 remaining.
      m_scrollDelta += deltaX;
      if (Math.Abs(m_scrollDelta) > 5.0) {
        var i = (int) m_scrollDelta;
        m_scrollDelta -= i;
        StartTime += i;
      }
    }
    private void ScrollHandler(int delta)
    {
      // A wheel delta of 120 scrolls 5 time units.
      this.StartTime += delta / 24.0d;
    }

  }
}
