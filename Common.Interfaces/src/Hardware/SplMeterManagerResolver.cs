using Common.Interfaces.Configuration;
using Seldavex.MvvmTools.Services;
using System;
using System.Reflection;

namespace Common.Interfaces.Hardware
{
    /// <summary>
    /// Static class used to load SplMeterManager at runtime (if it exists)
    /// </summary>
    public static class SplMeterManagerResolver
    {
        /// <summary>
        /// Tries to resolve an ISplMeterManager.  Resolving means either getting a registered
        /// instance, or trying to create an instance out of the Hardware.SplMeters.SplMeterManager
        /// type in the SplMeterManager assembly if it's loaded.
        /// </summary>
        /// <returns>The resolved ISplMeterManager instance, or null if resolving failed.</returns>
        public static ISplMeterManager Resolve()
        {
            // A registered manager is preferred and is returned without trying to load the
            // assembly.
            ISplMeterManager splMeterManager = SeldavexServiceProvider.ResolveOrDefault<ISplMeterManager>();
            if (splMeterManager != null)
            {
                return splMeterManager;
            }

            if (splMeterManager == null)
            {
                try
                {
                    // Assembly.Load throws if the assembly is missing; the catch turns that into a
                    // null result.
                    Assembly assembly = Assembly.Load("SplMeterManager");
                    Type splMeterManagerType = assembly?.GetType("Hardware.SplMeters.SplMeterManager");
                    if (splMeterManagerType != null)
                    {
                        // Needs a constructor taking the configuration, which may be null.
                        splMeterManager = Activator.CreateInstance(splMeterManagerType, SeldavexServiceProvider.ResolveOrDefault<IConfiguration>()) as ISplMeterManager;
                    }
                    if (splMeterManager != null)
                    {
                        // Registering the new instance makes later calls return it.
                        SeldavexServiceProvider.Register<ISplMeterManager>(splMeterManager);
                    }
                }
                catch (Exception)
                {
                }
            }
            // Null means no meter manager is available; every failure is swallowed.
            return splMeterManager;
        }
    }
}
