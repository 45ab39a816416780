using System;
using System.Windows.Threading;

namespace Seldavex.MvvmTools.Services
{
    /// <summary>
    ///   The single dispatcher operation.
    /// </summary>
    public class SingleDispatcherOperation
    {
        /// <summary>
        ///   The m_action.
        /// </summary>
        private readonly Action m_action;

        /// <summary>
        ///   The m_dispatcher priority.
        /// </summary>
        private readonly DispatcherPriority m_dispatcherPriority;

        /// <summary>
        ///   The m_pending dispatcher operation.
        /// </summary>
        private DispatcherOperation m_pendingDispatcherOperation;

        /// <summary>
        ///   Initializes a new instance of the <see cref="SingleDispatcherOperation" /> class.
        /// </summary>
        /// <param name="action">
        ///   The action.
        /// </param>
        /// <param name="dispatcherPriority">
        ///   The dispatcher Priority.
        /// </param>
        public SingleDispatcherOperation(Action action = null, DispatcherPriority dispatcherPriority = DispatcherPriority.Normal)
        {
            m_action = action;
            m_dispatcherPriority = dispatcherPriority;
        }

        /// <summary>
        /// The begin invoke.
        /// </summary>
        /// <param name="action">
        /// The action.
        /// </param>
        /// <param name="dispathcerPriority">
        /// The dispathcer priority.
        /// </param>
        public void BeginInvoke(Action action, DispatcherPriority dispathcerPriority = DispatcherPriority.Normal)
        {
            // Only an operation still waiting in the queue is aborted, so at most one queued
            // action runs; one already executing or completed is left alone.
            if (m_pendingDispatcherOperation != null && m_pendingDispatcherOperation.Status == DispatcherOperationStatus.Pending)
            {
                m_pendingDispatcherOperation.Abort();
            }

            // CurrentDispatcher belongs to the calling thread, so call this from the UI thread
            // whose queue should run the action.
            m_pendingDispatcherOperation = Dispatcher.CurrentDispatcher.BeginInvoke(dispathcerPriority, action);
        }

        /// <summary>
        /// The begin invoke.
        /// </summary>
        public void BeginInvoke()
        {
            // Reuses the action and priority given to the constructor.
            BeginInvoke(m_action, m_dispatcherPriority);
        }
    }
}
