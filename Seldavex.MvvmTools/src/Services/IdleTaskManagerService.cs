using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Seldavex.MvvmTools.Services.Interfaces;

namespace Seldavex.MvvmTools.Services
{
    /// <summary>
    /// Runs queued tasks once the dispatcher is idle: a task added with AddTask runs on the
    /// dispatcher thread, one added with AddAsyncTask is started on the thread pool. After Dispose
    /// nothing more runs.
    /// </summary>
    public class IdleTaskManagerService : IIdleTaskMangerService
    {
        private volatile bool m_isDisposed;

        public void AddTask(Task task, Dispatcher dispatcher = null) => Queue(task, dispatcher, t => t.RunSynchronously());

        public void AddAsyncTask(Task task, Dispatcher dispatcher = null) => Queue(task, dispatcher, t => t.Start());

        private void Queue(Task task, Dispatcher dispatcher, Action<Task> run)
        {
            if (m_isDisposed || task == null)
                return;
            dispatcher = dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
            {
                if (!m_isDisposed && task.Status == TaskStatus.Created)
                    run(task);
            }));
        }

        public void Dispose() => m_isDisposed = true;
    }
}
