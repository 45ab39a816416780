/*
 * Filter shapes accepted by IFftControl.AddFilter, numbered by position from 0.
 */
namespace Common.Interfaces.Core.RemHit
{
    public enum FilterType
    {
        Peak,
        LowPass,
        HighPass,
        LowShelf,
        HighShelf,
        Notch,
        Bandpass,
        OneThird
    }
}
