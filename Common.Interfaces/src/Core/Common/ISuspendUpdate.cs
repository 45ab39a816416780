namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// Lets a caller batch several changes and apply them in one update.
    /// </summary>
    public interface ISuspendUpdate
    {
        // Call to avoid continuous updates
        void SuspendUpdate();

        /// <summary>
        /// Resume update
        /// </summary>
        /// <param name="doUpdate">Set to true to do object's update on resume, false to avoid</param>
        void ResumeUpdate(bool doUpdate = true);

        /// <summary>
        /// Returns true if update was suspended
        /// </summary>
        bool IsUpdateSuspended { get; }
    }
}
