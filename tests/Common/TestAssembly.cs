using System;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// The tests share process-wide state (SuiteProps.Configuration, the service registry), so they run
// one after another; the framework below answers PresentationCore before any test type is loaded.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestFramework("Tests.Common.MonoTestFramework", "Tests")]

namespace Tests.Common
{
    public class MonoTestFramework : XunitTestFramework
    {
        public MonoTestFramework(IMessageSink messageSink) : base(messageSink)
        {
            PresentationCoreTypeName.Ensure();
        }
    }

    /// <summary>
    /// IConfiguration names UIElement, whose assembly Mono lacks. Ensure() lets that one type name
    /// resolve to an empty type (no WPF code runs), so FakeConfiguration can be loaded there. It is
    /// called by MonoTestFramework, before any test type is loaded.
    /// </summary>
    public static class PresentationCoreTypeName
    {
        private static Assembly s_assembly;

        public static void Ensure()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= Resolve;
            AppDomain.CurrentDomain.AssemblyResolve += Resolve;
        }

        private static Assembly Resolve(object sender, ResolveEventArgs e)
        {
            if (!e.Name.StartsWith("PresentationCore,", StringComparison.Ordinal))
                return null;
            lock (typeof(PresentationCoreTypeName))
            {
                if (s_assembly == null)
                {
                    var ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(e.Name), AssemblyBuilderAccess.Run);
                    ab.DefineDynamicModule("PresentationCore").DefineType("System.Windows.UIElement", TypeAttributes.Public).CreateType();
                    s_assembly = ab;
                }
                return s_assembly;
            }
        }
    }

}
