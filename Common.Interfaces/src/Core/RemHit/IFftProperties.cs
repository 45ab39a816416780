using System.Windows.Threading;


namespace Common.Interfaces.Core.RemHit
{
    /// <summary>
    /// Interface to a FFT global parameters.
    /// </summary>
    public interface IFftProperties
    {
        /// <summary>
        /// Minimum frequency to be measured.
        /// </summary>
        int MinFrequency { get; set; }
        /// <summary>
        /// Maximum frequency to be measured.
        /// </summary>
        int MaxFrequency { get; set; }

        /// <summary>
        /// Octave divider.
        /// </summary>
        int OctaveDivider { get; set; }

        /// <summary>
        /// Fill in missing bins in the measured spectrum.
        /// </summary>
        bool FillEmptyBins { get; set; }

        /// <summary>
        /// Number of calculation refreshes per second / measurements samples per second (upper limit)
        /// </summary>
        int TransformsPerSecond { get; set; }

        /// <summary>
        /// Gets total latency introduced by the FFT after a microphone samples an audio. Used to align between younder measurement and the input.
        /// </summary>
        double Latency { get; }

        /// <summary>
        /// Microphone Channel (0 or 1) track by the measurement
        /// </summary>
        int Channel { get; set; } // 0/1 - REM32, 2 - REM33
        
        /// <summary>
        /// The GUI thread dispatcher synchronizes the measured "Completed()" event 
        /// across the measured objects such as <see cref="IFftMeasurement"/> and <see cref="ISpeakerCalibrator"/>.
        /// </summary>
        Dispatcher Dispatcher { get; set; }
    }
}
