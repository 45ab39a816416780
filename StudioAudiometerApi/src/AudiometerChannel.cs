/*
 * Wraps one signal channel of the audiometer as a bindable channel object, reading and writing
 * signal, frequency, level, pulse and input settings straight through to the channel the
 * audiometer holds at this index. The output and ear-side setters call Update, which rebuilds the
 * channel's output routing inside a SuspendUpdate scope. Update then stops playback and
 * re-announces LevelRange and CanPlay. Change events from the channel and from the audiometer
 * service are turned into this object's own notifications. A change of input or signal type on the
 * channel re-registers the VU meter callback and resets the input gain to 0.
 */
using System;
using System.ComponentModel;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Cores.Core.Aud;
using Seldavex.MvvmTools.Helpers.Implementations;
using Studio = Common.Interfaces.Enums;

namespace StudioAudiometerApi
{
   internal class AudiometerChannel : PropertyChangeHelper, IAudiometerChannel
   {
      protected readonly AudiometerService m_audService;
      private readonly IAudiometer m_audiometer;
      /// <summary>
      /// When true, Update switches playback back on after every re-routing instead of leaving it
      /// off.
      /// </summary>
      private readonly bool m_externalStreaming;
      /// <summary>
      /// -120 is the VU level shown whenever no live meter reading applies; it is restored on stop
      /// and on non-microphone inputs.
      /// </summary>
      private double m_vuMeterLevel = -120d;
      private OutputType m_outputType;
      private OutputType m_outputType2;
      private Earside m_earside;
      private Earside m_earside2;

      internal AudiometerChannel(AudiometerService audService, int index, IAudiometer audiometer, bool externalStreaming = false)
      {
         m_audService = audService;
         Index = index;
         m_audiometer = audiometer;
         m_externalStreaming = externalStreaming;

         // Index 0 starts on the left ear and any other index on the right, with the second output
         // on the opposite ear.
         m_earside = index == 0 ? Earside.Left : Earside.Right;
         m_earside2 = m_earside.Opposite();

         // These subscriptions keep CanPlay, LevelRange, InputGain and the VU meter in step with
         // the service and the channel.
         m_audService.PropertyChanged += OnAudiometerPropertyChanged;
         Channel.PropertyChanged += OnChannelPropertyChanged;
      }

      public int Index { get; }

      /// <summary>
      /// Looked up on every access, so it always reflects the channel object the audiometer
      /// currently holds at Index.
      /// </summary>
      private ISignalChannel Channel => m_audiometer.Channels[Index];

      internal void Update()
      {
         // Playback is switched off before the routing changes and only comes back on for external
         // streaming.
         IsPlaying = false;

         // Captured before re-routing so CanPlay is raised only when it actually changes.
         var lastCanPlay = CanPlay;
         using (new SuspendUpdate(m_audiometer))
         {
            var transducer = m_audService.FindTransducer(m_outputType);
            // A mono transducer on the first output forces the left ear, whatever Earside holds.
            var earside = transducer.Flags.IsMono() ? Earside.Left : m_earside;

            // A single output is used when no second output is set, or when the first transducer
            // is mono, in which case Output2 is ignored. Example: Output stereo and Output2
            // defined gives a list with both outputs, each on its own ear side.
            if (m_outputType != OutputType.Undefined &&
                (m_outputType2 == OutputType.Undefined || transducer.Flags.IsMono()))
            {
               Channel.OutputChannel = new OutputChannel(m_outputType.ToStudio(), transducer, earside.ToStudio());
            }
            else
            {
               // The list is rebuilt from empty. If only Output2 is defined, it holds just that
               // output on Earside2.
               Channel.OutputChannels.Clear();
               if (m_outputType != OutputType.Undefined)
                  Channel.OutputChannels.Add(new OutputChannel(m_outputType.ToStudio(), transducer, earside.ToStudio()));

               if (m_outputType2 != OutputType.Undefined)
                  Channel.OutputChannels.Add(new OutputChannel(m_outputType2.ToStudio(),
                        m_audService.FindTransducer(m_outputType2), m_earside2.ToStudio()));
            }
         }

         OnPropertyChanged(nameof(LevelRange));
         if (lastCanPlay != CanPlay)
            OnPropertyChanged(nameof(CanPlay));

         if (m_externalStreaming)
            IsPlaying = true;

         m_audService.LogDebug($"Channel[{Index}].Update: Output: {Channel.OutputChannel.OutputType}/{Channel.OutputChannel.Transducer.Id}, Side: {Earside}, Signal: {Signal}, Freq: {Frequency}, IsPlaying: {IsPlaying}");
      }

