/*
 * Declares the audio core: settable hardware and standard, transducer and custom-signal managers,
 * and a settable preferred-transducer lookup delegate.
 */
using System;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Common.Interfaces.Core.Aud
{
    public interface IAudCore
    {
        IHardware Hardware { get; set; }
        AudStandard Standard { get; set; }

        ITransducerManager TransducerManager { get; }
        ICustomSignalManager CustomSignalManager { get; }
        Func<TransducerType, int, string> GetPreferredTransducer { get; set; }
    }
}
