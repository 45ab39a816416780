/*
 * Holds the settings for an audio output (signal type, level, frequency, output port, enabled
 * ears, input and output gains) together with unmanaged pointers to CPixAudio pipeline objects.
 * Each property setter that really changes a value sets a ChangeFlags bit in m_changeFlags and
 * then calls Update(). SuspendUpdate and ResumeUpdate keep a nesting counter, so a batch of
 * changes can end in a single Update when the outermost resume runs. The constructor must find an
 * IRoutedHardwareDevice on the hardware or it throws. Dispose deactivates and disposes the players
 * before the shared native cleanup in OnFinalize, while the finalizer runs only that cleanup.
 */
namespace Cores.RemHit
{
  using static CPixAudio;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Diagnostics.CodeAnalysis;
  using System.Diagnostics.Contracts;
  using System.Runtime.ExceptionServices;
  using System.Runtime.InteropServices;
  using Common.Interfaces.Core.Aud;
  using Common.Interfaces.Core.Common;
  using Common.Interfaces.Core.RemHit;
  using Common.Interfaces.Enums;
  using Common.Interfaces.Hardware;
  using ToolsClr.Players;
  using CodeContract = System.Diagnostics.Contracts.Contract;

  public unsafe partial class OutputControl :
    IOutputControl, IPlaybackControl
  {
    private bool m_isActive;
    private bool m_isPlaying;
    private int m_frequency;
    private CPixAudioAPI m_audioApi;
    private SignalType m_signalType;
    private double m_level;
    private OutputType m_outputType;
    private OutputType m_oldOutputType;
    private IList<OutputType> m_outputTypes;
    private Earside m_enabledOutput;
    private double m_maxLevel;

    IHardware m_hardware;
    IRoutedHardwareDevice m_device;

    CPixAudioDevices* m_pixAudioDevices;
    CPixAudio* m_pixAudio;
    CPixAudioMixer* m_audioMixer;
    CPixConvertProducer* m_convertProducer;
    CPixAudioProducer* m_signalProducer;
    bool m_ownSignalProducer;
    CPixGainFilter* m_inputGainFilter;
    CPixCompressorFilter* m_compressorFilter;
    CPixEqualizer* m_inEqualizerFilter;
    CPixEqualizer*[] m_outEqualizerFilters;
    CPixFilteredProducer* m_filteredInputProducer;
    AudioFftMeasurement m_signalFftMeasurement;

    CPixFilteredProducer* m_beepProducer;
    CPixAudioMux* m_muxProducer;
    CPixEqualizer.CEqData*[] m_inEqData;
    CPixEqualizer.CEqData*[][] m_outEqData;
    /// <summary>
    /// Two entries: index 0 is the left ear and index 1 the right, as SetOutputGain writes them.
    /// </summary>
    double[] m_outputGain;
    /// <summary>
    /// Index 0 and 1 are the two input channels; GetInputGain and UpdateInputGain read only these
    /// two entries.
    /// </summary>
    double[] m_inputGains;
    bool m_deviceFound;

    IntPtr m_hwnd;

    /// <summary>
    /// Bits are ORed in, so several changes made in a row are all recorded until they are applied
    /// together.
    /// </summary>
    int m_changeFlags;

    CPixAudioProducer* CreateProducer(SignalType signal)
    {
      return CreateProducer(signal, -1);
    }

    /// <summary>
    /// Records the flag before running Update, which is what the setters that write m_changeFlags
    /// inline also do.
    /// </summary>
    void Update(ChangeFlags flags)
    {
      m_changeFlags |= (int) flags;
      Update();
    }

    void UpdateInputGain(int channel)
    {
      // With no gain filter created yet, nothing is applied, but the values stay in m_inputGains.
      if (m_inputGainFilter == null)
        return;

      // Channel 0 or 1 updates only that channel; any other value, e.g. -1, pushes both stored
      // gains to the filter.
      if (channel == 0 || channel == 1)
      {
        Module1.GainFilterSetGain(m_inputGainFilter, m_inputGains[channel], channel);
      }
      else
      {
        for (var i = 0; i < 2; ++i)
          Module1.GainFilterSetGain(m_inputGainFilter, m_inputGains[i], i);
      }

      // Keeps this object from being finalized, which would release the native filter, while the
      // native call above is still using it.
      GC.KeepAlive(this);
    }

    ToolsClr.Players.WavePlayer m_wavePlayer;
    ToolsClr.Players.CDPlayer m_cdPlayer;

    void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      var producer = "Producer";
      // Only a change of the "Producer" property rebuilds the producer; other player property
      // changes are ignored.
      if (e.PropertyName == producer)
      {
        UpdateProducer();
      }
    }
    ICustomSignalManager m_customSignalManager;

