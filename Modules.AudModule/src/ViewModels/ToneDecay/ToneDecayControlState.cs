/*
 * Tone decay control phases: awaiting a push, a release, or presentation.
 */
namespace Modules.AudModule.ViewModels.ToneDecay
{
    public enum ToneDecayControlState
    {
        WaitingForPush,
        WaitingForRelease,
        WaitingToPresent
    }
}
