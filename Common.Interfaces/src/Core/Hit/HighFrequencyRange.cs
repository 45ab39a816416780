/*
 * Upper frequency limits whose values equal the frequency named; Auto is 20000 and Undefined 0.
 */
namespace Common.Interfaces.Core.Hit
{
    public enum HighFrequencyRange
    {
        Undefined = 0,
        Auto = 20000,
        D8000 = 8000,
        D10000 = 10000,
        D12000 = 12000,
        D14000 = 14000,
        D16000 = 16000
    }
}
