/*
 * Declares talk-forward settings. It covers microphone selection, input and aux gains with their
 * ranges, output level and range, a save-default flag and an input VU level, all observable.
 */
using System;
using System.ComponentModel;
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Core.Aud
{
    public interface ITalkForward : INotifyPropertyChanged
    {
        bool IsActive { get; set; }
        int MicrophoneNumber { get; }
        int MicrophoneIndex { get; set; }
        /// <summary>
        /// These ranges are reference Tuple&lt;double, double&gt; pairs.
        /// </summary>
        Tuple<double, double> InputGainRange { get; }
        double InputGain { get; set; }
        IStreamingDeviceInfo AuxDevice { get; set; }
        Tuple<double, double> AuxInputGainRange { get; }
        double AuxInputGain { get; set; }
        Tuple<double, double> LevelRange { get; }
        double Level { get; set; }
        bool SaveDefaultLevel { get; set; }
        double InputVuMeterLevel { get; }
    }
}
