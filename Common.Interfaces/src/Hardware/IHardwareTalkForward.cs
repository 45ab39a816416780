/*
 * Declares talk-forward capabilities and a settable enable switch.
 */
namespace Common.Interfaces.Hardware
{
    public interface IHardwareTalkForward
    {
        TalkForwardCaps Capabilities { get; }
        bool IsEnabled { get; set; }
    }
}
