using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using vc.cppcli.modopts;

#pragma warning disable CS0612
#pragma warning disable CS0618

namespace Cores.AudCore
{
  /// <summary>
  /// Represents a single output signal channel
  /// </summary>
  public partial class BaseSignalChannel : ISignalChannel
  {
    #region Private Fields...
    // Notifies when a property changes (Part of INotifyPropertyChanged)
    public virtual event PropertyChangedEventHandler PropertyChanged;

    // The audiometer that owns this channel
    protected IAudiometer m_audiometer;

    // The index into the Signals array in the Audiometer object
    protected int m_index;

    // Current input channel (0, 1 or 2)
    protected int m_inputChannel;

    // If both inputs are being used (0, and 1) then swap (and 1, and 0)
    protected bool m_swapInputChannels;

    // Level (dB-SPL or dN/mm2) of the current waveform
    protected double m_level;
    
      // Minimum calibration level of the current waveform
    protected double m_minLevel;
      // Maximum calibration level of the current waveform
    protected double m_maxLevel;

    // True if the signal is active
    protected bool m_isActive;

    // True if the signal is presented
    protected bool m_isSignalPresented;

    // Pulse or continuous
    protected PulseType m_pulseType;

    // Fundamental signal type of this signal
    protected SignalType m_signalType;

    // IF the signal type is Mixed then its ProxySignalType is the upcast Microphone type as needed (for the Waveform object settings) 
    protected SignalType? m_proxySignalType;

    // Represents the recording front end hardware device input type
    protected InputType m_inputType;

    // Internal input gains for the input channels
    protected ObservableCollection<double> m_inputGains;

    // The frequency of the signal in Hertz
    protected int m_frequency;

    // The microphone index (0 or 1)
    protected int m_microphoneIndex;

    // When true expect to hear the sound
    protected bool m_isSoundAudible;

    // Reference count used to suspend updates
    protected int m_suspendUpdateDepth;

    // Flags indicating which parameters need updating before a signal can be played
    protected SignalUpdateFlags m_updateFlags;

    // Internal collection of output channels
    protected ObservableCollection<IOutputChannel> m_outputChannels;

    // Type of speech equalization
    protected SpeechEqType? m_equalizerType;
    #endregion

    #region Internal/Protected...
    protected double? m_maxSplLimit;

    protected IExternalAudioStream m_externalAudioStream;

      // Flag true if we own the Producer object
    internal bool m_ownProducer;

      // *Signal - Audio signal producer object for each phone
    internal unsafe CPixAudioProducer* m_signalProducer;
    internal unsafe CPixConvertProducer* m_convertProducer;
    internal unsafe CPixFilteredProducer* m_filteredProducer;
    internal unsafe CPixGainFilter* m_gainFilter;
    #endregion

    #region Construction...
    public unsafe BaseSignalChannel(IAudiometer audiometer, int index)
    {
      m_ownProducer = false; m_signalProducer = null; m_convertProducer = null; m_filteredProducer = null;  m_gainFilter = null;
      m_index = index;
      m_audiometer = audiometer;
      m_minLevel = -10;
      m_maxLevel = 120;
      m_signalType = SignalType.Speech;

      // Input type is resolved once at construction, and InputType has no setter.
      m_inputType = GetInputType();

      m_inputChannel = 0;
      m_swapInputChannels = false;

      m_inputGains = new ObservableCollection<double>();
      // Two gain slots, one per physical input; channel 2 (both) maps onto these.
      m_inputGains.Add(0);  // default to 0 dB boost
      m_inputGains.Add(0);  // default to 0 dB boost
      m_inputGains.CollectionChanged += OnInputGainCollectionChanged;
      
      m_outputChannels = new ObservableCollection<IOutputChannel>();
      m_outputChannels.CollectionChanged += OnOutputChannelsCollectionChanged;

      m_frequency = 1000;

      m_pulseType = PulseType.Pulse;

      m_isSignalPresented = false;
      m_isSoundAudible = false;

    }
    #endregion