    public OutputControl(IHardware hardware, IntPtr hwnd) :
      this(hardware, hwnd, false)
    {}

    public OutputControl(IHardware hardware, IntPtr hwnd, [MarshalAs(UnmanagedType.U1)] bool exclusive)
    {
      m_enabledOutput = Earside.Both;
      m_outputGain = new double[2];
      m_inputGains = new double[2];

      // Exclusive mode picks the exclusive WinMM API; either choice is combined with the
      // CPixAudioOnly flag.
      m_audioApi = (exclusive ? CPixAudioAPI.kAudioAPI_WinMMExclusive : CPixAudioAPI.kAudioAPI_WinMM) |
                   CPixAudioAPI.kAudioAPI_CPixAudioOnly;

      m_hardware = hardware;

      // A direct cast is tried first, then the GetInterface lookup, and construction fails if
      // neither yields the routed device.
      var device = hardware.Device as IRoutedHardwareDevice;
      m_device = device;

      if (device == null)
      {
        m_device = hardware.Device.GetInterface<IRoutedHardwareDevice>();
      }

      if (m_device == null)
      {
        throw new Exception("OutputControl:: Cannot get required device implementations");
      }

      m_hwnd = hwnd;
      // Defaults: frequency 1000, level 0, AC1 as both current and previous output type, and no
      // signal type chosen.
      m_frequency = 1000;
      m_level = 0;

      m_outputType = OutputType.AC1;
      m_oldOutputType = OutputType.AC1;
      m_signalType = SignalType.Undefined;
    }

    ~OutputControl()
    {
      // The finalizer passes false, so only OnFinalize runs and the managed players are left
      // alone.
      Dispose(false);
    }

    #region IOutputControl Members

    public virtual IList<OutputType> Outputs
    {
      get
      {
        var ports= m_device.Outputs;
        GC.KeepAlive(this);
        return ports;
      }
    }

    public virtual SignalType SignalType
    {
      get
      {
        return m_signalType;
      }

      set
      {
        // Setters compare first, so assigning the current value sets no flag and triggers no
        // Update.
        if (m_signalType != value)
        {
          m_signalType = value;
          Update(ChangeFlags.SignalType);
        }
      }
    }

    public virtual Earside EnableOutput
    {
      get
      {
        return m_enabledOutput;
      }

      set
      {
        if (m_enabledOutput != value)
        {
          m_enabledOutput = value;
          m_changeFlags |= (int) ChangeFlags.EnabledOutput;
          Update();
        }
      }
    }

    public virtual double Level
    {
      get
      {
        return m_level;
      }

      set
      {
        if (m_level != value)
        {
          m_level = value;

          m_changeFlags |= (int) ChangeFlags.Level;
          Update();
        }
      }
    }

    public virtual OutputType OutputType
    {
      get
      {
        return m_outputType;
      }
      set
      {
        if (m_outputType != value)
        {
          m_outputType = value;
          // The output list is replaced by a one-item list holding only the new output type.
          m_outputTypes = new List<OutputType> { m_outputType};

          m_changeFlags |= (int) ChangeFlags.OutputType;
          Update();
        }
      }
    }

    public virtual double MaxLevel
    {
      get
      {
        return m_maxLevel;
      }
    }