      #region IAudiometerChannel
      public SignalType Signal
      {
         get => Channel.SignalType.ToApi();
         set
         {
            // InputGain is re-announced because a signal type change arriving from the channel
            // also runs UpdateVuMeter, which resets the gain to 0.
            if (SetProperty(value, Signal, () => { Channel.SignalType = value.ToStudio(); }))
               OnPropertyChanged(nameof(InputGain));
         }
      }

      public SignalType? ProxySignal
      {
         get => Channel.ProxySignalType?.ToApi();
         set
         {
            if (SetProperty(value, ProxySignal, () => { Channel.ProxySignalType = value?.ToStudio(); }))
               OnPropertyChanged(nameof(InputGain));
         }
      }

      public int Frequency
      {
         get => Channel.Frequency;
         set
         {
            // The channel's Min/MaxLevel can depend on frequency, and LevelRange reads them on
            // every access.
            if (SetProperty(value, Frequency, () => { Channel.Frequency = value; }))
               OnPropertyChanged(nameof(LevelRange));
         }
      }

      public OutputType Output
      {
         get => m_outputType;
         // Routing setters call Update only when the value really changes.
         set { if (SetProperty(value, ref m_outputType)) Update(); }
      }

      public Earside Earside
      {
         get => m_earside;
         set { if (SetProperty(value, ref m_earside)) Update(); }
      }

      public OutputType Output2
      {
         get => m_outputType2;
         set { if (SetProperty(value, ref m_outputType2)) Update(); }
      }

      public Earside Earside2
      {
         get => m_earside2;
         set { if (SetProperty(value, ref m_earside2)) Update(); }
      }

      public bool IsPulsed
      {
         // Only the Pulse type counts as pulsed; any other pulse type reads as not pulsed.
         get => Channel.PulseType == PulseType.Pulse;
         set
         {
            // False maps to PulseType.tone, so clearing the flag also discards any other pulse
            // type.
            SetProperty(value, IsPulsed, () => { Channel.PulseType = value
               ? PulseType.Pulse
               : PulseType.tone;
            });
         }
      }

      public double GetMaxLevel(int frequency, SignalType signalType = SignalType.Undefined) =>
         Channel.GetMaxLevel(frequency, signalType.ToStudio());

      /// <summary>
      /// A new tuple is built from the channel on each read, so it has no cached state.
      /// </summary>
      public Tuple<double, double> LevelRange => new Tuple<double, double>(Channel.MinLevel, Channel.MaxLevel);

      public double Level
      {
         get => Channel.Level;
         set { SetProperty(value, Level, () => { Channel.Level = value; }); }
      }

      /// <summary>
      /// At least one output must be defined and resolve to a transducer through GetTransducer.
      /// Example: Output Undefined with Output2 defined and known is valid.
      /// </summary>
      private bool IsOutputValid => (Output != OutputType.Undefined || Output2 != OutputType.Undefined) &&
                                    ((Output != OutputType.Undefined && m_audService.GetTransducer(Output) != null) ||
                                     (Output2 != OutputType.Undefined &&
                                      m_audService.GetTransducer(Output2) != null));

      public bool CanPlay => m_audService.IsActive && IsOutputValid;