    #region Properties...
    // True if active, this signal is continuously playing
    public virtual bool IsActive 
    { 
      get { return m_isActive; }
      set 
      {
        if (m_isActive != value) 
        {
          m_isActive = value;
          if (value == true)
          {
            // Starting playback clears pending flags, since activation sets up the audio chain
            // itself.
            m_updateFlags = 0;
            ActivateAudio();
          }
          else
          {
            // Level is reset to 0 on deactivation without clamping or notifying, so the next Level
            // set is compared against 0.
            m_level = 0;
            DeactivateAudio();
          }
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActive"));
        }
      } 
    }

      // List of output transducers for this channel
    public virtual IList<IOutputChannel> OutputChannels => m_outputChannels;

      // The first entry in the OutputChannels list (see above) or null if the list is empty
      // NOTE: Setting to null will clear the list, setting a non-null value will set the value at index 0
    public virtual IOutputChannel OutputChannel
    {
      get 
      { 
        var channel = m_outputChannels.Count == 0 ? null : m_outputChannels[0];
        GC.KeepAlive(this);
        return channel;
      }

      set
      {
        // Returns early when nothing changes, so the output, monitor, equalization and min/max
        // flags are not raised when the same transducer is assigned again.
        if ((m_outputChannels.Count == 0 && value == null) ||
            (m_outputChannels.Count == 1 && object.Equals(m_outputChannels[0], value)))
        {
          GC.KeepAlive(this);
          return; // no change in state
        }

        // Clear then Add each raise CollectionChanged; suspending merges them into one Update when
        // the scope ends.
        using (new SuspendUpdate(this))
        {
          if (m_outputChannels.Count == 1)
          {
            if (value == null) m_outputChannels.Clear();
            else m_outputChannels[0] = value;
          }
          else
          {
            if (m_outputChannels.Count != 0)
              m_outputChannels.Clear();
            if (value != null)
              m_outputChannels.Add(value);
          }

          m_updateFlags |= SignalUpdateFlags.OutputChannel | SignalUpdateFlags.Monitor | SignalUpdateFlags.Equalization | SignalUpdateFlags.MinMaxLevels;
        }
      }
    }

    // True if has outputs associated with it
    public bool HasOutput => m_outputChannels.Count != 0;

    #region Min/Max Levels...

      // The current signal level
    public virtual double Level 
    { 
      get { return m_level; }
      set
      {
        double minAllowed = m_minLevel;
        // The 1.5 dB of headroom above MaxLevel keeps the sound input level above zero at the top
        // of the range; for example, MaxLevel 120 allows a Level of up to 121.5.
        double maxAllowed = m_maxLevel + 1.5 /* <== add enough to make sure the sound input level > 0 */;

        if (value < minAllowed) value = minAllowed;
        if (value > maxAllowed) value = maxAllowed;

        if (m_level != value) 
        {
          m_level = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Level"));
          m_updateFlags |= SignalUpdateFlags.Level;
          Update();
        }
      }
    }

      // Minimum sound pressure level allowed
    public virtual double MinLevel 
    { 
      get { return m_minLevel; } 
      set
      {
        if (m_minLevel != value)
        {
          m_minLevel = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MinLevel"));
        }
      }
    }

      // Maximum sound pressure level allowed
    public virtual double MaxLevel 
    { 
      get { return m_maxLevel; } 
      set
      {
        if (m_maxLevel != value)
        {
          m_maxLevel = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MaxLevel"));
        }
      }
    }

      // Compute the what the maximum output level can be with out outloud distortion
    protected double GetMaxLevel(IOutputChannel outputChannel)
    {
      return this.GetMaxLevel(outputChannel, -1, SignalType.Undefined, null);
    }

      // Compute the what the maximum output level can be with out outloud distortion
    public virtual double GetMaxLevel(int frequency, SignalType signalType, AudioMode? audioMode)
    {
      if (signalType == SignalType.Undefined)
        signalType = SignalType;

      // With no non-null output channels the result stays double.MaxValue, meaning no limit
      // applies.
      double maxLevel = double.MaxValue;  // start with a really big number

      foreach (var outputChannel in m_outputChannels)
      {
        if (outputChannel != null)
        {
          var maxLevelChan = GetMaxLevel(outputChannel, frequency, signalType, audioMode);
          if (maxLevelChan < maxLevel) maxLevel = maxLevelChan;
        }
      }

      GC.KeepAlive(this);
      return maxLevel;
    }

