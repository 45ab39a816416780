namespace Cores.AudCore;

/// <summary>
/// Holds the external audio stream that a channel plays in external streaming mode, for the audio
/// engine to read from.
/// </summary>
internal class ExternalAudioStreamWrapper
{
}
