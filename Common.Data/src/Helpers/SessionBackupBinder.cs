using System;
using System.Linq;
using System.Reflection;
using Common.Interfaces.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Seldavex.MvvmTools.Collections;

namespace Common.Data.Helpers
{
    /// <summary>
    /// Binds the type names of a session backup to the types that sessions hold: the suite's own
    /// types (Common.Interfaces, the MVVM tools and every assembly built on Common.Interfaces) and,
    /// from elsewhere, value types, strings, the session's Version and the generic and object model
    /// collections. Any other name fails the load.
    /// </summary>
    public class SessionBackupBinder : DefaultSerializationBinder
    {
        private static readonly Assembly InterfacesAssembly = typeof(ISession).Assembly;
        private static readonly Assembly MvvmToolsAssembly = typeof(AsyncObservableCollection<>).Assembly;

        public override Type BindToType(string assemblyName, string typeName)
        {
            var type = base.BindToType(assemblyName, typeName);
            if (!IsPermitted(type))
            {
                throw new JsonSerializationException($"Type '{typeName}' is not allowed in session backups.");
            }

            return type;
        }

        internal static bool IsPermitted(Type type)
        {
            // Arrays and closed generics pass when their element type, or their definition and
            // every type argument, pass.
            if (type.IsArray)
            {
                return IsPermitted(type.GetElementType());
            }

            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                return IsPermitted(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsPermitted);
            }

            var assembly = type.Assembly;
            return assembly == InterfacesAssembly
                || assembly == MvvmToolsAssembly
                || assembly.GetReferencedAssemblies().Any(a => a.Name == InterfacesAssembly.GetName().Name)
                || type.IsValueType
                || type == typeof(string)
                || type == typeof(Version)
                || type.Namespace == "System.Collections.Generic"
                || type.Namespace == "System.Collections.ObjectModel";
        }
    }
}
