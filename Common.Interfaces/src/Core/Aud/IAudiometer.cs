/*
 * Declares the audiometer contract and its operating modes. It negotiates transducers, frequencies
 * and signal types, each reporting a bool, and exposes per-channel signals in Channels. Monitors,
 * meters, players and patient response are reached from the same object. Activate, Deactivate and
 * IsActive bracket its active state, and the object is disposable.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Common.Interfaces.Core.Aud
{
    /// <summary>
    /// Nine operating modes cover normal testing, calibration, playback, streaming, router,
    /// tinnitus and AcOff, and Mode selects one of them.
    /// </summary>
    public enum AudiometerMode
    {
        Normal,
        Calibration,
        DirectCalibration,
        Playback,
        ExternalStreaming,
        SharedStreaming,
        Router,
        Tinnitus,
        AcOff
    };

    public interface IAudiometer : ISuspendUpdate, IDisposable
    {
        AudiometerMode Mode { get; set; }
        IHardware Hardware { get; }
        IList<OutputType> Outputs { get; }
        bool NegotiateTransducers(IList<ITransducer> transducers);
        bool NegotiateFrequencies(IList<int> frequencies);
        bool NegotiateSignals(IList<SignalType> signalTypes);
        IList<ISignalChannel> Channels { get; }
        AudStandard Standard { get; set; }
        AudioMode AudioMode { get; set; }

        double GetAbsMaxLevel(OutputType outputType, SignalType signalType, int frequency);

        /// <summary>
        /// Only the channel, ear side and transducer are required. Frequency, signal type and audio
        /// mode are nullable and default to null.
        /// </summary>
        double CalculateTargetOffset(ISignalChannel signalChannel, Earside earsdie, ITransducer transducer, int? frequency = null, SignalType? signalType = null, AudioMode? audioMode = null);

        SpeechEqType SpeechEqType { get; set; }

        IHardwareMonitor Monitor { get; }
        IHardwareTalkForward TalkForward { get; }
        IVuMeter VuMeter { get; }
        int MicrophoneNumber { get; }
        int MicrophoneIndex { get; set; }
        IMediaPlayer WavePlayer { get; }
        IMediaPlayer CdPlayer { get; }
        IPatientResponse PatientResponse { get; }
        ICustomSignalManager CustomSignalManager { get; set; }
        bool IsSimulated { get; }

        void Activate();
        void Deactivate();
        bool IsActive { get; }
        void MuteOutputs(bool mute);
        bool IsSignalSuspended { get; set; }
        void Update();
        int PulseOnTime { get; set; }
        int PulseOffTime { get; set; }
        int WarbleModulationFrequency { get; set; }
        int WarbleDeviationPercent { get; set; }
        double PlaybackLatency { get; }
        IStreamingDeviceInfo StreamingDeviceInfo { get; }
        /// <summary>
        /// Reports success as a bool, and the response curve comes back through the ref parameter.
        /// </summary>
        bool GetEqualizerResponse(Earside earside, ref IList<Point> response);

        ILoopbackControl LoopbackControl { get; }
        ITinnitusControl ActivateTinnitusControl(bool activate, bool softReset = false);
    }
}
