/*
 * Five values, numbered 0 to 4 in declaration order.
 */
namespace Modules.VROAModule.ViewModels
{
    public enum TestModeEntry
    {
        Manual,
        Screen,
        Automatic,
        Conditioning,
        VideoOnly,
    }
}
