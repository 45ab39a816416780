/*
 * Talk-forward control: activation, optional input VU meter and input gain with its range, and
 * output level with its range; changes are raised through INotifyPropertyChanged.
 */
using System;
using System.ComponentModel;

namespace StudioAudiometerApi
{
    public interface IAudiometerTalkForward : INotifyPropertyChanged
    {
        bool IsActive { get; set; }
        bool HaveInputVuMeter { get; }
        double InputVuMeterLevel { get; }

        bool HaveInputGain { get; }
        Tuple<double, double> InputGainRange { get; }
        double InputGain { get; set; }

        Tuple<double, double> LevelRange { get; }
        double Level { get; set; }
    }
}