      // The upper limit on the SPL which cannot be exceeded, this will limit the max audio level
    public virtual double? MaxSplLimit 
    { 
      get { return m_maxSplLimit; }
      set
      {
        if (object.Equals(m_maxSplLimit, value))
        {
          GC.KeepAlive(this);
          return; // no change in state
        }
        m_maxSplLimit = value;
        m_updateFlags |= SignalUpdateFlags.MinMaxLevels;
        Update();
      }
    }

    #endregion

    #region Misc Properties...
    // True if the signal is presented
    public virtual bool IsSignalPresented 
    {
      get { return m_isSignalPresented; }
      set
      {
        if (m_isSignalPresented != value)
        {
          m_isSignalPresented = value;
          // A presented signal starts audible; the pulse filter then switches audibility while
          // it plays.
          IsSoundAudible = value;
          m_updateFlags |= SignalUpdateFlags.IsSignalPresented;
          Update();
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSignalPresented"));
        }
      }
    }

    // Pulse or CW pulse
    public virtual PulseType PulseType 
    {
      get { return m_pulseType; }
      set
      {
        if (m_pulseType != value)
        {
          m_pulseType = value;
          m_updateFlags |= SignalUpdateFlags.PulseType;
          Update();
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PulseType"));
        }
      }
    }

      // Returns the current SignalType
    public virtual SignalType SignalType
    {
      get { return m_signalType; }
      set
      {
        if (m_signalType != value)
        {
          m_signalType = value;
          m_updateFlags |= SignalUpdateFlags.Level | SignalUpdateFlags.SignalType | SignalUpdateFlags.MinMaxLevels;
          Update();
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SignalType"));
        }
      }
    }

      // IF the signal type is Mixed then its ProxySignalType is the lower order upcast Microphone type as needed (for the Waveform object settings) 
    public virtual SignalType? ProxySignalType
    {
      get { return m_proxySignalType; }
      set
      {
        if (object.Equals(value, m_proxySignalType))
        {
          GC.KeepAlive(this);
          return; // no change in state
        }
        m_proxySignalType = value;
        m_updateFlags |= SignalUpdateFlags.Level | SignalUpdateFlags.SignalType | SignalUpdateFlags.MinMaxLevels;
        Update();
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProxySignalType"));
      }
    }
    #endregion

