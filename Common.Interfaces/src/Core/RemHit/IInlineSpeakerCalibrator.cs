using System.ComponentModel;
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Core.RemHit
{
    /// <summary>
    /// Calibrates a speaker from the measured signal against reference points.
    /// </summary>
    public interface IInlineSpeakerCalibrator: INotifyPropertyChanged
    {
        /// <summary>
        /// Measurement that holds the speaker signal.
        /// </summary>
        IFftMeasurement SignalFftMeasurement { get; }

        /// <summary>Start <see cref="SignalFftMeasurement"/></summary>
        void Start();

        /// <summary>Stop <see cref="SignalFftMeasurement"/></summary>
        void Stop();

        /// <summary>
        /// Returns false when calibration failed.
        /// </summary>
        bool Calibrate(ProbePoint[] referencePoints);
        /// <summary>
        /// True while calibrating.
        /// </summary>
        bool IsCalibrating { get; }

        /// <summary>Reset the FFT data in <see cref="SignalFftMeasurement"/></summary>
        void Clear();

        /// <summary>Calculates the differences between <see cref="SignalFftMeasurement"/> object and the reference measurement to determine what <see cref="ISpeakerCalibration"/> is and returns it.</summary>
        ISpeakerCalibration SpeakerCalibration { set; get; }
    }
}
