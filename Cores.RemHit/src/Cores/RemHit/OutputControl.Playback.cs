namespace Cores.RemHit
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.InteropServices;
  using Common.Interfaces.Core.Common;
  using Common.Interfaces.Enums;
  using Common.Interfaces.Hardware;
  using ToolsClr.Players;

  /// <summary>
  /// The playback half: the audio chain (signal producer, converter, input gain, compressor and
  /// equalizers, mixed with the beeps) that Activate builds, and the routed device that Update
  /// drives: level, routing of the played input to each side of the output, mute.
  /// </summary>
  public unsafe partial class OutputControl
  {
    const ChangeFlags AllChanges = ChangeFlags.EnabledOutput | ChangeFlags.Level | ChangeFlags.OutputType | ChangeFlags.Frequency
                                   | ChangeFlags.SignalType | ChangeFlags.Playing | ChangeFlags.Equalization | ChangeFlags.Compressor;

    /// <summary>
    /// Channel value that addresses both channels, as in SetInputGain.
    /// </summary>
    const int BothChannels = 2;

    // Settings made before Activate are kept and applied when the chain is built.
    readonly IEqualization[] m_signalEqualizations = new IEqualization[2];
    IEqualization[][] m_outputEqualizations = new IEqualization[0][];
    double? m_compressorThreshold;
    double? m_compressorRatio;
    double? m_compressorGain;
    double? m_compressorAttackTime;
    double? m_compressorReleaseTime;

    CPixAudio.__CPixDeviceData* m_deviceData;
    CPixAudioFormat* m_format;

    CPixAudioProducer* CreateProducer(SignalType signal, int index)
    {
      if (signal.IsSilent())
        return null;
      if (signal.IsPlayerFile())
        return m_wavePlayer != null ? m_wavePlayer.Producer : null;
      if (signal.IsCd())
        return m_cdPlayer != null ? m_cdPlayer.Producer : null;

      if (signal.IsFile() || signal.IsCustom())
      {
        var file = m_customSignalManager != null ? m_customSignalManager.GetFile(signal) : null;
        if (file == null)
          return null;
        fixed (char* name = file)
          return (CPixAudioProducer*)Module1.MediaFileProducerConstruct(Module1.New<CPixMediaFileProducer>(), name, true);
      }

      // The engine's sound types share their numbers with SignalType.
      var sound = Module1.SoundProducerConstruct(Module1.New<CPixSoundProducer>(), (int)signal, m_format, index);
      Module1.SoundProducerSetFrequency(sound, m_frequency);
      return (CPixAudioProducer*)sound;
    }

    /// <summary>
    /// Puts a new producer for the current signal (and frequency) in front of the converter. The
    /// players keep their own producers; the others belong to this object.
    /// </summary>
    void UpdateProducer()
    {
      if (!m_isActive)
        return;

      var producer = CreateProducer(m_signalType);
      Module1.ConvertProducerSetup(m_convertProducer, producer, m_format);

      if (m_ownSignalProducer && m_signalProducer != null)
        Module1.DeletePointer(m_signalProducer);
      m_signalProducer = producer;
      m_ownSignalProducer = !(m_signalType.IsPlayerFile() || m_signalType.IsCd());
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Applies the changes collected in m_changeFlags. While updates are suspended or the control
    /// is not active the flags stay pending.
    /// </summary>
    void Update()
    {
      if (!m_isActive || IsUpdateSuspended)
        return;

      var flags = (ChangeFlags) m_changeFlags;
      m_changeFlags = 0;

      if ((flags & (ChangeFlags.SignalType | ChangeFlags.Frequency)) != 0)
        UpdateProducer();

      if ((flags & ChangeFlags.Equalization) != 0)
        UpdateEqualizations();

      if ((flags & ChangeFlags.Compressor) != 0)
        UpdateCompressor();

      if ((flags & ChangeFlags.OutputType) != 0 && m_oldOutputType != m_outputType)
      {
        m_device.ClearRoutingValues(m_oldOutputType);
        m_oldOutputType = m_outputType;
      }

      if ((flags & (ChangeFlags.OutputType | ChangeFlags.SignalType | ChangeFlags.Frequency)) != 0)
        m_maxLevel = m_device.GetMaxLevel(m_outputType, m_signalType, m_frequency);

      if ((flags & (ChangeFlags.Level | ChangeFlags.OutputType)) != 0)
        m_device.SetLevel(m_outputType, m_level);

      if ((flags & (ChangeFlags.EnabledOutput | ChangeFlags.OutputType | ChangeFlags.Playing)) != 0)
        UpdateRouting();

      m_device.Apply();
      GC.KeepAlive(this);
    }

    /// <summary>
    /// The chain plays into the device's first USB input. Each side of the output takes it with the
    /// side's output gain as damping while playing and enabled, and the mute damping otherwise.
    /// </summary>
    void UpdateRouting()
    {
      for (var side = 0; side < 2; ++side)
      {
        var on = m_isPlaying && m_enabledOutput.Includes(side == 0 ? Earside.Left : Earside.Right);
        var damping = on ? -m_outputGain[side] : (double) IRoutedHardwareDevice.MuteDamping.MuteDamping;
        m_device.SetRoutingValue(m_outputType | (side == 0 ? OutputType.Left : OutputType.Right), InputType.Usb1, damping);
      }

      if (m_outputTypes == null)
        m_outputTypes = new List<OutputType> { m_outputType };
      m_device.MuteOutputs(m_outputTypes, !m_isPlaying);
      Module1.AudioMixerEnable(m_audioMixer, m_isPlaying);
    }

    void UpdateEqualizations()
    {
      if (m_inEqData == null)
        m_inEqData = new CPixEqualizer.CEqData*[2];
      m_inEqualizerFilter = LoadEqualizer(m_inEqualizerFilter, m_inEqData, m_signalEqualizations);

      var count = m_outputEqualizations.Length;
      if (m_outEqualizerFilters == null || m_outEqualizerFilters.Length < count)
      {
        var filters = new CPixEqualizer*[count];
        var data = new CPixEqualizer.CEqData*[count][];
        for (var i = 0; m_outEqualizerFilters != null && i < m_outEqualizerFilters.Length; ++i)
        {
          filters[i] = m_outEqualizerFilters[i];
          data[i] = m_outEqData[i];
        }
        m_outEqualizerFilters = filters;
        m_outEqData = data;
      }
      for (var i = 0; i < count; ++i)
      {
        if (m_outEqData[i] == null)
          m_outEqData[i] = new CPixEqualizer.CEqData*[2];
        m_outEqualizerFilters[i] = LoadEqualizer(m_outEqualizerFilters[i], m_outEqData[i], m_outputEqualizations[i] ?? new IEqualization[2]);
      }
    }

    /// <summary>
    /// Loads one equalization per side (channel 0 left, 1 right) into the equalizer; a missing
    /// equalizer is made and handed to the filtered producer, which owns it from then on.
    /// </summary>
    CPixEqualizer* LoadEqualizer(CPixEqualizer* equalizer, CPixEqualizer.CEqData*[] data, IEqualization[] equalizations)
    {
      if (equalizer == null)
      {
        equalizer = Module1.EqualizerConstruct(Module1.New<CPixEqualizer>(), true);
        Module1.FilteredProducerAddFilter(m_filteredInputProducer, (CPixAudioFilter*) equalizer, true);
      }

      for (var side = 0; side < 2; ++side)
      {
        if (data[side] == null)
          data[side] = Module1.EqDataConstruct(Module1.New<CPixEqualizer.CEqData>());
        EqualizationCalculator.FillEqData(equalizations[side], data[side]);
        Module1.EqualizerSetData(equalizer, data[side], side, true);
      }
      return equalizer;
    }

    /// <summary>
    /// No threshold switches the compressor off; the other values are set only when given.
    /// </summary>
    void UpdateCompressor()
    {
      if (!m_compressorThreshold.HasValue)
      {
        Module1.CompressorEnable(m_compressorFilter, false);
        return;
      }

      Module1.CompressorSetThreshold(m_compressorFilter, m_compressorThreshold.Value, BothChannels);
      if (m_compressorRatio.HasValue)
        Module1.CompressorSetRatio(m_compressorFilter, m_compressorRatio.Value);
      if (m_compressorGain.HasValue)
        Module1.CompressorSetGain(m_compressorFilter, m_compressorGain.Value);
      if (m_compressorAttackTime.HasValue && m_compressorReleaseTime.HasValue)
        Module1.CompressorSetTimes(m_compressorFilter, m_compressorAttackTime.Value, m_compressorReleaseTime.Value);
      Module1.CompressorEnable(m_compressorFilter, true);
    }

    #region IOutputControl Members

    /// <summary>
    /// Finds the hardware's audio device, builds the chain and the players, and applies every
    /// setting made so far.
    /// </summary>
    public virtual void Activate()
    {
      if (m_isActive)
        return;

      m_pixAudioDevices = Module1.AudioDevicesConstruct(Module1.New<CPixAudioDevices>());
      m_deviceData = Module1.New<CPixAudio.__CPixDeviceData>();
      m_deviceFound = Module1.AudioDevicesFind(m_pixAudioDevices, m_audioApi, m_deviceData);
      if (!m_deviceFound)
      {
        OnFinalize();
        throw new Exception("OutputControl:: Cannot find the audio device of " + m_hardware.Name);
      }

      m_pixAudio = Module1.CreateAudio(m_audioApi);
      m_audioMixer = Module1.AudioMixerConstruct(Module1.New<CPixAudioMixer>(), m_deviceData, (HWND__*) m_hwnd, 0, false);
      m_format = Module1.AudioFormatConstruct(Module1.New<CPixAudioFormat>(), m_device.Frequency, 2, 32, true);

      m_convertProducer = Module1.ConvertProducerConstruct(Module1.New<CPixConvertProducer>());
      m_inputGainFilter = Module1.GainFilterConstruct(Module1.New<CPixGainFilter>(), true);
      m_compressorFilter = Module1.CompressorConstruct(Module1.New<CPixCompressorFilter>(), false);
      m_filteredInputProducer = Module1.FilteredProducerConstruct(Module1.New<CPixFilteredProducer>(), (CPixAudioProducer*) m_convertProducer, (CPixAudioFilter*) m_inputGainFilter, true);
      Module1.FilteredProducerAddFilter(m_filteredInputProducer, (CPixAudioFilter*) m_compressorFilter, true);

      fixed (char* name = m_hardware.AudioDevice)
        m_muxProducer = Module1.MuxConstruct(Module1.New<CPixAudioMux>(), name);
      Module1.MuxAddProducer(m_muxProducer, (CPixAudioProducer*) m_filteredInputProducer, false);

      if (m_wavePlayer == null)
      {
        m_wavePlayer = new WavePlayer();
        m_wavePlayer.PropertyChanged += OnPlayerPropertyChanged;
      }
      if (m_cdPlayer == null)
      {
        m_cdPlayer = new CDPlayer();
        m_cdPlayer.PropertyChanged += OnPlayerPropertyChanged;
      }

      m_isActive = true;
      UpdateInputGain(BothChannels);
      Update(AllChanges);
    }

    /// <summary>
    /// Stops and mutes the output, clears its routing and frees the chain; the settings stay for
    /// the next Activate.
    /// </summary>
    public virtual void Deactivate()
    {
      if (!m_isActive)
        return;

      m_isPlaying = false;
      Update(ChangeFlags.Playing);
      m_device.ClearRoutingValues(m_outputType);
      m_device.Apply();

      m_isActive = false;
      OnFinalize();
    }

    /// <summary>
    /// Channel 0 or 1 sets one input gain; any other channel sets both.
    /// </summary>
    public virtual void SetInputGain(double gain, int channel = BothChannels)
    {
      if (channel == 0 || channel == 1)
      {
        m_inputGains[channel] = gain;
      }
      else
      {
        m_inputGains[0] = gain;
        m_inputGains[1] = gain;
      }
      UpdateInputGain(channel);
    }

    public virtual void SetSignalEqualization(IEqualization equalization, Earside earside = Earside.Both)
    {
      SetEqualization(m_signalEqualizations, equalization, earside);
    }

    /// <summary>
    /// Output equalizer index (0 is the first); null removes the equalization of the side.
    /// </summary>
    public virtual void SetOutputEqualization(int index, IEqualization equalization, Earside earside = Earside.Both)
    {
      if (index >= m_outputEqualizations.Length)
        Array.Resize(ref m_outputEqualizations, index + 1);
      if (m_outputEqualizations[index] == null)
        m_outputEqualizations[index] = new IEqualization[2];

      SetEqualization(m_outputEqualizations[index], equalization, earside);
    }

    void SetEqualization(IEqualization[] equalizations, IEqualization equalization, Earside earside)
    {
      for (var side = 0; side < 2; ++side)
      {
        if (earside.Includes(side == 0 ? Earside.Left : Earside.Right))
          equalizations[side] = equalization;
      }
      Update(ChangeFlags.Equalization);
    }

    public virtual void SetCompressor(double? threshold, double? ratio = null, double? gain = null, double? attackTime = null, double? releaseTime = null)
    {
      m_compressorThreshold = threshold;
      m_compressorRatio = ratio;
      m_compressorGain = gain;
      m_compressorAttackTime = attackTime;
      m_compressorReleaseTime = releaseTime;
      Update(ChangeFlags.Compressor);
    }

    /// <summary>
    /// Mixes number pulses of a tone of period ms each into the output; nothing while not active.
    /// </summary>
    public virtual void Beep(int frequency, int number = 2, int period = 125, double gain = -12.0)
    {
      if (!m_isActive)
        return;

      var tone = Module1.SoundProducerConstruct(Module1.New<CPixSoundProducer>(), (int) SignalType.Tone, m_format, -1);
      Module1.SoundProducerSetTone(tone, frequency, gain);
      var pulse = Module1.PulseFilterConstruct(Module1.New<CPixPulseFilter>(), period, false, number);
      // The mux owns the beep producer, which owns the tone and the pulse filter.
      m_beepProducer = Module1.FilteredProducerConstruct(Module1.New<CPixFilteredProducer>(), (CPixAudioProducer*) tone, (CPixAudioFilter*) pulse, true);
      Module1.MuxAddProducer(m_muxProducer, (CPixAudioProducer*) m_beepProducer, true);
      GC.KeepAlive(this);
    }

    /// <summary>
    /// The latency of the signal FFT measurement, 0 while there is none.
    /// </summary>
    public virtual double PlaybackLatency
    {
      get
      {
        return m_signalFftMeasurement != null ? m_signalFftMeasurement.Latency : 0.0;
      }
    }

    #endregion

    /// <summary>
    /// Frees the native chain; runs from Dispose, the finalizer and Deactivate, and frees no
    /// managed object.
    /// </summary>
    void OnFinalize()
    {
      if (m_muxProducer != null)
      {
        Module1.MuxDestruct(m_muxProducer);
        Module1.DeletePointer(m_muxProducer);
        m_muxProducer = null;
        m_beepProducer = null;
      }
      // The filtered producer owns its filters.
      Free(ref m_filteredInputProducer);
      m_inputGainFilter = null;
      m_compressorFilter = null;
      m_inEqualizerFilter = null;
      for (var i = 0; m_outEqualizerFilters != null && i < m_outEqualizerFilters.Length; ++i)
        m_outEqualizerFilters[i] = null;
      FreeEqData(m_inEqData);
      if (m_outEqData != null)
        foreach (var data in m_outEqData)
          FreeEqData(data);

      Free(ref m_convertProducer);
      if (m_ownSignalProducer)
        Free(ref m_signalProducer);
      m_signalProducer = null;
      Free(ref m_format);
      if (m_audioMixer != null)
      {
        Module1.AudioMixerDestruct(m_audioMixer);
        Free(ref m_audioMixer);
      }
      Free(ref m_pixAudio);
      if (m_pixAudioDevices != null)
      {
        Module1.AudioDevicesDestruct(m_pixAudioDevices);
        Free(ref m_pixAudioDevices);
      }
      Free(ref m_deviceData);
      m_deviceFound = false;
    }

    static void FreeEqData(CPixEqualizer.CEqData*[] data)
    {
      if (data == null)
        return;
      for (var i = 0; i < data.Length; ++i)
      {
        if (data[i] != null)
        {
          Module1.EqDataDestruct(data[i]);
          Module1.DeletePointer(data[i]);
          data[i] = null;
        }
      }
    }

    static void Free<T>(ref T* pointer) where T : unmanaged
    {
      if (pointer != null)
      {
        Module1.DeletePointer(pointer);
        pointer = null;
      }
    }
  }
}
