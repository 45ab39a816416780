// Stand-in for the FFT capture of a measuring device (the part of DemoHardware that listens): while
// it runs, it delivers TransformsPerSecond blocks a second, per channel (0 left, 1 right), of the band
// levels that the demo output control's speaker gives, on the reference and the probe microphone
// (the probe with the probe gain of its channel); on the Dispatcher's thread when one is set. Its
// latency is one block.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Hardware.DemoHardware
{
  internal class DemoFftControl : IFftControl
  {
    private readonly DemoOutputControl m_output;
    private readonly ChannelMeasurement[] m_channels = { new ChannelMeasurement(), new ChannelMeasurement() };
    private readonly object m_lock = new object();
    private readonly RmsStream[] m_rmsStreams = { new RmsStream() };
    private readonly double[] m_probeGain = new double[2];
    private readonly Stopwatch m_clock = new Stopwatch();
    private Timer m_timer;
    private Earside m_earside;

    public DemoFftControl(IHardware hardware, DemoOutputControl output)
    {
      Hardware = hardware;
      m_output = output;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public int CoreNumber => 1;
    public IMeasurement[] Measurement => m_channels;
    public IRmsStreamMeasurement[] RmsStreamMeasurement => m_rmsStreams;
    public ISampleStreamControl SampleStreamControl => null;
    public MicrophoneSystem MicrophoneSystem => MicrophoneSystem.RemProbe;
    public IHardware Hardware { get; }
    public double Latency => Period;
    public int MinFrequency { get; set; } = 100;
    public int MaxFrequency { get; set; } = 10000;
    public int OctaveDivider { get; set; } = 3;
    public bool FillEmptyBins { get; set; }
    public int TransformsPerSecond { get; set; } = 10;
    public int Channel { get; set; }
    public Dispatcher Dispatcher { get; set; }
    public GainControlMode ProbeGainControlMode { get; set; }
    public GainControlMode ReferenceGainControlMode { get; set; }
    public bool IsRunning { get; private set; }

    public bool Activate() => true;

    public void Deactivate() => Stop();

    public void Start(Earside earside = Earside.Both)
    {
      lock (m_lock)
      {
        Stop();
        m_earside = earside;
        IsRunning = true;
        m_clock.Restart();
        m_timer = new Timer(OnTick, null, Period, Timeout.Infinite);
      }
    }

    public void Stop()
    {
      lock (m_lock)
      {
        IsRunning = false;
        m_timer?.Dispose();
        m_timer = null;
      }
    }

    public void SetProbeGain(int channel, double gain) => m_probeGain[Math.Min(channel, 1)] = gain;

    public double GetProbeGain(int channel) => m_probeGain[Math.Min(channel, 1)];

    // The demo microphones hear no distortion and no noise that a filter could single out.
    public void AddFilter(FilterType filter, int frequency, double gain, double bandwidthOrQ = 1.0, bool isQ = false) { }

    public void Dispose() => Stop();

    private int Period => 1000 / Math.Max(1, TransformsPerSecond);

    /// <summary>
    /// Band centres 1000 Hz * 2^(k / OctaveDivider), rounded, from MinFrequency to MaxFrequency.
    /// </summary>
    private IList<int> Bands()
    {
      var divider = Math.Max(1, OctaveDivider);
      var first = (int)Math.Ceiling(divider * Math.Log(MinFrequency / 1000.0, 2));
      var last = (int)Math.Floor(divider * Math.Log(MaxFrequency / 1000.0, 2));
      return Enumerable.Range(first, Math.Max(0, last - first + 1)).Select(k => (int)Math.Round(1000 * Math.Pow(2, (double)k / divider))).ToList();
    }

    /// <summary>
    /// One block for each running channel; the timer is set again once the block is handed out, so
    /// two blocks never overlap.
    /// </summary>
    private void OnTick(object state)
    {
      Timer timer;
      lock (m_lock)
        timer = m_timer;
      if (!IsRunning || timer == null)
        return;
      var bands = Bands();
      for (int side = 0; side < 2 && IsRunning; side++)
      {
        if (!m_earside.Includes(side))
          continue;
        var heard = m_output?.Hear(bands) ?? bands.Select(b => DemoOutputControl.NoiseFloor).ToArray();
        var gain = m_probeGain[side];
        var points = bands.Select((f, i) => new ProbePoint(f, heard[i], heard[i] + gain)).ToArray();
        var rms = 10 * Math.Log10(heard.Sum(l => Math.Pow(10, l / 10)));
        var earside = side.ToEarside();
        var channel = m_channels[side];
        Deliver(() => channel.Raise(earside, points));
        if (side == 0)
        {
          var stream = new[] { new StreamRmsPoint((int)m_clock.ElapsedMilliseconds, rms, rms + gain) };
          Deliver(() => m_rmsStreams[0].Raise(earside, stream));
        }
      }
      lock (m_lock)
        if (IsRunning && ReferenceEquals(timer, m_timer))
          timer.Change(Period, Timeout.Infinite);
    }

    private void Deliver(Action raise)
    {
      if (Dispatcher == null)
        raise();
      else
        Dispatcher.BeginInvoke((Action)(() =>
        {
          if (IsRunning)
            raise();
        }));
    }

    private class ChannelMeasurement : IMeasurement
    {
      public event NewMeasurementDataDelegate NewDataAvailable;

      public void Raise(Earside earside, ProbePoint[] points) => NewDataAvailable?.Invoke(earside, points);
    }

    private class RmsStream : IRmsStreamMeasurement
    {
      public event RmsStreamDataDelegate NewRmsDataAvailable;

      public void Raise(Earside earside, StreamRmsPoint[] points) => NewRmsDataAvailable?.Invoke(earside, points);
    }
  }
}
