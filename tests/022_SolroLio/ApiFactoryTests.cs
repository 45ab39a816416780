using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using SolroLio;
using Xunit;

namespace Tests.SolroLio
{
    /// <summary>
    /// Initialize reads the install folder from the registry and then calls kernel32 to add it to the
    /// native search path, which cannot run here. The test sets the folder and hooks the resolver as
    /// Initialize does after those calls, and covers the rest: loading the named assembly from the
    /// install folder and creating the named type with the given arguments.
    /// </summary>
    public class ApiFactoryTests : IDisposable
    {
        private readonly string m_installDir = Path.Combine(Path.GetTempPath(), "SolroLio_" + Guid.NewGuid().ToString("N"));
        private static readonly FieldInfo s_installDir = typeof(ApiFactory).GetField("m_installDir", BindingFlags.NonPublic | BindingFlags.Static);
        private ResolveEventHandler m_resolve;

        public void Dispose()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= m_resolve;
            s_installDir.SetValue(null, null);
            if (Directory.Exists(m_installDir))
            {
                Directory.Delete(m_installDir, true);
            }
        }

        [Fact]
        public void GetApiCreatesTheNamedTypeFromAnAssemblyInTheInstallFolder()
        {
            Directory.CreateDirectory(m_installDir);
            var assemblyName = "SolroLioApi" + Guid.NewGuid().ToString("N");
            WriteApiAssembly(m_installDir, assemblyName);
            s_installDir.SetValue(null, m_installDir);
            m_resolve = (ResolveEventHandler)Delegate.CreateDelegate(typeof(ResolveEventHandler),
                typeof(ApiFactory).GetMethod("OnAssemblyResolve", BindingFlags.NonPublic | BindingFlags.Static));
            AppDomain.CurrentDomain.AssemblyResolve += m_resolve;

            var api = ApiFactory.GetApi(assemblyName, "Api.AudiometerApi", "left ear");

            Assert.Equal(assemblyName, api.GetType().Assembly.GetName().Name);
            Assert.Equal("left ear", api.GetType().GetField("Name").GetValue(api));
            Assert.Null(ApiFactory.GetApi(assemblyName, "Api.Missing"));
        }

        [Fact]
        public void GetApiAnswersNullWhenNoInstallFolderIsRegistered()
        {
            Assert.Null(ApiFactory.GetApi("CommonSuiteTools", "Common.SuiteTools.JsonTools"));
        }

        /// <summary>
        /// Writes an assembly holding Api.AudiometerApi(string name), which keeps the name in a field.
        /// </summary>
        private static void WriteApiAssembly(string folder, string name)
        {
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Save, folder);
            var type = builder.DefineDynamicModule(name, name + ".dll").DefineType("Api.AudiometerApi", TypeAttributes.Public);
            var field = type.DefineField("Name", typeof(string), FieldAttributes.Public);
            var il = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(string) }).GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, typeof(object).GetConstructor(Type.EmptyTypes));
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Stfld, field);
            il.Emit(OpCodes.Ret);
            type.CreateType();
            builder.Save(name + ".dll");
        }
    }
}
