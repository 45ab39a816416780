/*
 * Turns off a collection's change notifications for a using scope: the constructor suppresses them
 * and Dispose turns them back on, passing the chosen reset flag.
 */
using System;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections
{
    public class SuppressCollectionNotifications : IDisposable
    {
        private readonly ISuppressableNotifications m_collection;
        private readonly bool m_resetCollection;
        private bool m_disposed;

        public SuppressCollectionNotifications(ISuppressableNotifications collection, bool resetAfterEnable = true)
        {
            m_collection = collection;
            m_resetCollection = resetAfterEnable;

            // A null collection throws here, even though Dispose tolerates null.
            collection.SuppressNotifications(true, true);
        }

        public void Dispose()
        {
            if (!m_disposed)
            {
                // Repeated Dispose calls do nothing, so notifications are re-enabled only once.
                m_disposed = true;
                m_collection?.SuppressNotifications(false, m_resetCollection);
            }
        }
    }
}
