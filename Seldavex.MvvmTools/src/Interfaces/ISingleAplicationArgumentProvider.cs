/*
 * Disposable source of string-array ArgumentsReceived events, started by
 * ListenForArgumentsFromSuccessiveInstances.
 */
using System;

namespace Seldavex.MvvmTools.Interfaces;

public interface ISingleAplicationArgumentProvider : IDisposable
{
    event Action<string[]> ArgumentsReceived;

    void ListenForArgumentsFromSuccessiveInstances();
}
