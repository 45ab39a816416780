namespace Common.Interfaces.Core.RemHit
{
    /// <summary>
    /// Interface for a FFT measurement, a module that captures the FFT results and provides them to the measurement.
    /// </summary>
    public interface IFftMeasurement : IFftProperties, IMeasurement, System.IDisposable
    {
        /// <summary>
        /// Starts the measurement.
        /// </summary>
        void Start();
        /// <summary>
        /// Stops the measurement.
        /// </summary>
        void Stop();
        /// <summary>
        /// True while the measurement runs.
        /// </summary>
        bool IsRunning { get; }

        /// <summary>For bypassing Fft</summary>
        bool IsEnabled { set; get; }
    }
}
