using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Threading;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// The tests share process-wide state (SuiteProps.Configuration, the service registry), so they run
// one after another; the framework below answers PresentationCore before any test type is loaded.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestFramework("Tests.Shims.MonoTestFramework", "Tests")]

namespace Tests.Shims
{
    public class MonoTestFramework : XunitTestFramework
    {
        public MonoTestFramework(IMessageSink messageSink) : base(messageSink)
        {
            PresentationCoreTypeName.Ensure();
        }
    }

    /// <summary>
    /// Mono has no PresentationCore or PresentationFramework. Ensure() answers both with a few empty
    /// stand-ins, so that logic naming them can load (no WPF code runs): UIElement, which
    /// IConfiguration names; Cursor, a field type of WaitCursor; Keyboard.IsKeyDown, answering false; BindingOperations.EnableCollectionSynchronization,
    /// which the collections call and which does nothing here; Application, whose Current is null and whose
    /// ResourceAssembly is the tests' assembly; IValueConverter; FrameworkElement; Binding; MessageBox, which
    /// shows nothing; FlowDocument, a field type of JournalData, with what its TextData names.
    /// It is called by MonoTestFramework, before any test type is loaded.
    /// </summary>
    public static class PresentationCoreTypeName
    {
        private static readonly Dictionary<string, Assembly> s_assemblies = new Dictionary<string, Assembly>();

        public static void Ensure()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= Resolve;
            AppDomain.CurrentDomain.AssemblyResolve += Resolve;
        }

        private static Assembly Resolve(object sender, ResolveEventArgs e)
        {
            var name = new AssemblyName(e.Name).Name;
            if (name != "PresentationCore" && name != "PresentationFramework")
                return null;
            lock (s_assemblies)
            {
                if (!s_assemblies.TryGetValue(name, out var assembly))
                {
                    var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(e.Name), AssemblyBuilderAccess.Run);
                    var module = builder.DefineDynamicModule(name);
                    if (name == "PresentationCore")
                    {
                        module.DefineType("System.Windows.UIElement", TypeAttributes.Public).CreateType();
                        // The type of a field of 017's WaitCursor, which the login code names.
                        module.DefineType("System.Windows.Input.Cursor", TypeAttributes.Public).CreateType();
                        // The curves and their data carry a Color? field.
                        module.DefineType("System.Windows.Media.Color", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.SequentialLayout, typeof(ValueType)).CreateType();
                        // Keyboard.IsKeyDown, which 017's KeyboardHelper asks (the data editors check Ctrl and
                        // Shift); no key is down here.
                        var keyboard = module.DefineType("System.Windows.Input.Keyboard", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
                        var isKeyDown = keyboard.DefineMethod("IsKeyDown", MethodAttributes.Public | MethodAttributes.Static, typeof(bool), new[] { typeof(System.Windows.Input.Key) }).GetILGenerator();
                        isKeyDown.Emit(OpCodes.Ldc_I4_0);
                        isKeyDown.Emit(OpCodes.Ret);
                        keyboard.CreateType();
                    }
                    else
                        DefineFramework(module);
                    s_assemblies[name] = assembly = builder;
                }
                return assembly;
            }
        }

