using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Threading;

namespace Tests.StudioDataApi
{
    /// <summary>
    /// The data sets and curves are collections that call BindingOperations.EnableCollectionSynchronization
    /// and read Application.Current, both of PresentationFramework, which Mono lacks. Ensure() lets those
    /// two names resolve to an empty Application (Current is null, so the collections fall back to the
    /// current thread's dispatcher) and a BindingOperations that does nothing; no WPF code runs. Call it
    /// before a data set type is first used.
    /// </summary>
    public static class PresentationFrameworkNames
    {
        private static Assembly s_assembly;

        public static void Ensure()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= Resolve;
            AppDomain.CurrentDomain.AssemblyResolve += Resolve;
        }

        private static Assembly Resolve(object sender, ResolveEventArgs e)
        {
            if (!e.Name.StartsWith("PresentationFramework,", StringComparison.Ordinal))
                return null;
            lock (typeof(PresentationFrameworkNames))
            {
                if (s_assembly == null)
                {
                    var ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(e.Name), AssemblyBuilderAccess.Run);
                    var module = ab.DefineDynamicModule("PresentationFramework");

                    var app = module.DefineType("System.Windows.Application", TypeAttributes.Public, typeof(DispatcherObject));
                    app.DefineDefaultConstructor(MethodAttributes.Public);
                    var getCurrent = app.DefineMethod("get_Current",
                        MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.SpecialName | MethodAttributes.HideBySig, app, Type.EmptyTypes);
                    var il = getCurrent.GetILGenerator();
                    il.Emit(OpCodes.Ldnull);
                    il.Emit(OpCodes.Ret);
                    app.DefineProperty("Current", PropertyAttributes.None, app, null).SetGetMethod(getCurrent);
                    app.CreateType();

                    var bindings = module.DefineType("System.Windows.Data.BindingOperations",
                        TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
                    bindings.DefineMethod("EnableCollectionSynchronization", MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.HideBySig,
                        typeof(void), new[] { typeof(IEnumerable), typeof(object) }).GetILGenerator().Emit(OpCodes.Ret);
                    bindings.CreateType();

                    s_assembly = ab;
                }
                return s_assembly;
            }
        }
    }
}
