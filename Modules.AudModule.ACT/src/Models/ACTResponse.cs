/*
 * Names the three outcomes a trial response can be scored as.
 */
namespace Modules.AudModule.ACT.Models
{
    public enum ACTResponse
    {
        Hit,
        Miss,
        FalseAlarm
    }
}
