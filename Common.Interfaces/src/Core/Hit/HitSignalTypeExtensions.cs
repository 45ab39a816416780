/*
 * Reports a signal type as frequency dependent only when it is Tone.
 */
namespace Common.Interfaces.Core.Hit
{
    public static class HitSignalTypeExtensions
    {
        public static bool IsFrequencyDependent(this HitSignalType signal)
        {
            return signal == HitSignalType.Tone;
        }
    }
}
