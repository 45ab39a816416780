/*
 * Monitor levels for signal, masking and talk-back, each with its own range and enable switch;
 * changes are raised through INotifyPropertyChanged.
 */
using System;
using System.ComponentModel;

namespace StudioAudiometerApi
{
    public interface IAudiometerMonitor : INotifyPropertyChanged
    {
        Tuple<double, double> SignalLevelRange { get; }
        double SignalLevel { get; set; }

        Tuple<double, double> MaskingLevelRange { get; }
        double MaskingLevel { get; set; }

        Tuple<double, double> TalkBackLevelRange { get; }
        double TalkBackLevel { get; set; }

        bool IsSignalEnabled { get; set; }
        bool IsMaskingEnabled { get; set; }
        bool IsTalkBackEnabled { get; set; }
    }
}
