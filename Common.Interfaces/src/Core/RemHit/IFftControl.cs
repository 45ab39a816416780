using System;
using System.ComponentModel;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Common.Interfaces.Core.RemHit
{
    /// <summary>
    /// Interface to a FFT control, a module that captures the data from a microphone
    /// and computes the frequency spectrum in a given format (based on <see cref="IFftProperties"/> settings)
    /// Result are provided to measurements ( <see cref="IMeasurement"/> ) that subscribe to the <see cref="IMeasurement.NewDataAvailable"/> event.
    /// <example> 
    /// <para>Example to capture the data in octaves from 100 to 10000 Hz using both input microphones:</para>
    ///     var fftCore = FftCore.Instance; // FFT Core instance
    ///     fftCore.OctaveDivider = 1;
    ///     fftCore.MinFrequency = 100;
    ///     fftCore.MaxFrequency = 10000;
    ///     fftCore.Measurement[0].NewDataAvailable += (EventHandler&lt;FftEventArgs&gt;)(o, e) => {  print(e.GainPoints()); };
    ///     fftCore.Measurement[1].NewDataAvailable += (EventHandler&lt;FftEventArgs&gt;)(o, e) => {  print(e.GainPoints()); };
    ///     fftCore.Activate();
    ///     fftCore.Start();
    /// </example>
    /// </summary>
    public interface IFftControl : IFftProperties, INotifyPropertyChanged, IDisposable
    {
        /// <summary>The number of the FFT core, reasonable values are 2 and 3. Associates the FFT Core with Multi-channe capture device</summary>
        int CoreNumber { get; }

        /// <summary>Array of measurements provided by the FFT Core <see cref="IMeasurement"/></summary>
        IMeasurement[] Measurement { get; }
        /// <summary>
        /// RMS streams provided by the core.
        /// </summary>
        IRmsStreamMeasurement[] RmsStreamMeasurement { get; }

        /// <summary>Sample stream controller</summary>
        ISampleStreamControl SampleStreamControl { get; }

        /// <summary>The type of microphone system the FFT Core is connected to</summary>
        MicrophoneSystem MicrophoneSystem { get; }

        /// <summary>
        /// Returns false when activation failed.
        /// </summary>
        bool Activate();
        /// <summary>
        /// Undoes Activate.
        /// </summary>
        void Deactivate();

        /// <summary>
        /// Starts capture for one ear, or both by default.
        /// </summary>
        void Start(Interfaces.Enums.Earside earside = Interfaces.Enums.Earside.Both);
        /// <summary>
        /// Stops capture.
        /// </summary>
        void Stop();
        /// <summary>
        /// True while capture runs.
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Flags, so modes can be combined.
        /// </summary>
        GainControlMode ProbeGainControlMode { get; set; }
        /// <summary>
        /// Same flags as the probe mode, for the reference mic.
        /// </summary>
        GainControlMode ReferenceGainControlMode { get; set; }
        /// <summary>
        /// Sets the gain of one probe channel.
        /// </summary>
        void SetProbeGain(int channel, double gain);
        /// <summary>
        /// Gain of one probe channel.
        /// </summary>
        double GetProbeGain(int channel);

        /// <summary>This method allows the user to define different config if the Fft is running independently</summary>
        void AddFilter(FilterType filter, int frequency, double gain, double bandwidthOrQ = 1.0, bool isQ = false);

        /// <summary>RemHit implements it, used by playback code for determining where to play and how much delay to compensate</summary>
        IHardware Hardware { get; }

        /// <summary>Total latency in seconds introduced by the FFT after a microphone samples an audio,
        /// which can be used to align measured data with playback</summary>
        double Latency { get; }
    }
}
