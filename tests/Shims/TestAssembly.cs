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
    /// IConfiguration names; Cursor, a field type of WaitCursor; BindingOperations.EnableCollectionSynchronization,
    /// which the collections call and which does nothing here; Application, whose Current is null; IValueConverter;
    /// FrameworkElement, HorizontalAlignment and Thickness, field types of the dialog view models; UserControl, base of the blank icons;
    /// DoubleCollection, the slider settings' ticks.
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
                        // The ticks of 056's slider settings, which a settings tab builds.
                        module.DefineType("System.Windows.Media.DoubleCollection", TypeAttributes.Public, typeof(List<double>)).CreateType();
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
            application.CreateType();

            // EnumLocalizationConverter (behind every ToLocalString) implements it.
            var converter = module.DefineType("System.Windows.Data.IValueConverter", TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract);
            foreach (var method in new[] { "Convert", "ConvertBack" })
                converter.DefineMethod(method, MethodAttributes.Public | MethodAttributes.Abstract | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                    typeof(object), new[] { typeof(object), typeof(Type), typeof(object), typeof(System.Globalization.CultureInfo) });
            converter.CreateType();

            // The dialog view models (017's BaseViewModel, BaseDialogViewModel, DialogButton) hold
            // fields of these types, and the blank icons of 012 are UserControls they create.
            var uiElement = Type.GetType("System.Windows.UIElement, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", true);
            var frameworkElement = module.DefineType("System.Windows.FrameworkElement", TypeAttributes.Public, uiElement).CreateType();
            module.DefineType("System.Windows.Controls.UserControl", TypeAttributes.Public, frameworkElement).CreateType();
            var alignment = module.DefineEnum("System.Windows.HorizontalAlignment", TypeAttributes.Public, typeof(int));
            var names = new[] { "Left", "Center", "Right", "Stretch" };
            for (var i = 0; i < names.Length; i++)
                alignment.DefineLiteral(names[i], i);
            alignment.CreateType();
            var thickness = module.DefineType("System.Windows.Thickness", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.SequentialLayout, typeof(ValueType));
            var uniform = thickness.DefineConstructor(MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName,
                CallingConventions.Standard, new[] { typeof(double) }).GetILGenerator();
            foreach (var side in new[] { "Left", "Top", "Right", "Bottom" })
            {
                var field = thickness.DefineField(side, typeof(double), FieldAttributes.Private);
                uniform.Emit(OpCodes.Ldarg_0);
                uniform.Emit(OpCodes.Ldarg_1);
                uniform.Emit(OpCodes.Stfld, field);
            }
            uniform.Emit(OpCodes.Ret);
            thickness.CreateType();
        }
    }
}
