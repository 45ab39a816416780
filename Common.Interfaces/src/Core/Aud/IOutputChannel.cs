/*
 * Declares an output channel as an ear side, output type and transducer, which is cloneable and
 * equatable.
 */
using System;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
    public interface IOutputChannel : ICloneable, IEquatable<IOutputChannel>
    {
        Earside Earside { get; }
        OutputType OutputType { get; }
        ITransducer Transducer { get; }
    }
}