      public bool IsPlaying
      {
         get => Channel.IsSignalPresented;
         set
         {
            // When playback is not allowed, any request is turned into a stop. Only a refused
            // start is logged.
            if (!CanPlay)
            {
               if(value == true)
                  m_audService.LogDebug($"Channel[{Index}].IsPlaying: CanPlay is False");

               value = false;
            }
            SetProperty(value, IsPlaying, () => { Channel.IsSignalPresented = value; });
            // Checked after the write, so a stop or a start the channel did not take resets the
            // meter to -120.
            if (!IsPlaying) InputVuMeterLevel = -120d;
         }
      }

      public bool IsAux
      {
         get => Channel.ProxySignalType == Studio.SignalType.BinauralTone;
         set
         {
            // Setting true forces the proxy signal to BinauralTone. Setting false clears the proxy
            // signal to null.
            SetProperty(value, IsAux, () =>
            {
               Channel.ProxySignalType = value ? Studio.SignalType.BinauralTone : (Studio.SignalType?) null;
            });
         }
      }

      public int InputChannel
      {
         get => Channel.InputChannel;
         set
         {
            SetProperty(value, InputChannel, () => { Channel.InputChannel = value; });
         }
      }

      public double InputGain
      {
         get => Channel.InputGain;
         set
         {
            SetProperty(value, InputGain, () => { Channel.InputGain = value; });
         }
      }

      /// <summary>
      /// Runs on input or signal type changes. It publishes the new gain range, re-registers the
      /// meter and sets gain 0 through the InputGain setter, which writes it to the channel.
      /// </summary>
      private void UpdateVuMeter()
      {
         OnPropertyChanged(nameof(InputGainRange));

         SubscribeVUMeter();
         InputGain = 0;
      }

      public Tuple<double, double> InputGainRange => new Tuple<double, double>(Channel.InputGainRange.Item1, Channel.InputGainRange.Item2);

      public double InputVuMeterLevel
      {
         get => m_vuMeterLevel;
         set
         {
            SetProperty(value, ref m_vuMeterLevel);
         }
      }

      private void SubscribeVUMeter()
      {
         var vuMeter = m_audiometer.VuMeter;

         if (vuMeter != null)
         {
            // Unregistering first prevents a second registration when the input type changes
            // between microphones.
            vuMeter.UnRegisterCallback(OnVuLevelChanged);

            switch (Channel.InputType)
            {
               // Only the four microphone inputs feed the meter. Any other input deactivates it
               // and shows -120.
               case InputType.Mic1:
               case InputType.Mic2:
               case InputType.InputMic3:
               case InputType.InputMic4:
                  vuMeter.RegisterCallback(Channel.InputType, OnVuLevelChanged);
                  vuMeter.IsActive = true;
                  break;
               default:
                  InputVuMeterLevel = -120d;
                  vuMeter.IsActive = false;
                  break;
            }
         }

      }

      private void OnVuLevelChanged(InputType inputType, double level)
      {
         // Readings are shifted up by 12.5 for display; for example -40 shows as -27.5.
         InputVuMeterLevel = level + 12.5;
      }

      #endregion IAudiometerChannel

      private void OnChannelPropertyChanged(object sender, PropertyChangedEventArgs args)
      {
         // Property names are matched as plain strings against the channel's notifications.
         switch (args.PropertyName)
         {
            case "InputType":
            case "SignalType":
               UpdateVuMeter();
               break;
            case "InputGain":
               OnPropertyChanged(nameof(InputGain));
               break;
         }

      }

      private void OnAudiometerPropertyChanged(object sender, PropertyChangedEventArgs args)
      {
         switch (args.PropertyName)
         {
            case "IsActive":
               OnPropertyChanged(nameof(CanPlay));
               // The VU callback dropped here is registered again only by SubscribeVUMeter, that
               // is, on the next input or signal type change.
               if(!m_audiometer.IsActive)
               {
                  var vuMeter = m_audiometer.VuMeter;
                  vuMeter?.UnRegisterCallback(OnVuLevelChanged);
               }

               break;
            // A level scale change alters the channel's Min/MaxLevel, so LevelRange is
            // re-announced.
            case "LevelScale":
               OnPropertyChanged(nameof(LevelRange));
               break;
         }
      }
   }
}
