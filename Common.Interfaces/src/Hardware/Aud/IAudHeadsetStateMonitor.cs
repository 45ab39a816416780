namespace Common.Interfaces.Hardware.Aud
{
    /// <summary>
    /// Hardware that monitors the audiometry headset state provides this interface.
    /// </summary>
    public interface IAudHeadsetStateMonitor
    {
        /// <summary>
        /// Gets or sets state monitoring enabled state.
        /// </summary>
        bool IsActive { get; set; }
    }
}