    #region Input Settings...
    // The current input channel
    public virtual int InputChannel
    {
      get { return m_inputChannel; }
      set
      {
        if (m_inputChannel != value)
        {
          m_inputChannel = value;
          // Selecting any new input drops the stereo swap, so the swap has to be set again after a
          // channel change.
          m_swapInputChannels = false;
          m_updateFlags |= SignalUpdateFlags.InputChannel;
          Update();
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("InputChannel"));
          // InputGain is raised too because the gain shown depends on which slot the selected
          // channel reads.
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("InputGain"));
        }
      }
    }

      // If Stereo (i.e. both input channels) then swap them to give opposite ear association
    public virtual bool SwapInputChannels
    {
      get { return m_swapInputChannels; }
      set
      {
        if (m_swapInputChannels != value)
        {
          m_swapInputChannels = value;
          m_updateFlags |= SignalUpdateFlags.InputChannel;
          Update();
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SwapInputChannels"));
        }
      }
    }

      // The interface type for the recording front end hardware device, represents the recording front end hardware device input type
    public virtual InputType InputType => m_inputType;

      // The currently selected input gain
    public virtual double InputGain
    {
      get
      { 
        // Channel 2 means both inputs, and its gain reads from slot 0, so InputGains must always
        // hold two entries.
        var rval = m_inputGains[m_inputChannel >= 2 ? 0 : m_inputChannel]; 
        GC.KeepAlive(this);
        return rval;
      }

      set
      {
        // With both inputs selected, both gains are written together; each write raises the
        // collection handler once.
        if (m_inputChannel == 2)
        { 
          if (m_inputGains[0] == value && m_inputGains[1] == value)
          {
            GC.KeepAlive(this);
            return; // no change in state
          }

          m_inputGains[0] = value;
          m_inputGains[1] = value;
        }
        else
        {
          if (m_inputGains[m_inputChannel] == value)
          {
            GC.KeepAlive(this);
            return; // no change in state
          }

          m_inputGains[m_inputChannel] = value;
        }

        m_updateFlags |= SignalUpdateFlags.InputGain;
        Update();
      }
    }

      // Input gains for each of the input channels
    public virtual IList<double> InputGains => m_inputGains;

      // Get the input gain range, in dB
    public virtual (double, double) InputGainRange
    {
      get
      {
        // DownstreamProcessing: Microphone allowed gain for attenuation of the recording channel in the CPix client
        var rval = (-20.0/*MicGainMinDb*/, 20.0/*MicGainMaxDb*/);
        GC.KeepAlive(this);
        return rval;
      }
    }
    #endregion

    #region Other Signal Parameters...

      // The frequency of the signal in Hertz, only FREQ_PURE_TONE and FREQ_MASKING_NOISE signals use this
    public virtual int Frequency
    {
      get
      {
        return m_frequency;
      }
      set
      {
        if (m_frequency != value)
        {
          m_frequency = value;
          m_updateFlags |= SignalUpdateFlags.Level | SignalUpdateFlags.IsSignalPresented | SignalUpdateFlags.Frequency | SignalUpdateFlags.Equalization | SignalUpdateFlags.MinMaxLevels;
          Update();
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Frequency"));
        }
      }
    }

      // True if sound should be audible
    public bool IsSoundAudible 
    {
      get { return m_isSoundAudible; }
      internal set
      {
        if (m_isSoundAudible != value)
        {
          m_isSoundAudible = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSoundAudible"));
        }
      }
    }

      // The index of this channel's position in the collection on IAudiometer.SignalChannels (returned by methods such as IAudiometer.CreateSignalChannel(int) and IAudiometer.CreateSignalChannel(string), read only)
    public virtual int Index 
    { 
      get { return m_index; } 
    }

      // The microphone index (0 or 1)
    public int MicrophoneIndex
    {
      get { return m_microphoneIndex; }
      internal set
      {
        if (m_microphoneIndex != value)
        {
          m_microphoneIndex = value;
          Update(SignalUpdateFlags.InputType);
        }
      }
    }
    #endregion
    #endregion
 
    #region Update Flags...
      // Update transducer calibration
    public virtual void CalibrationChanged()
    {
      m_updateFlags |= SignalUpdateFlags.Level | SignalUpdateFlags.MinMaxLevels;
      Update();
    }

      // Suspend computing updates
    public virtual void SuspendUpdate()
    {
      ++m_suspendUpdateDepth;
    }

      // Stop suspending updates, update if there are any changes
    public virtual void ResumeUpdate(bool doUpdate)
    {
      if (m_suspendUpdateDepth > 0)
      {
        // Never reached because of the guard above; extra Resume calls are ignored silently rather
        // than thrown.
        if (--m_suspendUpdateDepth < 0)
          throw new Exception("SignalChannel: Resume called more times than suspend");

        // Pending flags are applied only when the outermost Resume passes doUpdate true; otherwise
        // they wait for the next Update.
        if (m_suspendUpdateDepth == 0 && m_updateFlags != 0 && doUpdate == true)
          Update();
      }
    }

      // True if updated suspended
    public bool IsUpdateSuspended
    {
      get { return m_suspendUpdateDepth > 0; }
    }

      // Flags of the parameters that need updating
    public SignalUpdateFlags UpdateFlags
    {
      get { return m_updateFlags; }
      set
      {
        if (m_updateFlags != value)
        {
          m_updateFlags = value;
          // Assigning zero clears pending work without starting an update.
          if (value != 0)
            Update();
        }
      }
    }
    #endregion

    #region Equalization..

      // Type of speech equalization
    public virtual SpeechEqType? EqualizerType 
    {
      get { return m_equalizerType; }
      set
      {
        if (object.Equals(m_equalizerType, value))
        {
          GC.KeepAlive(this);
          return; // no change in state
        }

        m_equalizerType = value;
        m_updateFlags |= SignalUpdateFlags.Equalization | SignalUpdateFlags.MinMaxLevels;
        Update();
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EqualizerType"));
      }
    }

      // Loads an equalization curve
    public virtual bool SetEqualization(IEqualization equalization, int crossFadeTime, bool force)
    {
      return false;
    }

      // Get the external audio stream
    public virtual IExternalAudioStream ExternalAudioStream
    {
      get { return m_externalAudioStream; }
      set { m_externalAudioStream = value; }
    }

      // Updates the transducer equalization
    protected virtual void UpdateTransducerEqualization() 
    {
    }
    #endregion

    #region Other stuff...
    protected void Update(SignalUpdateFlags flags)
    {
      m_updateFlags |= flags;
      Update();
    }

    protected virtual void Update()
    {
      // Changes made while inactive or suspended only collect flags; they are applied when
      // activation or the final Resume triggers Update.
      if (m_isActive == true && m_suspendUpdateDepth <= 0)
      {
        lock (this) //ensure multiple threads not trying to load the same resources at the same time
        {
          // Equalization is reloaded before the audiometer update so it uses the new curve.
          if ((m_updateFlags & SignalUpdateFlags.Equalization) != 0)
            UpdateTransducerEqualization();

          var flags = m_updateFlags;
          // Changing to pulsed while a signal is presented forces a presentation refresh and marks
          // the sound audible.
          if ((flags & SignalUpdateFlags.PulseType) != 0 && m_isSignalPresented == true && m_pulseType == PulseType.Pulse)
          {
            m_updateFlags = flags | SignalUpdateFlags.IsSignalPresented;

            if (m_isSoundAudible == false)
            {
              m_isSoundAudible = true;
              PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSoundAudible"));
            }
          }
            
          m_audiometer.Update();
        }
      }
    }

    protected void OnOutputChannelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      m_updateFlags |= SignalUpdateFlags.OutputChannel | SignalUpdateFlags.Monitor | SignalUpdateFlags.Equalization | SignalUpdateFlags.MinMaxLevels;
      Update();
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OutputChannel"));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OutputChannels"));
    }

    protected void OnInputGainCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Bitwise test of (channel+1) against (index+1): channel 0 matches slot 0, channel 1 matches
      // slot 1, channel 2 (binary 11) matches both slots. Reset events (index -1) never match.
      if (((InputChannel + 1) & (e.NewStartingIndex + 1)) != 0)
      {
        m_updateFlags |= SignalUpdateFlags.InputGain;
        Update();
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("InputGain"));
      }

      // Slot 1 reports InputGain[1]; every other index, including -1 from a Reset, reports
      // InputGain[0].
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(e.NewStartingIndex == 1 ? "InputGain[1]" : "InputGain[0]"));
      GC.KeepAlive(this);
    }

    protected void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public override string ToString()
    {
      string rval = string.Format("[{0}->{1}] {2}", Index, InputChannel, SignalType);
      if (ProxySignalType != null)
        rval += string.Format(" ({0})", ProxySignalType);
      rval += string.Format(" {0}Hz {1:0.0}dB -> ", Frequency, Level);
      foreach (var ch in OutputChannels)
        rval += string.Format("({0}, {1}, {2})", ch.Earside, ch.OutputType, ch.Transducer?.Id ?? "");
      rval += string.Format(" {0}", IsSignalPresented ? "On" : "Off");
      GC.KeepAlive(this);
      return rval;
    }

      // Interface to this audiometer's DeviceRef Device
    protected IHardwareDevice Device
    {
      get
      {
        var device = m_audiometer.Hardware.Device;
        GC.KeepAlive(this);
        return device;
      }
    }
    #endregion

    #region Audio Interface
    internal unsafe CPixAudioProducer* Producer
    {
      get
      {
        return m_signalProducer;
      }
      set
      {
        if (m_signalProducer != value)
        {
          m_signalProducer = value;
          // The filtered producer is rewired to the new source so the filter chain keeps reading
          // the current producer.
          if (m_filteredProducer != null)
            m_filteredProducer->SetSource(value);
          GC.KeepAlive(this);
        }
      }
    }
    internal unsafe void ActivateAudio()
    {
      if (m_filteredProducer != null)
      {
        // Buffering is done before the gain filter is attached, so the filter is in place when
        // playback starts.
        m_filteredProducer->Buffer();
        m_filteredProducer->SetFilter((CPixAudioFilter*)m_gainFilter, false);
      }
      GC.KeepAlive(this);
    }
    #endregion
  }
}
