namespace CrtImplementationDetails
{
  using System;
  using System.Collections;

  // The C++/CLI start-up classes that every mixed assembly carries for its own Module1, beside the
  // load exceptions of module1.cs.

  /// <summary>
  /// Runs the registered handlers, last registered first, when the domain unloads or the process exits.
  /// </summary>
  class ModuleUninitializer : Stack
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
  class ThisModule
  {
  }
}
