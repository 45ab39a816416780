/*
 * Declares a custom signal: name, tooltip, its custom type and the underlying SignalType.
 */
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
    public interface ICustomSignal
    {
        string Name { get; }
        string ToolTip { get; }
        CustomSignalType SignalType { get; }
        SignalType Signal { get; }
    }
}
