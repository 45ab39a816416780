using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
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
    /// Mono has no PresentationCore or PresentationFramework. Ensure() answers both with empty
    /// stand-ins of the few WPF types that the tested logic names, so that it can load; no WPF code
    /// runs. Methods do nothing and answer null, false or zero: BindingOperations, which the
    /// collections call; Application, whose Current is null, whose LoadComponent loads nothing (so the
    /// icons' InitializeComponent runs) and whose ResourceAssembly is the tests'
    /// assembly (it lies in bin/, where the managers look for plug-ins); MessageBox.Show (also with title, buttons and icon),
    /// which shows nothing; Keyboard.IsKeyDown; the document types of 018's JournalData (an empty document). It is called by
    /// MonoTestFramework, before any test type is loaded.
    /// </summary>
    public static class PresentationCoreTypeName
    {
        private const MethodAttributes Static = MethodAttributes.Public | MethodAttributes.Static;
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
                    s_assemblies[name] = assembly = builder;
                    var module = builder.DefineDynamicModule(name);
                    if (name == "PresentationCore")
                        DefineCore(module);
                    else
                        DefineFramework(module);
                }
                return assembly;
            }
        }

        private static void DefineCore(ModuleBuilder module)
        {
            Class(module, "System.Windows.UIElement");
            Class(module, "System.Windows.Input.Cursor");
            // Color: every colour is the one empty value (FromRgb, the Colors, a scaled colour), and equal to itself.
            var color = module.DefineType("System.Windows.Media.Color", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.SequentialLayout, typeof(ValueType));
            var empty = color.DefineField("Empty", color, FieldAttributes.Public | FieldAttributes.Static);
            Returns(color.DefineMethod("FromRgb", Static, color, new[] { typeof(byte), typeof(byte), typeof(byte) }), empty);
            Returns(color.DefineMethod("FromArgb", Static, color, new[] { typeof(byte), typeof(byte), typeof(byte), typeof(byte) }), empty);
            Returns(color.DefineMethod("op_Multiply", Static | MethodAttributes.SpecialName, color, new[] { color, typeof(float) }), empty);
            Returns(color.DefineMethod("op_Equality", Static | MethodAttributes.SpecialName, typeof(bool), new[] { color, color }), OpCodes.Ldc_I4_1);
            Returns(color.DefineMethod("op_Inequality", Static | MethodAttributes.SpecialName, typeof(bool), new[] { color, color }), OpCodes.Ldc_I4_0);
            color.CreateType();
            var colors = StaticClass(module, "System.Windows.Media.Colors");
            foreach (var name in new[] { "Black", "Blue", "DarkBlue", "Red", "DarkRed", "DarkGreen", "White" })
                Returns(colors.DefineMethod("get_" + name, Static | MethodAttributes.SpecialName, color, Type.EmptyTypes), empty);
            colors.CreateType();
            Class(module, "System.Windows.Media.DoubleCollection", typeof(List<double>));
            Enum(module, "System.Windows.Visibility", "Visible", "Hidden", "Collapsed");
            var brush = Class(module, "System.Windows.Media.SolidColorBrush", Class(module, "System.Windows.Media.Brush"));
            var brushes = StaticClass(module, "System.Windows.Media.Brushes");
            foreach (var colour in new[] { "Blue", "Red", "Green" })
                Property(brushes, colour, brush, OpCodes.Ldnull);
            brushes.CreateType();
            var keyboard = StaticClass(module, "System.Windows.Input.Keyboard");
            Returns(keyboard.DefineMethod("IsKeyDown", Static, typeof(bool), new[] { typeof(System.Windows.Input.Key) }), OpCodes.Ldc_I4_0);
            keyboard.CreateType();
        }

        private static void DefineFramework(ModuleBuilder module)
        {
            var bindingOperations = StaticClass(module, "System.Windows.Data.BindingOperations");
            Returns(bindingOperations.DefineMethod("EnableCollectionSynchronization", Static, typeof(void), new[] { typeof(IEnumerable), typeof(object) }));
            bindingOperations.CreateType();

            var application = module.DefineType("System.Windows.Application", TypeAttributes.Public, typeof(DispatcherObject));
            Property(application, "Current", application, OpCodes.Ldnull);
            Property(application, "ResourceAssembly", typeof(Assembly), OpCodes.Ldtoken);
            Returns(application.DefineMethod("LoadComponent", Static, typeof(void), new[] { typeof(object), typeof(Uri) }));
            application.CreateType();

            var uiElement = Type.GetType("System.Windows.UIElement, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", true);
            // A test screen's side panel view is made with its view model as data context.
            var frameworkElementBuilder = module.DefineType("System.Windows.FrameworkElement", TypeAttributes.Public, uiElement);
            Property(frameworkElementBuilder, "DataContext", typeof(object), OpCodes.Ldnull, false);
            Returns(frameworkElementBuilder.DefineMethod("set_DataContext", MethodAttributes.Public | MethodAttributes.SpecialName, typeof(void), new[] { typeof(object) }));
            var frameworkElement = frameworkElementBuilder.CreateType();
            Class(module, "System.Windows.Controls.UserControl", frameworkElement);
            Class(module, "System.Windows.Controls.Image", frameworkElement);
            Class(module, "System.Windows.Controls.Decorator", frameworkElement);
            Class(module, "System.Windows.Interop.HwndHost", frameworkElement);
            // A module action's enabled/visible binding (BaseAction): its source and path.
            var path = module.DefineType("System.Windows.PropertyPath", TypeAttributes.Public);
            Property(path, "Path", typeof(string), OpCodes.Ldnull, false);
            var binding = module.DefineType("System.Windows.Data.Binding", TypeAttributes.Public);
            Property(binding, "Source", typeof(object), OpCodes.Ldnull, false);
            Property(binding, "Path", path.CreateType(), OpCodes.Ldnull, false);
            binding.CreateType();
            Class(module, "System.Windows.Window", frameworkElement);
            Class(module, "System.Windows.Controls.TextBox", frameworkElement);
            Enum(module, "System.Windows.HorizontalAlignment", "Left", "Center", "Right", "Stretch");
            var thickness = module.DefineType("System.Windows.Thickness", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.SequentialLayout, typeof(ValueType));
            thickness.DefineField("Left", typeof(double), FieldAttributes.Public);
            Returns(thickness.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(double) }));
            thickness.CreateType();

            var result = Enum(module, "System.Windows.MessageBoxResult", "None");
            var button = Enum(module, "System.Windows.MessageBoxButton", "OK");
            var image = Enum(module, "System.Windows.MessageBoxImage", "None");
            var messageBox = StaticClass(module, "System.Windows.MessageBox");
            Returns(messageBox.DefineMethod("Show", Static, result, new[] { typeof(string) }), OpCodes.Ldc_I4_0);
            Returns(messageBox.DefineMethod("Show", Static, result, new[] { typeof(string), typeof(string), button, image }), OpCodes.Ldc_I4_0);
            messageBox.CreateType();

            var converter = module.DefineType("System.Windows.Data.IValueConverter", TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract);
            foreach (var method in new[] { "Convert", "ConvertBack" })
                converter.DefineMethod(method, MethodAttributes.Public | MethodAttributes.Abstract | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                    typeof(object), new[] { typeof(object), typeof(Type), typeof(object), typeof(CultureInfo) });
            converter.CreateType();

            // JournalData's document and what its TextData names (Blocks.Clear(), a TextRange over the content),
            // and what HasData asks of it (the blocks' count, the content's insertion positions).
            var block = Class(module, "System.Windows.Documents.Block");
            var elements = module.DefineType("System.Windows.Documents.TextElementCollection`1", TypeAttributes.Public);
            elements.DefineGenericParameters("TextElementType");
            elements.DefineDefaultConstructor(MethodAttributes.Public);
            Returns(elements.DefineMethod("Clear", MethodAttributes.Public | MethodAttributes.Virtual, typeof(void), Type.EmptyTypes));
            Property(elements, "Count", typeof(int), OpCodes.Ldc_I4_0, false);
            elements.CreateType();
            var blocks = Class(module, "System.Windows.Documents.BlockCollection", elements.MakeGenericType(block));
            var direction = Enum(module, "System.Windows.Documents.LogicalDirection", "Backward", "Forward");
            var pointerBuilder = module.DefineType("System.Windows.Documents.TextPointer", TypeAttributes.Public);
            Returns(pointerBuilder.DefineMethod("GetNextInsertionPosition", MethodAttributes.Public, pointerBuilder, new[] { direction }), OpCodes.Ldnull);
            Returns(pointerBuilder.DefineMethod("CompareTo", MethodAttributes.Public, typeof(int), new Type[] { pointerBuilder }), OpCodes.Ldc_I4_0);
            var pointer = pointerBuilder.CreateType();
            var range = module.DefineType("System.Windows.Documents.TextRange", TypeAttributes.Public);
            Returns(range.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { pointer, pointer }));
            range.CreateType();
            var document = module.DefineType("System.Windows.Documents.FlowDocument", TypeAttributes.Public);
            Property(document, "Blocks", blocks, OpCodes.Ldnull, false);
            Property(document, "ContentStart", pointer, OpCodes.Ldnull, false);
            Property(document, "ContentEnd", pointer, OpCodes.Ldnull, false);
            document.CreateType();
        }

        private static Type Class(ModuleBuilder module, string name, Type parent = null) =>
            module.DefineType(name, TypeAttributes.Public, parent).CreateType();

        private static void Struct(ModuleBuilder module, string name) =>
            module.DefineType(name, TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.SequentialLayout, typeof(ValueType)).CreateType();

        private static TypeBuilder StaticClass(ModuleBuilder module, string name) =>
            module.DefineType(name, TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);

        private static Type Enum(ModuleBuilder module, string name, params string[] members)
        {
            var type = module.DefineEnum(name, TypeAttributes.Public, typeof(int));
            for (var i = 0; i < members.Length; i++)
                type.DefineLiteral(members[i], i);
            return type.CreateType();
        }

        /// <summary>A getter answering null, zero, (Ldloc_0) a blank struct or (Ldtoken) the tests' assembly.</summary>
        private static MethodBuilder Property(TypeBuilder type, string name, Type propertyType, OpCode value, bool isStatic = true)
        {
            var getter = type.DefineMethod("get_" + name, (isStatic ? Static : MethodAttributes.Public) | MethodAttributes.SpecialName, propertyType, Type.EmptyTypes);
            var il = getter.GetILGenerator();
            if (value == OpCodes.Ldloc_0)
                il.DeclareLocal(propertyType);
            if (value == OpCodes.Ldtoken)
            {
                il.Emit(OpCodes.Ldtoken, typeof(PresentationCoreTypeName));
                il.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle)));
                il.Emit(OpCodes.Callvirt, typeof(Type).GetProperty(nameof(Type.Assembly)).GetGetMethod());
            }
            else
                il.Emit(value);
            il.Emit(OpCodes.Ret);
            type.DefineProperty(name, PropertyAttributes.None, propertyType, null).SetGetMethod(getter);
            return getter;
        }

        private static void Returns(MethodBuilder method, OpCode? value = null) => Returns(method.GetILGenerator(), value);

        private static void Returns(MethodBuilder method, FieldInfo value)
        {
            var il = method.GetILGenerator();
            il.Emit(OpCodes.Ldsfld, value);
            il.Emit(OpCodes.Ret);
        }

        private static void Returns(ConstructorBuilder constructor) => Returns(constructor.GetILGenerator(), null);

        private static void Returns(ILGenerator il, OpCode? value)
        {
            if (value != null)
                il.Emit(value.Value);
            il.Emit(OpCodes.Ret);
        }
    }
}
