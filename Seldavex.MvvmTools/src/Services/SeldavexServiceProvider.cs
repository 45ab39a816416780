using System;
using System.Collections.Generic;
using System.Linq;

namespace Seldavex.MvvmTools.Services
{
    /// <summary>
    /// The suite's service locator: one instance a service type, registered at start and resolved
    /// anywhere. Registering a type again replaces the instance.
    /// </summary>
    public static class SeldavexServiceProvider
    {
        private static readonly object s_lock = new object();
        private static readonly Dictionary<Type, object> s_services = new Dictionary<Type, object>();

        public static void Register<T>(T service)
        {
            lock (s_lock)
                s_services[typeof(T)] = service;
        }

        /// <summary>Removes the service and returns it, or default when none was registered.</summary>
        public static T UnRegister<T>()
        {
            lock (s_lock)
            {
                if (!s_services.TryGetValue(typeof(T), out var service))
                    return default(T);
                s_services.Remove(typeof(T));
                return (T)service;
            }
        }

        /// <summary>Removes every registration that holds this instance.</summary>
        public static void UnRegister(object service)
        {
            lock (s_lock)
                foreach (var type in s_services.Where(x => ReferenceEquals(x.Value, service)).Select(x => x.Key).ToList())
                    s_services.Remove(type);
        }

        /// <summary>Throws when no service of type T is registered.</summary>
        public static T Resolve<T>()
        {
            var service = ResolveOrDefault(typeof(T));
            if (service == null)
                throw new InvalidOperationException($"No service registered for {typeof(T).FullName}");
            return (T)service;
        }

        public static T ResolveOrDefault<T>() => (T)(ResolveOrDefault(typeof(T)) ?? default(T));

        /// <summary>
        /// With assignable set, a service registered under another type is found too when it is
        /// of the type asked for.
        /// </summary>
        public static object ResolveOrDefault(Type type, bool assignable = false)
        {
            lock (s_lock)
            {
                if (s_services.TryGetValue(type, out var service))
                    return service;
                return assignable ? s_services.Values.FirstOrDefault(type.IsInstanceOfType) : null;
            }
        }
    }
}
