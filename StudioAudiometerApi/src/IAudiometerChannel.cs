/*
 * One output channel of the service. It covers the signal (with an optional proxy signal),
 * frequency, level and level range, and two output/ear pairs. It also covers pulsing, playback
 * state, and input channel, gain and VU level. Property changes are raised through
 * INotifyPropertyChanged. GetMaxLevel's signal defaults to Undefined; the streaming service reads
 * it per frequency.
 */
using System;
using System.ComponentModel;

namespace StudioAudiometerApi
{
    public interface IAudiometerChannel : INotifyPropertyChanged
    {
        int Index { get; }

        SignalType Signal { get; set; }
        SignalType? ProxySignal { get; set; }

        int Frequency { get; set; }

        double Level { get; set; }
        Tuple<double, double> LevelRange { get; }

        double GetMaxLevel(int frequency, SignalType signalType = SignalType.Undefined);

        OutputType Output { get; set; }

        Earside Earside { get; set; }
        OutputType Output2 { get; set; }

        Earside Earside2 { get; set; }
        bool IsPulsed { get; set; }

        bool CanPlay { get; }

        bool IsPlaying { get; set; }

        int InputChannel { get; set; }
        double InputGain { get; set; }
        Tuple<double, double> InputGainRange { get; }
        double InputVuMeterLevel { get; }
        bool IsAux { get; set; }
    }
}
