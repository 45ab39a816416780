/*
 * Declares a signal as a SignalType paired with an ear side.
 */
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
    public interface ISignal
    {
        SignalType Signal { get; }
        Earside Earside { get; }
    }
}
