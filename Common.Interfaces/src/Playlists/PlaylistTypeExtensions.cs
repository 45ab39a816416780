/*
 * Decides which playlist types each feature may use by comparing only against RemSignal and
 * SpeechMaterial, so any other type passes every Can check.
 */
namespace Common.Interfaces.Playlists
{
    /// @brief Contains extension methods for the PlaylistType enum
    public static class PlaylistTypeExtensions
    {
        public static bool CanUseWithAudiometry(this PlaylistType t)
        {
            return t != PlaylistType.RemSignal;
        }

        public static bool ShouldUseWithAudiometry(this PlaylistType t)
        {
            // Only speech material is preferred here, a narrower rule than CanUseWithAudiometry,
            // which accepts every type except RemSignal.
            return t == PlaylistType.SpeechMaterial;
        }

        public static bool CanUseWithRem(this PlaylistType t)
        {
            return t != PlaylistType.SpeechMaterial;
        }

        public static bool CanUseWithMhaHls(this PlaylistType t)
        {
            // Rules out both types that the audiometry and REM checks each exclude on their own.
            return t != PlaylistType.RemSignal
                && t != PlaylistType.SpeechMaterial;
        }
    }
}
