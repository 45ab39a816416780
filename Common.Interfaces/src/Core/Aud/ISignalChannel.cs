/*
 * Declares one signal channel. It covers its index and active flag, signal and proxy type, and
 * input selection and gains. It also covers the output channel chosen from OutputChannels, level
 * with its range and SPL limit, frequency, presentation, pulse and equalization, with change
 * notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
    public interface ISignalChannel : INotifyPropertyChanged, ISuspendUpdate
    {
        int Index { get; }
        bool IsActive { get; set; }
        SignalType SignalType { get; set; }
        SignalType? ProxySignalType { get; set; }

        InputType InputType { get; }
        int InputChannel { get; set; }
        bool SwapInputChannels { get; set; }
        double InputGain { get; set; }
        IList<double> InputGains { get; }
        (double, double) InputGainRange { get; }

        IList<IOutputChannel> OutputChannels { get; }

        IOutputChannel OutputChannel { get; set; }
        double Level { get; set; }
        double MinLevel { get; }
        double MaxLevel { get; }
        /// <summary>
        /// frequency is required, while signalType defaults to SignalType.Undefined and audioMode
        /// to null when omitted.
        /// </summary>
        double GetMaxLevel(int frequency, SignalType signalType = SignalType.Undefined, AudioMode? audioMode = null);
        double? MaxSplLimit { get; set; }

        int Frequency { get; set; }
        bool IsSignalPresented { get; set; }
        bool IsSoundAudible { get; }

        PulseType PulseType { get; set; }

        void CalibrationChanged();

        SpeechEqType? EqualizerType { get; set; }
        /// <summary>
        /// crossFadeTime defaults to 0 and force to false, and the bool result reports success.
        /// </summary>
        bool SetEqualization(IEqualization equalization, int crossFadeTime = 0, bool force = false);
        IExternalAudioStream ExternalAudioStream { get; set; }
    }

}
