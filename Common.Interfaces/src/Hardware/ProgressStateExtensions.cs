namespace Common.Interfaces.Hardware
{
    /// <summary>
    /// Extension methods for the progress state
    /// </summary>
    public static class ProgressStateExtensions
    {
        /// <summary>
        /// Checks if the given progresstate is an error state
        /// </summary>
        /// <param name="state">Progress state to check</param>
        /// <returns>True if the given state is an error state, false if not</returns>
        public static bool IsError(this ProgressState state)
        {
            // Only these four failures count as errors; any other state is treated as a non-error.
            return state == ProgressState.FileError
                || state == ProgressState.CommunicationError
                || state == ProgressState.WriteError
                || state == ProgressState.VerificationError;
        }
    }
}
