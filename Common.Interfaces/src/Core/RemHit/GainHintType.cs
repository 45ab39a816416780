/*
 * Gain hint categories numbered by position, so Undefined is 6 rather than 0.
 */
namespace Common.Interfaces.Core.RemHit
{
    public enum GainHintType
    {
        Normal,
        Low,
        High,
        None,
        UNHIDE,
        VeryHigh,
        Undefined
    }
}
