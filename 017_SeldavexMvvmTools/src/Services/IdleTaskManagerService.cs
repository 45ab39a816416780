using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;
using Seldavex.MvvmTools.Services.Interfaces;

namespace Seldavex.MvvmTools.Services
{
    /// <summary>
    /// Runs work once the program is idle: queued on the dispatcher (the caller's when none is
    /// given) below every input and render. Disposing drops the work not yet started.
    /// </summary>
    public class IdleTaskManagerService : IIdleTaskMangerService
    {
        private readonly List<DispatcherOperation> m_pending = new List<DispatcherOperation>();
        private bool m_isDisposed;

        /// <summary>
        /// The task runs on the dispatcher's thread.
        /// </summary>
        public void AddTask(Task task, Dispatcher dispatcher = null) => Queue(task.RunSynchronously, dispatcher);

        /// <summary>
        /// The task is started from the dispatcher's thread and runs on the thread pool.
        /// </summary>
        public void AddAsyncTask(Task task, Dispatcher dispatcher = null) => Queue(task.Start, dispatcher);

        private void Queue(Action start, Dispatcher dispatcher)
        {
            if (m_isDisposed)
            {
                return;
            }

            DispatcherOperation operation = null;
            operation = (dispatcher ?? Dispatcher.CurrentDispatcher).BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                lock (m_pending)
                {
                    m_pending.Remove(operation);
                }
                start();
            }));
            lock (m_pending)
            {
                m_pending.Add(operation);
            }
        }

        public void Dispose()
        {
            m_isDisposed = true;
            lock (m_pending)
            {
                foreach (var operation in m_pending)
                {
                    operation.Abort();
                }
                m_pending.Clear();
            }
        }
    }
}
