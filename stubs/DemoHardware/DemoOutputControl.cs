// Stand-in for the output stage of a measuring device (the part of DemoHardware that plays): it
// keeps the signal, level, frequency, input and output gains it is given and tells the demo FFT
// control what is heard in each band. The device's speaker (in the test box, or in the room) is
// the right side of the output, whose gain the HIT tests step; every microphone hears it. Its
// latency is one analysis block of the FFT control.
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Hardware.DemoHardware
{
  internal class DemoOutputControl : IOutputControl, IPlaybackControl
  {
    /// <summary>Level [dB SPL] each band hears while nothing plays.</summary>
    public const double NoiseFloor = 0.0;

    private readonly DemoDevice m_device;
    private readonly double[] m_outputGain = new double[2];
    private readonly double[] m_inputGain = new double[2];
    private int m_suspendDepth;

    public DemoOutputControl(DemoDevice device)
    {
      m_device = device;
    }

    public IList<OutputType> Outputs => m_device.Outputs;
    public OutputType OutputType { get; set; }
    public SignalType SignalType { get; set; }
    public Earside EnableOutput { get; set; } = Earside.Both;
    public int Frequency { get; set; } = 1000;
    public double Level { get; set; }
    public double MaxLevel => m_device.GetMaxLevel(OutputType, SignalType, Frequency);
    public bool IsPlaying { get; set; }
    public IMediaPlayer WavePlayer => null;
    public IMediaPlayer CdPlayer => null;
    public bool IsActive { get; private set; }
    public double PlaybackLatency => m_device.GetInterface<IFftControl>().Latency;
    public double LevelLatency => 0;
    public IFftMeasurement SignalFftMeasurement => null;

    public void Activate() => IsActive = true;

    public void Deactivate()
    {
      IsPlaying = false;
      IsActive = false;
    }

    /// <summary>
    /// Channel 0 or 1 sets one input gain; any other channel sets both.
    /// </summary>
    public void SetInputGain(double gain, int channel = 2)
    {
      for (int i = 0; i < 2; i++)
        if (channel == i || channel > 1)
          m_inputGain[i] = gain;
    }

    public double GetInputGain(int channel = 2) => m_inputGain[Math.Min(channel, 1)];

    public void SetOutputGain(Earside earside, double gain)
    {
      for (int i = 0; i < 2; i++)
        if (earside.Includes(i))
          m_outputGain[i] = gain;
    }

    // The demo speaker is flat: equalization, compressor and beeps change nothing that is heard.
    public void SetSignalEqualization(IEqualization equalization, Earside esrside = Earside.Both) { }
    public void SetOutputEqualization(int index, IEqualization equalization, Earside esrside = Earside.Both) { }
    public void SetOutputEqualization(IEqualization equalization, Earside esrside = Earside.Both) { }
    public void SetCompressor(double? threshold, double? ratio = null, double? gain = null, double? attackTime = null, double? releaseTime = null) { }
    public void Beep(int frequency, int number = 2, int period = 125, double gain = -12.0) { }

    /// <summary>
    /// The level [dB SPL] the speaker gives in each band: the played level with the input and
    /// output gains of the right side; a tone or narrow band puts it into the band nearest its
    /// frequency, any other signal spreads it evenly over all bands; the bands it leaves out, and
    /// all of them while the speaker is silent, hear the noise floor.
    /// </summary>
    public double[] Hear(IList<int> bands)
    {
      var heard = bands.Select(b => NoiseFloor).ToArray();
      if (!IsActive || !IsPlaying || !EnableOutput.Includes(Earside.Right) || SignalType.IsSilent() || bands.Count == 0)
        return heard;
      var level = Level + m_inputGain[1] + m_outputGain[1];
      if (SignalType.IsFrequencyDependent())
      {
        var nearest = bands.Select((b, i) => (i, d: Math.Abs(Math.Log((double)b / Frequency)))).OrderBy(p => p.d).First().i;
        heard[nearest] = level;
        return heard;
      }
      var perBand = level - 10 * Math.Log10(bands.Count);
      return bands.Select(b => perBand).ToArray();
    }

    public void SuspendUpdate() => m_suspendDepth++;

    public void ResumeUpdate(bool doUpdate = true)
    {
      if (m_suspendDepth > 0)
        m_suspendDepth--;
    }

    public bool IsUpdateSuspended => m_suspendDepth > 0;

    public void Dispose() => Deactivate();
  }
}
