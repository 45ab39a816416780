/*
 * Disposable service contract that accepts tasks, either plainly or as async tasks, each with an
 * optional Dispatcher.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Seldavex.MvvmTools.Services.Interfaces
{
    public interface IIdleTaskMangerService : IDisposable
    {
        void AddTask(Task task, Dispatcher dispatcher = null);
        void AddAsyncTask(Task task, Dispatcher dispatcher = null);
    }
}