        private static void DefineFramework(ModuleBuilder module)
        {
            var bindingOperations = module.DefineType("System.Windows.Data.BindingOperations", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            bindingOperations.DefineMethod("EnableCollectionSynchronization", MethodAttributes.Public | MethodAttributes.Static,
                typeof(void), new[] { typeof(IEnumerable), typeof(object) }).GetILGenerator().Emit(OpCodes.Ret);
            bindingOperations.CreateType();

            var application = module.DefineType("System.Windows.Application", TypeAttributes.Public, typeof(DispatcherObject));
            var getCurrent = application.DefineMethod("get_Current", MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.SpecialName, application, Type.EmptyTypes);
            var il = getCurrent.GetILGenerator();
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Ret);
            application.DefineProperty("Current", PropertyAttributes.None, application, null).SetGetMethod(getCurrent);
            // The program's assembly; here the tests', which lies in bin/ where the managers look for plug-ins.
            var getResourceAssembly = application.DefineMethod("get_ResourceAssembly", MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.SpecialName, typeof(Assembly), Type.EmptyTypes);
            il = getResourceAssembly.GetILGenerator();
            il.Emit(OpCodes.Ldtoken, typeof(PresentationCoreTypeName));
            il.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle)));
            il.Emit(OpCodes.Callvirt, typeof(Type).GetProperty(nameof(Type.Assembly)).GetGetMethod());
            il.Emit(OpCodes.Ret);
            application.DefineProperty("ResourceAssembly", PropertyAttributes.None, typeof(Assembly), null).SetGetMethod(getResourceAssembly);
            application.CreateType();

            // Field types of the environment sensor manager and of 017's Command; MessageBox.Show
            // (answering None, showing nothing) is named by the sensor and SPL meter managers' constructors.
            module.DefineType("System.Windows.FrameworkElement", TypeAttributes.Public).CreateType();
            module.DefineType("System.Windows.Data.Binding", TypeAttributes.Public).CreateType();
            var result = module.DefineEnum("System.Windows.MessageBoxResult", TypeAttributes.Public, typeof(int));
            result.DefineLiteral("None", 0);
            var resultType = result.CreateType();
            var messageBox = module.DefineType("System.Windows.MessageBox", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            il = messageBox.DefineMethod("Show", MethodAttributes.Public | MethodAttributes.Static, resultType, new[] { typeof(string) }).GetILGenerator();
            il.Emit(OpCodes.Ldc_I4_0);
            il.Emit(OpCodes.Ret);
            messageBox.CreateType();

            // EnumLocalizationConverter (behind every ToLocalString) implements it.
            var converter = module.DefineType("System.Windows.Data.IValueConverter", TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract);
            foreach (var method in new[] { "Convert", "ConvertBack" })
                converter.DefineMethod(method, MethodAttributes.Public | MethodAttributes.Abstract | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                    typeof(object), new[] { typeof(object), typeof(Type), typeof(object), typeof(System.Globalization.CultureInfo) });
            converter.CreateType();

            // The type of a field of 018's JournalData, and what its TextData setter names (Blocks.Clear()),
            // which never runs here: journals under Mono keep their bytes and have no document.
            var block = module.DefineType("System.Windows.Documents.Block", TypeAttributes.Public);
            block.CreateType();
            var elements = module.DefineType("System.Windows.Documents.TextElementCollection`1", TypeAttributes.Public);
            elements.DefineGenericParameters("TextElementType");
            elements.DefineDefaultConstructor(MethodAttributes.Public);
            elements.DefineMethod("Clear", MethodAttributes.Public | MethodAttributes.Virtual, typeof(void), Type.EmptyTypes).GetILGenerator().Emit(OpCodes.Ret);
            elements.CreateType();
            var blocks = module.DefineType("System.Windows.Documents.BlockCollection", TypeAttributes.Public, elements.MakeGenericType(block));
            blocks.CreateType();
            // TextData's getter, where Mono inlines RtfHelper.GetBytes(document), names TextPointer and TextRange.
            var pointer = module.DefineType("System.Windows.Documents.TextPointer", TypeAttributes.Public);
            pointer.CreateType();
            var range = module.DefineType("System.Windows.Documents.TextRange", TypeAttributes.Public);
            range.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new Type[] { pointer, pointer }).GetILGenerator().Emit(OpCodes.Ret);
            range.CreateType();
            var document = module.DefineType("System.Windows.Documents.FlowDocument", TypeAttributes.Public);
            foreach (var (getter, type) in new[] { ("get_Blocks", (Type)blocks), ("get_ContentStart", pointer), ("get_ContentEnd", pointer) })
            {
                var body = document.DefineMethod(getter, MethodAttributes.Public | MethodAttributes.SpecialName, type, Type.EmptyTypes).GetILGenerator();
                body.Emit(OpCodes.Ldnull);
                body.Emit(OpCodes.Ret);
            }
            document.CreateType();
        }
    }
}
