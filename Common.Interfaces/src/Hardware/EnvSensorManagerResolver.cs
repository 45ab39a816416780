using Common.Interfaces.Configuration;
using Seldavex.MvvmTools.Services;
using System;
using System.Reflection;

namespace Common.Interfaces.Hardware
{
    /// <summary>
    /// Static class used to load EnvSensorManager at runtime (if it exists)
    /// </summary>
    public static class EnvSensorManagerResolver
    {
        /// <summary>
        /// Tries to resolve an IEnvSensorManager.  Resolving means either getting a registered
        /// instance, or trying to create an instance out of the Hardware.EnvSensors.EnvSensorManager
        /// type in the EnvSensorManager assembly if it's loaded.
        /// </summary>
        /// <returns>The resolved IEnvSensorManager instance, or null if resolving failed.</returns>
        public static IEnvSensorManager Resolve()
        {
            // A registered manager is preferred and is returned without trying to load the
            // assembly.
            IEnvSensorManager envSensorManager = SeldavexServiceProvider.ResolveOrDefault<IEnvSensorManager>();
            if (envSensorManager != null)
            {
                return envSensorManager;
            }

            if (envSensorManager == null)
            {
                try
                {
                    // Assembly.Load throws if the assembly is missing; the catch turns that into a
                    // null result.
                    Assembly assembly = Assembly.Load("EnvSensorManager");
                    Type envSensorManagerType = assembly?.GetType("Hardware.EnvSensors.EnvSensorManager");
                    if (envSensorManagerType != null)
                    {
                        // The type must have a constructor taking the configuration; the
                        // configuration may be null if none is registered.
                        envSensorManager = Activator.CreateInstance(envSensorManagerType, SeldavexServiceProvider.ResolveOrDefault<IConfiguration>()) as IEnvSensorManager;
                    }
                    if (envSensorManager != null)
                    {
                        // Registering the new instance makes later calls return it rather than
                        // building another.
                        SeldavexServiceProvider.Register<IEnvSensorManager>(envSensorManager);
                    }
                }
                catch (Exception)
                {
                }
            }
            // Null means no manager could be found or built; every failure is swallowed.
            return envSensorManager;
        }
    }
}
