/*
 * Public contract of an audiometer service. It covers activation and hardware description, and the
 * standard and level scale. It lists the available outputs, signals, frequencies and transducers,
 * with transducer choice per output. It also exposes the channel array, custom signals, media
 * player, talk-forward and monitor parts, the LED, a device error event, and suspending and
 * resuming updates. AudiometerApi deactivates and disposes the current service whenever it creates
 * a new one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace StudioAudiometerApi
{
    public interface IAudiometerService : INotifyPropertyChanged, IDisposable
    {
        bool IsActive { get; set; }
        string HardwareName { get; }
        string HardwareSerial { get; }

        string GetHardwareText(bool shortFormat = false);

        StandardType Standard { get; set; }

        LevelScaleType LevelScale { get; set; }

        IList<OutputType> Outputs { get; }
        IList<SignalType> Signals { get; }
        IList<int> Frequencies { get; }

        IList<IAudiometerTransducer> AllTransducers { get; }
        IList<IAudiometerTransducer> GetTransducers(OutputType outputType);
        /// <summary>
        /// Returns whether the change was accepted; the streaming service marks its offsets stale
        /// only when this is true.
        /// </summary>
        bool SetTransducer(OutputType outputType, IAudiometerTransducer transducer);
        IAudiometerTransducer GetTransducer(OutputType outputType);

        bool IsHandswitchDown { get; }

        int ChannelNumber { get; }
        IAudiometerChannel[] Channels { get; }
        void SetCustomSignal(SignalType signalType, string filePath, double levelOffset = 0);

        IAudiometerMediaPlayer MediaPlayer { get; }
        IAudiometerTalkForward TalkForward { get; }

        IAudiometerMonitor Monitor { get; }

        bool SetLed(Earside earside);

        event Action<uint, string> DeviceError;

        void SuspendUpdates();
        void ResumeUpdates();

    }
}
