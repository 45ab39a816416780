/*
 * Disposable service accepting Tasks through AddTask or AddAsyncTask. In both, the dispatcher
 * argument defaults to null.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Seldavex.MvvmTools.Interfaces;

public interface  IIdleTaskMangerService : IDisposable
{
    void AddTask(      Task task, Dispatcher dispatcher = null);
    void AddAsyncTask( Task task, Dispatcher dispatcher = null);
}
