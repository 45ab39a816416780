/*
 * Disposable contract that raises ArgumentsReceived with string arrays once
 * ListenForArgumentsFromSuccessiveInstances has been called.
 */
using System;

namespace Seldavex.MvvmTools.Services.Interfaces
{
    public interface ISingleAplicationArgumentProvider : IDisposable
    {
        event Action<string[]> ArgumentsReceived;
        void ListenForArgumentsFromSuccessiveInstances();
    }
}
