/*
 * Classifies an AudiometerMode through extension predicates, each comparing it with fixed enum
 * members. IsLikeNormal builds on IsStreaming, and some members overlap.
 */
namespace Common.Interfaces.Core.Aud
{
    public static class AudiometerModeExtensions
    {
        public static bool IsNormal(this AudiometerMode mode)
        {
            return (mode == AudiometerMode.Normal);
        }

        /// <summary>
        /// Streaming modes behave like normal mode.
        /// </summary>
        public static bool IsLikeNormal(this AudiometerMode mode)
        {
            return (mode == AudiometerMode.Normal || mode.IsStreaming());
        }

        public static bool IsStreaming(this AudiometerMode mode)
        {
            // Only these two members count as streaming, so any other mode is false here and,
            // unless it is Normal, in IsLikeNormal.
            return (mode == AudiometerMode.ExternalStreaming || mode == AudiometerMode.SharedStreaming);
        }

        public static bool IsPlayback(this AudiometerMode mode)
        {
            return (mode == AudiometerMode.Playback);
        }

        public static bool IsCalibration(this AudiometerMode mode)
        {
            // DirectCalibration passes both this check and IsDirectCalibration.
            return (mode == AudiometerMode.Calibration || mode == AudiometerMode.DirectCalibration);
        }

        public static bool IsDirectCalibration(this AudiometerMode mode)
        {
            return (mode == AudiometerMode.DirectCalibration);
        }

        /// <summary>
        /// Only Playback takes its target level from outside.
        /// </summary>
        public static bool IsExternalTargetLevel(this AudiometerMode mode)
        {
            // Gives the same result as IsPlayback for every mode.
            return (mode == AudiometerMode.Playback);
        }
    }
}