    public virtual bool IsActive
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        return m_isActive;
      }
    }

    public virtual bool IsPlaying
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        return m_isPlaying;
      }

      [param: MarshalAs(UnmanagedType.U1)]
      set
      {
        if (m_isPlaying != value)
        {
          m_isPlaying = value;
          Update(ChangeFlags.Playing);
        }
      }
    }

    public virtual int Frequency
    {
      get
      {
        return m_frequency;
      }

      set
      {
        if (value != m_frequency)
        {
          m_frequency = value;
          m_changeFlags |= (int) ChangeFlags.Frequency;
          Update();
        }
      }
    }

    public virtual IMediaPlayer WavePlayer
    {
      get
      {
        return m_wavePlayer;
      }
    }

    public IMediaPlayer CdPlayer
    {
      get
      {
        return m_cdPlayer;
      }
    }

    public virtual ICustomSignalManager CustomSignalManager
    {
      get
      {
        return m_customSignalManager;
      }

      set
      {
        m_customSignalManager = value;
      }
    }

    public virtual IFftMeasurement SignalFftMeasurement
    {
      get
      {
        // The measurement is created on first access, already enabled.
        if (m_signalFftMeasurement == null)
        {
          m_signalFftMeasurement = new AudioFftMeasurement(0);
          m_signalFftMeasurement.IsEnabled = true;
        }

        GC.KeepAlive(this);
        return m_signalFftMeasurement;
      }
    }

    public virtual double LevelLatency
    {
      get
      {
        var result = m_hardware.Device.LevelLatency;
        GC.KeepAlive(this);
        return result;
      }
    }

    public virtual void SetOutputEqualization(IEqualization equalization, Earside earside)
    {
      SetOutputEqualization(0, equalization, earside);
    }

    #endregion

    public virtual void SuspendUpdate(Action action)
    {
      // A null action returns without touching the suspend counter.
      if (action == null)
      {
        GC.KeepAlive(this);
        return;
      }

      // Suspending first means property changes made inside the action set their flags, and Update
      // runs once when the suspension ends.
      SuspendUpdate();
      // ResumeUpdate runs even if the action throws, so updates do not stay suspended.
      try
      {
        action();
      }
      finally
      {
        ResumeUpdate(true);
      }
    }

    public virtual void SuspendUpdate()
    {
      ++m_isUpdateSuspended;
    }

    public virtual void ResumeUpdate([MarshalAs(UnmanagedType.U1)] bool doUpdate)
    {
      // Example: after two SuspendUpdate calls, the first ResumeUpdate(true) leaves the depth at 1
      // and does nothing; the second brings it to 0 and calls Update.
      var depth = --m_isUpdateSuspended;
      if (depth < 0)
        throw new Exception("Resume called more times than suspend");

      if (depth == 0 && doUpdate)
      {
        Update();
      }
    }

    public bool IsUpdateSuspended
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        return m_isUpdateSuspended > 0;
      }
    }

    public virtual double GetInputGain(int channel)
    {
      // An out-of-range channel falls back to channel 0, so GetInputGain(5) returns the first
      // channel's gain.
      if (channel < 0 || channel >= 2)
        channel = 0;

      return m_inputGains[channel];
    }

    public virtual void SetOutputGain(Earside earside, double gain)
    {
      // Gains must be zero or negative; 0 is allowed, and any positive value throws before any
      // state changes.
      if (gain > 0.0)
        throw new ArgumentException(String.Format("Output gain can only be negative, {0} provided.", gain));

      var changed = false;

      // Earside.Both matches both checks, so one call can set both ears; a side that already holds
      // the gain does not count as a change.
      if (earside.Includes(Earside.Left))
      {
        if (m_outputGain[0] != gain)
        {
          m_outputGain[0] = gain;
          changed = true;
        }
      }

      if (earside.Includes(Earside.Right))
      {
        if (m_outputGain[1] != gain)
        {
          m_outputGain[1] = gain;
          changed = true;
        }
      }

      if (changed)
      {
        // A gain change is flagged as an EnabledOutput change, so it is applied through the same
        // path as enabling or disabling ears.
        m_changeFlags |= (int) ChangeFlags.EnabledOutput;
        Update();
      }
    }

    int m_isUpdateSuspended;

    #region IDisposable Members

    /// <summary>
    /// On .NET Framework this attribute lets corrupted-state exceptions raised during cleanup be
    /// caught inside this method.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        OnDispose();
      }
      else
      {
        OnFinalize();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      // Suppressing finalization stops the finalizer from running OnFinalize a second time after
      // an explicit Dispose.
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
    }

    void OnDispose()
    {
      // Deactivating comes first, then the players are disposed, and the native cleanup shared
      // with the finalizer runs last.
      Deactivate();

      if (m_wavePlayer != null)
      {
        m_wavePlayer.Dispose();
        m_wavePlayer = null;
      }

      if (m_cdPlayer != null)
      {
        m_cdPlayer.Dispose();
        m_cdPlayer = null;
      }

      OnFinalize();
    }
    #endregion
  }
}
