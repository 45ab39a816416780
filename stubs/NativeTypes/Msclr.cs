// Stand-in for msclr::lock from the C++/CLI support library (msclr/lock.h), which the decompiled
// C++/CLI parts use as a scoped lock. Unlike the native declarations beside it, it does its one job:
// it holds the object's monitor from construction until Dispose.
using System;
using System.Threading;

namespace msclr
{
    public sealed class @lock : IDisposable
    {
        private readonly object m_object;
        private bool m_locked;

        public @lock(object obj)
        {
            m_object = obj;
            Monitor.Enter(m_object, ref m_locked);
        }

        public void Dispose()
        {
            if (m_locked)
            {
                m_locked = false;
                Monitor.Exit(m_object);
            }
        }
    }
}
