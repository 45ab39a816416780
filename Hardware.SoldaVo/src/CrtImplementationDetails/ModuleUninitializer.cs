/*
 * Keeps a process-wide stack of cleanup handlers and runs them when the app domain unloads or the
 * process exits. The single instance, built by the static field, subscribes SingletonDomainUnload
 * to both events; AddHandler pushes handlers under a shared lock, and the callback enumerates the
 * stack under the same lock, so handlers run newest first.
 */
using System;
using System.Collections;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Permissions;

namespace CrtImplementationDetails
{
    internal class ModuleUninitializer : Stack
    {
        static object _lock = new object();
        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            // lockTaken tells the finally block whether Monitor.Enter acquired the lock, so Exit
            // runs only then.
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                Monitor.Enter(_lock, ref lockTaken);
                // Prepares the delegate ahead of time so it can run inside a constrained region at
                // unload.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_lock);
                }
            }
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {

            EventHandler handler = new EventHandler(SingletonDomainUnload);
            System.AppDomain.CurrentDomain.DomainUnload += handler;
            System.AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [SecurityCritical]
        [PrePrepareMethod]
        void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                Monitor.Enter(_lock, ref lockTaken);
				foreach(EventHandler eventHandler in this )
                    eventHandler(source, arguments);
                
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_lock);
                }
            }
        }
    }
}
