// Stands in for the members of WPF's WindowsBase that Mono's WindowsBase lacks or leaves unwritten
// (see MakeWindowsBase.py, which builds them into the tests' copy of Mono's WindowsBase). Under the
// tests every dispatcher is the test's own thread: Invoke runs the call at once (from another thread
// it waits until the test's thread has run it), BeginInvoke queues it until the test pushes a frame.
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace System.Windows.Threading
{
    internal static class DispatcherMembers
    {
        public static DispatcherOperation BeginInvoke(Dispatcher dispatcher, DispatcherPriority priority, Delegate method, object[] args) =>
            dispatcher.BeginInvoke(priority, (Action)(() => method.DynamicInvoke(args)));

        /// <summary>
        /// On the dispatcher's thread at once; from another thread (an IMC host's call) queued to the
        /// dispatcher, the caller waiting until the dispatcher's thread has run it, as WPF's Invoke.
        /// </summary>
        public static object Invoke(Dispatcher dispatcher, Delegate method, object[] args)
        {
            if (dispatcher.CheckAccess())
                return method.DynamicInvoke(args);
            object result = null;
            Exception error = null;
            var done = new ManualResetEvent(false);
            dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() =>
            {
                try { result = method.DynamicInvoke(args); }
                catch (Exception e) { error = e; }
                done.Set();
            }));
            done.WaitOne();
            if (error != null)
                throw error;
            return result;
        }

        public static object Invoke(Dispatcher dispatcher, Delegate method, object arg, object[] args)
        {
            var all = new object[1 + (args?.Length ?? 0)];
            all[0] = arg;
            args?.CopyTo(all, 1);
            return Invoke(dispatcher, method, all);
        }
    }
}

namespace System.Windows
{
    /// <summary>
    /// An event named by its name, whose handler is called through a forwarder that holds the
    /// handler's target weakly, so the source does not keep it alive.
    /// </summary>
    public class WeakEventManager<TEventSource, TEventArgs> where TEventArgs : EventArgs
    {
        private static readonly List<Forwarder> s_forwarders = new List<Forwarder>();

        public static void AddHandler(TEventSource source, string eventName, EventHandler<TEventArgs> handler)
        {
            var forwarder = new Forwarder(source, (source != null ? source.GetType() : typeof(TEventSource)).GetEvent(eventName), handler);
            lock (s_forwarders)
            {
                s_forwarders.RemoveAll(f => !f.IsAlive);
                s_forwarders.Add(forwarder);
            }
        }

        public static void RemoveHandler(TEventSource source, string eventName, EventHandler<TEventArgs> handler)
        {
            lock (s_forwarders)
            {
                var forwarder = s_forwarders.Find(f => f.Forwards(source, handler));
                if (forwarder != null)
                {
                    s_forwarders.Remove(forwarder);
                    forwarder.Detach();
                }
            }
        }

        private class Forwarder
        {
            private readonly object m_source;
            private readonly EventInfo m_event;
            private readonly WeakReference m_target;
            private readonly MethodInfo m_method;
            private readonly Delegate m_forward;

            public Forwarder(object source, EventInfo info, EventHandler<TEventArgs> handler)
            {
                m_source = source;
                m_event = info;
                m_target = handler.Target != null ? new WeakReference(handler.Target) : null;
                m_method = handler.Method;
                m_forward = Delegate.CreateDelegate(info.EventHandlerType, this, typeof(Forwarder).GetMethod(nameof(Raise), BindingFlags.NonPublic | BindingFlags.Instance));
                info.AddEventHandler(source, m_forward);
            }

            public bool IsAlive => m_target == null || m_target.IsAlive;

            public bool Forwards(object source, EventHandler<TEventArgs> handler) =>
                Equals(m_source, source) && m_method == handler.Method && (m_target == null ? handler.Target == null : m_target.Target == handler.Target);

            public void Detach() => m_event.RemoveEventHandler(m_source, m_forward);

            private void Raise(object sender, TEventArgs args)
            {
                var target = m_target?.Target;
                if (m_target != null && target == null)
                    Detach();
                else
                    m_method.Invoke(target, new[] { sender, args });
            }
        }
    }
}
