using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Cores.Core.Aud
{
    /// <summary>
    /// Where a signal channel plays: an output of the device, the transducer on it and the ear.
    /// Two channels are equal when all three match.
    /// </summary>
    public class OutputChannel : IOutputChannel
    {
        public OutputChannel(OutputType outputType, ITransducer transducer, Earside earside)
        {
            OutputType = outputType;
            Transducer = transducer;
            Earside = earside;
        }

        public OutputType OutputType { get; }

        public ITransducer Transducer { get; }

        public Earside Earside { get; }

        public object Clone()
        {
            return new OutputChannel(OutputType, Transducer, Earside);
        }

        public bool Equals(IOutputChannel other)
        {
            return other != null && other.OutputType == OutputType && other.Earside == Earside && Equals(other.Transducer?.Id, Transducer?.Id);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IOutputChannel);
        }

        public override int GetHashCode()
        {
            return ((int)OutputType * 397) ^ (int)Earside ^ (Transducer?.Id?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return $"{OutputType}/{Transducer?.Id}/{Earside}";
        }
    }
}
