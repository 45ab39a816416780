namespace Common.Interfaces.Core.Hit
{
    /// <summary>
    /// Could find out if the test supports "MSC" feature: Setting variable gains before measurement in order to find a gain where the input saturates.
    /// </summary>
    public interface IHitTestMsc
    {
        /// <summary>
        /// Starts MSC measurement (if the measurement supports the feature).
        /// </summary>
        void StartMsc();

        /// <summary>
        /// Current state is MSC measurement.
        /// </summary>
        bool IsMsc { get; }
    }
}
