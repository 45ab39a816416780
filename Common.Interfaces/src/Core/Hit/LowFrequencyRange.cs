/*
 * Lower frequency limits equal to their values; Auto is 100, Undefined 0.
 */
namespace Common.Interfaces.Core.Hit
{
    public enum LowFrequencyRange
    {
        Undefined = 0,
        Auto = 100,
        D125 = 125,
        D150 = 150,
        D200 = 200,
        D250 = 250,
        D300 = 300
    }
}
