using System;
using System.Collections;
using System.Threading;

namespace CrtImplementationDetails
{
    // The C++/CLI start-up classes that every mixed assembly carries for its own Module1 (the
    // decompiled code names this namespace "b").

    internal class ModuleLoadException : Exception
    {
        public ModuleLoadException(string message) : base(message) { }

        public ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException)
        {
            NestedException = nestedException;
        }

        public Exception NestedException { get; set; }
    }

    /// <summary>
    /// Runs the registered handlers, last registered first, when the domain unloads or the process exits.
    /// </summary>
    internal class ModuleUninitializer : Stack
    {
        static readonly object _lock = new object();
        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        private ModuleUninitializer()
        {
            EventHandler handler = SingletonDomainUnload;
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        internal void AddHandler(EventHandler handler)
        {
            lock (_lock)
                Push(handler);
        }

        void SingletonDomainUnload(object source, EventArgs arguments)
        {
            lock (_lock)
                foreach (EventHandler eventHandler in this)
                    eventHandler(source, arguments);
        }
    }

    /// <summary>
    /// Names this assembly's module for Module1.GetThisModuleHandle.
    /// </summary>
    internal class ThisModule
    {
    }
}
