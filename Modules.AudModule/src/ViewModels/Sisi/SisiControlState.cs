/*
 * Three phases of a SISI test control: waiting, presenting, ending.
 */
namespace Modules.AudModule.ViewModels.Sisi
{
    public enum SisiControlState
    {
        Waiting,
        Present,
        Ending
    }
}
