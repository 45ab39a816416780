/*
 * Prepares the xunit run for Mono before any test class is loaded. The assembly's TestFramework
 * attribute makes xunit build MonoTestFramework first. Its constructor hooks assembly resolution
 * through PresentationCoreTypeName.Ensure and copies native libraries beside the shadow-copied
 * assemblies that call them. From then on, any request for PresentationCore or
 * PresentationFramework is answered by Resolve with an in-memory assembly. DefineCore and
 * DefineFramework fill it with empty WPF-named types, using the small Reflection.Emit helpers at
 * the end. DefineFramework looks up core types by their full name, so the core assembly is always
 * built before those lookups return.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows;
using System.Windows.Threading;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// The tests share process-wide state (SuiteProps.Configuration, the service registry), so they run
// one after another; the framework below answers PresentationCore before any test type is loaded.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestFramework("Tests.Shims.MonoTestFramework", "Tests")]
[assembly: TestCollectionOrderer("Tests.Shims.StudioLast", "Tests")]

namespace Tests.Shims
{
    /// <summary>
    /// Subclasses XunitTestFramework only to run setup in its constructor; discovery and execution
    /// are the base class's, unchanged.
    /// </summary>
    public class MonoTestFramework : XunitTestFramework
    {
        /// <summary>
        /// xunit passes the message sink, which goes straight to the base class; nothing here
        /// writes to it.
        /// </summary>
        public MonoTestFramework(IMessageSink messageSink) : base(messageSink)
        {
            // Comes first, so the resolve handler is in place before the copy loop's typeof
            // expressions load assemblies whose signatures may name WPF types.
            PresentationCoreTypeName.Ensure();
            // xunit runs shadow copies, and Mono looks for a DllImport's library beside the declaring
            // assembly, keeping a failed lookup for the process: before any test, the native stand-ins
            // (the VROA engine, the NAL libraries) and SQLite's go beside their callers' copies, as they lie beside them in bin/.
            foreach (var (library, caller) in new[] { ("svroa.dll", typeof(Modules.VROA.VROAWrapper.VROAWrapper)), ("SQLite.Interop.dll", typeof(System.Data.SQLite.SQLiteConnection)),
                ("NAL-NL2.dll", typeof(Common.TargetCalculator.TargetCalculatorManager)), ("NALNL1v150.dll", typeof(Common.TargetCalculator.TargetCalculatorManager)) })
            {
                // The source is the run's base directory, which is the build output; the copies go
                // wherever xunit placed each caller's shadow copy.
                var built = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, library);
                // For example, SQLite.Interop.dll goes to the folder holding the loaded
                // System.Data.SQLite assembly's Location, not to the bin folder.
                var copy = Path.Combine(Path.GetDirectoryName(caller.Assembly.Location), library);
                // Copies only when the built file exists and no copy is there yet, so an existing
                // copy is never overwritten and a missing library is silently skipped.
                if (File.Exists(built) && !File.Exists(copy))
                    File.Copy(built, copy);
            }
        }
    }

    /// <summary>
    /// Mono has no PresentationCore or PresentationFramework. Ensure() answers both with empty
    /// stand-ins of the WPF types that the tested logic names, so that it can load; no WPF code
    /// runs. Methods do nothing and answer null, false or zero: BindingOperations, which the
    /// collections call; Application, whose Current has no dispatcher and only the theme's colours,
    /// whose LoadComponent loads nothing (so the views' and icons' InitializeComponent runs) and
    /// whose ResourceAssembly is the tests' assembly (it lies in bin/, where the managers look for
    /// plug-ins); the Studio's main window (a dependency object, like every element) and its
    /// interop handle; the elements that views name; brushes and geometries (freezables that are not
    /// frozen), bindings that keep their source and path (an element's SetBinding binds nothing), the
    /// visibility property and layout setters that a graph canvas sets, the minimum size that a print
    /// element reads; the VRA reward window (its video element, Escape key and close); MessageBox.Show
    /// (also with title, buttons and icon), which shows nothing;
    /// Keyboard.IsKeyDown and Keyboard.Modifiers; the arrow and pen cursors and UI property metadata,
    /// which the mouse cursor helper registers and sets, and the wait cursor that the busy cursor service
    /// sets; the document types of Common.Data's JournalData (an empty document).
    /// It is called by MonoTestFramework, before any test type is loaded. WindowsBase is Mono's own,
    /// completed by Shims/Mono.
    /// </summary>
    public static class PresentationCoreTypeName
    {
        /// <summary>
        /// Shorthand for public static, used for the emitted static getters and methods.
        /// </summary>
        private const MethodAttributes Static = MethodAttributes.Public | MethodAttributes.Static;
        /// <summary>
        /// Cache of the built assemblies, keyed by simple name; it only ever holds PresentationCore
        /// and PresentationFramework. It is also the lock object that serialises building them.
        /// </summary>
        private static readonly Dictionary<string, Assembly> s_assemblies = new Dictionary<string, Assembly>();

        /// <summary>
        /// Safe to call more than once: removing first means the handler is attached exactly once,
        /// and removing a handler that is not attached does nothing.
        /// </summary>
        public static void Ensure()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= Resolve;
            AppDomain.CurrentDomain.AssemblyResolve += Resolve;
        }

        /// <summary>
        /// Runs whenever the runtime fails to find an assembly, for any name, on any thread.
        /// </summary>
        private static Assembly Resolve(object sender, ResolveEventArgs e)
        {
            // Only the simple name is compared, so a request for any version, culture or key token
            // of the two WPF assemblies gets the same built assembly.
            var name = new AssemblyName(e.Name).Name;
            // Null tells the runtime this handler has no answer, so every other assembly keeps its
            // normal lookup and failure.
            if (name != "PresentationCore" && name != "PresentationFramework")
                return null;
            // Monitor locks are re-entrant, so a nested resolve on the same thread passes through.
            // DefineFramework's Type.GetType of a PresentationCore type is such a resolve when the
            // core has not been built yet.
            lock (s_assemblies)
            {
                // First request for this name: build it. Later requests return the cached
                // assembly.
                if (!s_assemblies.TryGetValue(name, out var assembly))
                {
                    // Run-only access keeps the assembly in memory without saving it. It carries
                    // the full requested name, so it reports the identity the caller asked for.
                    var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(e.Name), AssemblyBuilderAccess.Run);
                    // Cached before its types are defined, so a resolve of the same name made
                    // while they are still being emitted returns this builder instead of starting
                    // a second assembly.
                    s_assemblies[name] = assembly = builder;
                    // A single module per assembly holds every type the Define methods emit.
                    var module = builder.DefineDynamicModule(name);
                    // Any name reaching this point is one of the two checked above, so the else
                    // branch always means PresentationFramework.
                    if (name == "PresentationCore")
                        DefineCore(module);
                    else
                        DefineFramework(module);
                }
                // The builder itself is returned; its types are already created, so the caller can
                // load them from it.
                return assembly;
            }
        }

        /// <summary>
        /// Emits PresentationCore's types in dependency order. A type used as a parent or signature
        /// is created, inline or earlier, before a type that needs it is created.
        /// </summary>
        private static void DefineCore(ModuleBuilder module)
        {
            // The Studio's main window is a dependency object: its styles register properties on it.
            var uiElement = module.DefineType("System.Windows.UIElement", TypeAttributes.Public, typeof(DependencyObject));
            // The tinnitus graph's overlay (a graph canvas) overrides the visibility's metadata and sets its rendering.
            var visibility = Enum(module, "System.Windows.Visibility", "Visible", "Hidden", "Collapsed");
            // InitOnly, so only the type initializer below assigns it.
            var visibilityProperty = uiElement.DefineField("VisibilityProperty", typeof(DependencyProperty), FieldAttributes.Public | FieldAttributes.Static | FieldAttributes.InitOnly);
            // The static constructor's IL calls DependencyProperty.Register with three arguments:
            // the name, the property type from its token, and the owner type. It then stores the
            // result in VisibilityProperty.
            var cctor = uiElement.DefineTypeInitializer().GetILGenerator();
            // First argument: the property's name.
            cctor.Emit(OpCodes.Ldstr, "Visibility");
            cctor.Emit(OpCodes.Ldtoken, visibility);
            // Turns the Visibility enum's token into its Type for Register's second argument.
            cctor.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle)));
            cctor.Emit(OpCodes.Ldtoken, uiElement);
            // Same conversion for the owner type, UIElement itself.
            cctor.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle)));
            // Register is WindowsBase's, so the property joins that library's own property
            // registry.
            cctor.Emit(OpCodes.Call, typeof(DependencyProperty).GetMethod(nameof(DependencyProperty.Register), new[] { typeof(string), typeof(Type), typeof(Type) }));
            // Stores the registered property; an override of its metadata then finds a real
            // property.
            cctor.Emit(OpCodes.Stsfld, visibilityProperty);
            // Without this return the initializer's IL would be incomplete.
            cctor.Emit(OpCodes.Ret);
            // Accepts the value and drops it.
            Method(uiElement, "set_SnapsToDevicePixels", typeof(void), typeof(bool));
            // The VRA reward window's Escape key.
            var keyArgs = module.DefineType("System.Windows.Input.KeyEventArgs", TypeAttributes.Public);
            // Answers the Key enum's zero value, whatever key was pressed.
            Method(keyArgs, "get_Key", typeof(System.Windows.Input.Key));
            // KeyEventArgs is completed inline before the delegate that names it.
            // add_PreviewKeyDown discards the handler, so a preview key handler is never called.
            Method(uiElement, "add_PreviewKeyDown", typeof(void), Delegate(module, "System.Windows.Input.KeyEventHandler", typeof(object), keyArgs.CreateType()));
            // An empty class; only its name is needed.
            Class(module, "System.Windows.SizeChangedInfo");
            // Public default constructor, so subclasses of UIElement can be constructed.
            uiElement.DefineDefaultConstructor(MethodAttributes.Public);
            // Once created, the type initializer runs on first use of UIElement and registers
            // Visibility.
            uiElement.CreateType();
            // The RECD test's edit mode sets the mouse cursor (MouseCursorHelper: a dependency
            // property with UI metadata, the arrow its default): a cursor of each name it sets.
            var cursor = Class(module, "System.Windows.Input.Cursor");
            // Cursors is a static class with one read-only field per name. Its initializer fills
            // the fields, and a getter and a property read each field back.
            var cursors = StaticClass(module, "System.Windows.Input.Cursors");
            var cursorsIl = cursors.DefineTypeInitializer().GetILGenerator();
            // Each name gets a new Cursor, so Arrow, Pen and Wait are three distinct objects. Each
            // getter returns the same instance on every call, so comparing against Cursors.Arrow
            // works.
            foreach (var name in new[] { "Arrow", "Pen", "Wait" })
            {
                // The field is private and InitOnly; only the initializer writes it.
                var field = cursors.DefineField("s_" + name, cursor, FieldAttributes.Private | FieldAttributes.Static | FieldAttributes.InitOnly);
                // Class created Cursor without a constructor, and CreateType then added a public
                // default one; that is the constructor found here.
                cursorsIl.Emit(OpCodes.Newobj, cursor.GetConstructor(Type.EmptyTypes));
                cursorsIl.Emit(OpCodes.Stsfld, field);
                var getter = cursors.DefineMethod("get_" + name, Static | MethodAttributes.SpecialName, cursor, Type.EmptyTypes);
                // The getter only loads the field.
                Returns(getter, field);
                cursors.DefineProperty(name, PropertyAttributes.None, cursor, null).SetGetMethod(getter);
            }
            // A single return closes the initializer after all three fields are stored.
            cursorsIl.Emit(OpCodes.Ret);
            // Created only after the loop, since properties and fields cannot be added to a
            // created type.
            cursors.CreateType();
            // The busy cursor service, which the Studio's UI registers when it is shown (the IMC host's show), sets the wait cursor over it: there is none.
            var mouse = StaticClass(module, "System.Windows.Input.Mouse");
            // The override cursor always reads null.
            Method(mouse, "get_OverrideCursor", Static, cursor);
            // A cursor set here is dropped.
            Method(mouse, "set_OverrideCursor", Static, typeof(void), cursor);
            mouse.CreateType();
            // Subclasses WindowsBase's PropertyMetadata, so it can go wherever that is expected.
            var uiMetadata = module.DefineType("System.Windows.UIPropertyMetadata", TypeAttributes.Public, typeof(PropertyMetadata));
            // The one constructor takes the default value and hands it to
            // PropertyMetadata(object), so the default given at registration is kept.
            var uiMetadataIl = uiMetadata.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(object) }).GetILGenerator();
            uiMetadataIl.Emit(OpCodes.Ldarg_0);
            uiMetadataIl.Emit(OpCodes.Ldarg_1);
            // Calls the base constructor with this and the value.
            uiMetadataIl.Emit(OpCodes.Call, typeof(PropertyMetadata).GetConstructor(new[] { typeof(object) }));
            uiMetadataIl.Emit(OpCodes.Ret);
            // Its options and callbacks are not modelled; only the default value is.
            uiMetadata.CreateType();
            // A tinnitus result is restored unless a right click asks to delete it.
            var mouseButtonArgs = module.DefineType("System.Windows.Input.MouseButtonEventArgs", TypeAttributes.Public);
            // The getter answers the enum's zero value, and Enum numbers members by position, so
            // ChangedButton is always Left. For example, no click ever reads as Right.
            Method(mouseButtonArgs, "get_ChangedButton", Enum(module, "System.Windows.Input.MouseButton", "Left", "Middle", "Right", "XButton1", "XButton2"));
            mouseButtonArgs.CreateType();
            // RoutedEventArgs derives from EventArgs and is created inline. The delegate's shape
            // is therefore (object, RoutedEventArgs).
            Delegate(module, "System.Windows.RoutedEventHandler", typeof(object), Class(module, "System.Windows.RoutedEventArgs", typeof(EventArgs)));
            // The application icon as an image (there is none: the icon is null).
            var bitmapSource = Class(module, "System.Windows.Media.Imaging.BitmapSource", Class(module, "System.Windows.Media.ImageSource"));
            // BitmapSizeOptions is still an uncreated builder here; its reference-type return
            // makes Method emit a null.
            var sizeOptions = module.DefineType("System.Windows.Media.Imaging.BitmapSizeOptions", TypeAttributes.Public);
            // FromEmptyOptions always returns null.
            Method(sizeOptions, "FromEmptyOptions", Static, sizeOptions);
            var imaging = StaticClass(module, "System.Windows.Interop.Imaging");
            // The bitmap getter always returns null, whatever handle and rectangle it gets; that
            // is why the icon is null.
            Method(imaging, "CreateBitmapSourceFromHIcon", Static, bitmapSource, typeof(IntPtr), typeof(Int32Rect), sizeOptions.CreateType());
            imaging.CreateType();
            // Numbered 0 and 1 by position.
            Enum(module, "System.Windows.Interop.RenderMode", "Default", "SoftwareOnly");
            // Color: every colour is the one empty value (FromRgb, the Colors, a scaled colour), and equal to itself.
            var color = module.DefineType("System.Windows.Media.Color", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.SequentialLayout, typeof(ValueType));
            // Never assigned, so it holds the type's default value.
            var empty = color.DefineField("Empty", color, FieldAttributes.Public | FieldAttributes.Static);
            // The colour arguments are ignored; every call returns a copy of Empty.
            Returns(color.DefineMethod("FromRgb", Static, color, new[] { typeof(byte), typeof(byte), typeof(byte) }), empty);
            // Ignores its alpha too: FromArgb(128, 1, 2, 3) gives a colour whose A is 0.
            Returns(color.DefineMethod("FromArgb", Static, color, new[] { typeof(byte), typeof(byte), typeof(byte), typeof(byte) }), empty);
            // Scaling a colour returns Empty as well.
            Returns(color.DefineMethod("op_Multiply", Static | MethodAttributes.SpecialName, color, new[] { color, typeof(float) }), empty);
            // Equality always answers true, so for example Colors.Red == Colors.Blue holds.
            Returns(color.DefineMethod("op_Equality", Static | MethodAttributes.SpecialName, typeof(bool), new[] { color, color }), OpCodes.Ldc_I4_1);
            // Inequality always answers false, which matches the always-true equality.
            Returns(color.DefineMethod("op_Inequality", Static | MethodAttributes.SpecialName, typeof(bool), new[] { color, color }), OpCodes.Ldc_I4_0);
            // A faded tympanogram sets its colour's alpha.
            AutoProperty(color, "A", typeof(byte));
            // Created after A, since members cannot be added afterward.
            color.CreateType();
            // Colors gets only getter methods, no property metadata; compiled callers call get_Red
            // and its kin directly.
            var colors = StaticClass(module, "System.Windows.Media.Colors");
            // Every named colour (WPF's names are System.Drawing's), and a brush of each.
            var colorNames = typeof(System.Drawing.Color).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(System.Drawing.Color)).Select(p => p.Name).ToList();
            // Every name's getter returns a copy of Empty.
            foreach (var name in colorNames)
                Returns(colors.DefineMethod("get_" + name, Static | MethodAttributes.SpecialName, color, Type.EmptyTypes), empty);
            colors.CreateType();
            // A curve's dash pattern, made from its values.
            var doubles = module.DefineType("System.Windows.Media.DoubleCollection", TypeAttributes.Public, typeof(List<double>));
            // The empty constructor, for a collection filled later.
            doubles.DefineDefaultConstructor(MethodAttributes.Public);
            // The second constructor copies values through List<double>'s IEnumerable constructor.
            var doublesIl = doubles.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(IEnumerable<double>) }).GetILGenerator();
            doublesIl.Emit(OpCodes.Ldarg_0);
            doublesIl.Emit(OpCodes.Ldarg_1);
            doublesIl.Emit(OpCodes.Call, typeof(List<double>).GetConstructor(new[] { typeof(IEnumerable<double>) }));
            doublesIl.Emit(OpCodes.Ret);
            // Created after both constructors are defined.
            doubles.CreateType();
            // Brush is the root freezable from Freezable, and SolidColorBrush derives from it.
            var solidBrush = module.DefineType("System.Windows.Media.SolidColorBrush", TypeAttributes.Public, Freezable(module, "System.Windows.Media.Brush"));
            // A public default constructor, for a brush created without a colour.
            solidBrush.DefineDefaultConstructor(MethodAttributes.Public);
            // This constructor's body is a bare return: the Color passed in is not stored, so the
            // brush's Color reads blank.
            Returns(solidBrush.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { color }));
            // Color is a backing-field property, so a colour set afterward is kept.
            AutoProperty(solidBrush, "Color", color);
            var brush = solidBrush.CreateType();
            // The level warning's glow.
            var effect = module.DefineType("System.Windows.Media.Effects.DropShadowEffect", TypeAttributes.Public, Class(module, "System.Windows.Media.Effects.Effect"));
            // The setter drops its colour.
            Method(effect, "set_Color", typeof(void), color);
            // Each of these setters drops its value.
            foreach (var name in new[] { "Opacity", "BlurRadius", "ShadowDepth" })
                Method(effect, "set_" + name, typeof(void), typeof(double));
            // The bias setter drops its value too.
            Method(effect, "set_RenderingBias", typeof(void), Enum(module, "System.Windows.Media.Effects.RenderingBias", "Performance", "Quality"));
            effect.CreateType();
            // Brushes gets one static property per colour name.
            var brushes = StaticClass(module, "System.Windows.Media.Brushes");
            foreach (var colour in colorNames)
                Property(brushes, colour, brush, OpCodes.Ldnull);
            brushes.CreateType();
            // Geometry is the root freezable; the four geometries below inherit its overrides.
            var geometry = Freezable(module, "System.Windows.Media.Geometry");
            foreach (var name in new[] { "RectangleGeometry", "LineGeometry", "PathGeometry", "GeometryGroup" })
                Freezable(module, "System.Windows.Media." + name, geometry);
            // An empty value type.
            var fontWeight = Struct(module, "System.Windows.FontWeight");
            var fontWeights = StaticClass(module, "System.Windows.FontWeights");
            // Normal, SemiBold and Bold all return the same blank value, so they compare as equal.
            foreach (var name in new[] { "Normal", "SemiBold", "Bold" })
                Property(fontWeights, name, fontWeight, OpCodes.Ldloc_0);
            fontWeights.CreateType();
            // Keyboard is a static class.
            var keyboard = StaticClass(module, "System.Windows.Input.Keyboard");
            // No key is ever down.
            Returns(keyboard.DefineMethod("IsKeyDown", Static, typeof(bool), new[] { typeof(System.Windows.Input.Key) }), OpCodes.Ldc_I4_0);
            // The main window's key handlers read the modifiers held with a key: none.
            Property(keyboard, "Modifiers", typeof(System.Windows.Input.ModifierKeys), OpCodes.Ldc_I4_0);
            // Created after IsKeyDown and Modifiers.
            keyboard.CreateType();
            // Seldavex's Command has WPF query the commands again: there is nothing to query.
            var commandManager = StaticClass(module, "System.Windows.Input.CommandManager");
            // Asking for a requery does nothing.
            Method(commandManager, "InvalidateRequerySuggested", Static, typeof(void));
            // Like the other accessors, add and remove drop the handler, so RequerySuggested is
            // never raised. SpecialName is passed explicitly because Method adds it only for get_
            // and set_ names.
            foreach (var name in new[] { "add_RequerySuggested", "remove_RequerySuggested" })
                Method(commandManager, name, Static | MethodAttributes.SpecialName, typeof(void), typeof(EventHandler));
            commandManager.CreateType();
        }

        /// <summary>
        /// Emits PresentationFramework. Its Type.GetType lookups of core types pass throwOnError,
        /// so a missing core type stops the build with an exception rather than returning null.
        /// </summary>
        private static void DefineFramework(ModuleBuilder module)
        {
            // BindingOperations is a static class.
            var bindingOperations = StaticClass(module, "System.Windows.Data.BindingOperations");
            // Returns at once; nothing is synchronised.
            Returns(bindingOperations.DefineMethod("EnableCollectionSynchronization", Static, typeof(void), new[] { typeof(IEnumerable), typeof(object) }));
            bindingOperations.CreateType();

            // Current is one application (see NewApplication). Its resources are the theme's colours
            // (blank) and nothing else.
            var application = module.DefineType("System.Windows.Application", TypeAttributes.Public, typeof(DispatcherObject));
            // Holds the single application once it is made.
            var current = application.DefineField("s_current", application, FieldAttributes.Private | FieldAttributes.Static);
            // The Current getter is built lazily: on the first call, a null field means
            // NewApplication makes the instance and it is stored. Later calls branch straight to
            // the load, so they return the same object.
            var il = application.DefineMethod("get_Current", Static | MethodAttributes.SpecialName, application, Type.EmptyTypes).GetILGenerator();
            var made = il.DefineLabel();
            il.Emit(OpCodes.Ldsfld, current);
            // A non-null field jumps past the creation.
            il.Emit(OpCodes.Brtrue, made);
            il.Emit(OpCodes.Ldtoken, application);
            il.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle)));
            // NewApplication gets the emitted Application type from the token pushed above.
            il.Emit(OpCodes.Call, typeof(PresentationCoreTypeName).GetMethod(nameof(NewApplication)));
            il.Emit(OpCodes.Stsfld, current);
            il.MarkLabel(made);
            il.Emit(OpCodes.Ldsfld, current);
            il.Emit(OpCodes.Ret);
            // Both instance methods pass their key to the static FindResource below. Neither
            // throws for an unknown key: each returns null instead.
            foreach (var name in new[] { "FindResource", "TryFindResource" })
            {
                il = application.DefineMethod(name, MethodAttributes.Public, typeof(object), new[] { typeof(object) }).GetILGenerator();
                // Argument 1, not 0, because 0 is the application instance.
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Call, typeof(PresentationCoreTypeName).GetMethod(nameof(FindResource)));
                il.Emit(OpCodes.Ret);
            }
            // The Ldtoken branch of Property makes this getter return the assembly that holds
            // PresentationCoreTypeName.
            Property(application, "ResourceAssembly", typeof(Assembly), OpCodes.Ldtoken);
            // A bare return, so LoadComponent loads nothing.
            Returns(application.DefineMethod("LoadComponent", Static, typeof(void), new[] { typeof(object), typeof(Uri) }));
            // Shutdown does nothing.
            Method(application, "Shutdown", typeof(void));

            // Resolving this full name loads PresentationCore through Resolve if it is not yet
            // built; throwOnError makes any failure an exception.
            var uiElement = Type.GetType("System.Windows.UIElement, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", true);
            // A test screen's side panel view is made with its view model as data context, which it keeps
            // (a print element's graph view is read for its graph).
            var frameworkElementBuilder = module.DefineType("System.Windows.FrameworkElement", TypeAttributes.Public, uiElement);
            // DataContext keeps what is assigned to it.
            AutoProperty(frameworkElementBuilder, "DataContext", typeof(object));
            // The core's RoutedEventHandler is needed for the Loaded accessors.
            var routedHandler = Type.GetType("System.Windows.RoutedEventHandler, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", true);
            // The handler is dropped, so Loaded is never raised.
            Method(frameworkElementBuilder, "add_Loaded", typeof(void), routedHandler);
            // Style and size setters ignore their values.
            Method(frameworkElementBuilder, "set_Style", typeof(void), Class(module, "System.Windows.Style"));
            Method(frameworkElementBuilder, "set_Width", typeof(void), typeof(double));
            Method(frameworkElementBuilder, "set_Height", typeof(void), typeof(double));
            // A print element takes its content's minimum size.
            foreach (var name in new[] { "get_MinWidth", "get_MinHeight" })
                Method(frameworkElementBuilder, name, typeof(double));
            // The remove accessor drops its handler as well.
            Method(frameworkElementBuilder, "remove_Loaded", typeof(void), routedHandler);
            // The alignment setters ignore their values; the enums are numbered by position.
            Method(frameworkElementBuilder, "set_HorizontalAlignment", typeof(void), Enum(module, "System.Windows.HorizontalAlignment", "Left", "Center", "Right", "Stretch"));
            Method(frameworkElementBuilder, "set_VerticalAlignment", typeof(void), Enum(module, "System.Windows.VerticalAlignment", "Top", "Center", "Bottom", "Stretch"));
            Method(frameworkElementBuilder, "set_UseLayoutRounding", typeof(void), typeof(bool));
            // Created here and used both as SetBinding's parameter type and as Binding's base.
            var bindingBase = Class(module, "System.Windows.Data.BindingBase");
            // SetBinding always returns a null expression.
            Method(frameworkElementBuilder, "SetBinding", Class(module, "System.Windows.Data.BindingExpressionBase"), typeof(DependencyProperty), bindingBase);
            // A styled control overrides the metadata of DefaultStyleKeyProperty in its static constructor.
            var styleKey = frameworkElementBuilder.DefineField("DefaultStyleKeyProperty", typeof(DependencyProperty), FieldAttributes.Public | FieldAttributes.Static | FieldAttributes.InitOnly);
            // Same three-argument Register pattern as Visibility: the name, typeof(object) as the
            // property type and FrameworkElement as the owner. A control's OverrideMetadata call
            // therefore finds a registered property.
            il = frameworkElementBuilder.DefineTypeInitializer().GetILGenerator();
            il.Emit(OpCodes.Ldstr, "DefaultStyleKey");
            il.Emit(OpCodes.Ldtoken, typeof(object));
            il.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle)));
            il.Emit(OpCodes.Ldtoken, frameworkElementBuilder);
            il.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle)));
            il.Emit(OpCodes.Call, typeof(DependencyProperty).GetMethod(nameof(DependencyProperty.Register), new[] { typeof(string), typeof(Type), typeof(Type) }));
            il.Emit(OpCodes.Stsfld, styleKey);
            il.Emit(OpCodes.Ret);
            // Public default constructor, so controls deriving from it can be constructed.
            frameworkElementBuilder.DefineDefaultConstructor(MethodAttributes.Public);
            // Created now because the control hierarchy below needs the real type as its base.
            var frameworkElement = frameworkElementBuilder.CreateType();
            // The metadata keeps the default value and the callback; the options are dropped.
            var metadata = module.DefineType("System.Windows.FrameworkPropertyMetadata", TypeAttributes.Public, typeof(PropertyMetadata));
            // Numbered 0 to 9 by position, not as WPF's flag values; no emitted code reads them.
            var options = Enum(module, "System.Windows.FrameworkPropertyMetadataOptions", "None", "AffectsMeasure", "AffectsArrange", "AffectsParentMeasure",
                "AffectsParentArrange", "AffectsRender", "Inherits", "OverridesInheritanceBehavior", "NotDataBindable", "BindsTwoWayByDefault");
            var callback = typeof(PropertyChangedCallback);
            // Four overloads: (default), (default, callback), (default, options) and (default,
            // options, callback).
            foreach (var parameters in new[] { new[] { typeof(object) }, new[] { typeof(object), callback }, new[] { typeof(object), options }, new[] { typeof(object), options, callback } })
            {
                // The base constructor gets the parameters minus the options.
                var passed = parameters.Where(p => p != options).ToArray();
                il = metadata.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, parameters).GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                // Argument 1 is always the default value.
                il.Emit(OpCodes.Ldarg_1);
                // When a callback is passed it is the last parameter, so its index equals the
                // parameter count, with argument 0 being this. For (object, callback) that is 2;
                // for (object, options, callback) it is 3. With (object, options) only the default
                // is passed.
                if (passed.Length == 2)
                    il.Emit(OpCodes.Ldarg, (short)parameters.Length);
                // Calls PropertyMetadata(object) or PropertyMetadata(object,
                // PropertyChangedCallback).
                il.Emit(OpCodes.Call, typeof(PropertyMetadata).GetConstructor(passed));
                il.Emit(OpCodes.Ret);
            }
            metadata.CreateType();
            // Control derives from FrameworkElement and ContentControl from Control, and both are
            // created inline.
            var contentControl = Class(module, "System.Windows.Controls.ContentControl", Class(module, "System.Windows.Controls.Control", frameworkElement));
            // The elements that views and icons name in their XAML (the fields of their generated code), each under its base.
            var types = new Dictionary<string, Type> { ["FrameworkElement"] = frameworkElement, ["Control"] = contentControl.BaseType, ["ContentControl"] = contentControl };
            // Each "Name:Base" entry derives System.Windows.Controls.Name from a type already in
            // the map. A base must come earlier in the list than its subclass; a base listed later
            // makes the lookup throw. A "Primitives." prefix puts the type in the Primitives
            // namespace.
            foreach (var pair in new[]
            {
                "UserControl:ContentControl", "Label:ContentControl", "ScrollViewer:ContentControl", "ToolTip:ContentControl",
                "Primitives.ButtonBase:ContentControl", "Button:Primitives.ButtonBase", "Primitives.ToggleButton:Primitives.ButtonBase",
                "CheckBox:Primitives.ToggleButton", "RadioButton:Primitives.ToggleButton",
                "ItemsControl:Control", "Primitives.Selector:ItemsControl", "ListBox:Primitives.Selector", "ListView:ListBox", "ComboBox:Primitives.Selector",
                "Primitives.TextBoxBase:Control", "TextBox:Primitives.TextBoxBase", "RichTextBox:Primitives.TextBoxBase", "PasswordBox:Control",
                "Primitives.RangeBase:Control", "Slider:Primitives.RangeBase", "ProgressBar:Primitives.RangeBase",
                "Panel:FrameworkElement", "Canvas:Panel", "Grid:Panel", "StackPanel:Panel", "DockPanel:Panel", "WrapPanel:Panel",
                "Decorator:FrameworkElement", "Border:Decorator", "Viewbox:Decorator", "TextBlock:FrameworkElement", "Image:FrameworkElement",
                "ContentPresenter:FrameworkElement", "Primitives.Popup:FrameworkElement", "MediaElement:FrameworkElement",
            })
            {
                // Splits each entry into the new name and its base: "Button:Primitives.ButtonBase"
                // gives Button derived from the ButtonBase made a few entries earlier.
                var names = pair.Split(':');
                // The map lookup is what needs the base created first.
                var element = module.DefineType("System.Windows.Controls." + names[0], TypeAttributes.Public, types[names[1]]);
                // What code sets on the elements it makes: the legend's text symbol.
                if (names[0] == "TextBlock")
                    foreach (var (name, type) in new[] { ("Text", typeof(string)), ("FontSize", typeof(double)),
                        ("Foreground", Type.GetType("System.Windows.Media.Brush, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", true)) })
                        Method(element, "set_" + name, typeof(void), type);
                // Stored under its own short name, so later entries can use it as a base.
                types[names[0]] = element.CreateType();
            }
            // Shape derives from FrameworkElement, and the five shapes below derive from Shape.
            var shape = Class(module, "System.Windows.Shapes.Shape", frameworkElement);
            foreach (var name in new[] { "Path", "Line", "Ellipse", "Polygon", "Rectangle" })
                Class(module, "System.Windows.Shapes." + name, shape);
            // An empty class.
            Class(module, "System.Windows.ResourceDictionary");
            // Derives from FrameworkElement.
            var hwndHost = module.DefineType("System.Windows.Interop.HwndHost", TypeAttributes.Public, frameworkElement);
            // A protected virtual Dispose(bool) that does nothing, so subclasses can override it
            // and call the base.
            Method(hwndHost, "Dispose", MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig, typeof(void), typeof(bool));
            // Created after Dispose is defined.
            hwndHost.CreateType();
            // A module action's enabled/visible binding (BaseAction): its source and path.
            var pathBuilder = module.DefineType("System.Windows.PropertyPath", TypeAttributes.Public);
            // The constructor takes the path string and stores it through the setter that
            // AutoProperty returns.
            var pathConstructor = Constructor(pathBuilder, AutoProperty(pathBuilder, "Path", typeof(string)), typeof(string));
            var path = pathBuilder.CreateType();
            // Derives from the BindingBase created earlier; CreateType gave that a public default
            // constructor, which the constructor below calls.
            var binding = module.DefineType("System.Windows.Data.Binding", TypeAttributes.Public, bindingBase);
            // Source keeps what is assigned to it.
            AutoProperty(binding, "Source", typeof(object));
            // Binding(string) calls BindingBase(), then sets Path to a new PropertyPath of the
            // string. For example, new Binding("IsEnabled").Path.Path reads "IsEnabled".
            il = binding.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(string) }).GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, bindingBase.GetConstructor(Type.EmptyTypes));
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Newobj, pathConstructor);
            // AutoProperty defines Path here and returns its setter, which this call then invokes.
            il.Emit(OpCodes.Call, AutoProperty(binding, "Path", path));
            il.Emit(OpCodes.Ret);
            binding.CreateType();
            // The Studio's main window: made, shown and given a handle, all doing nothing.
            var imageSource = Type.GetType("System.Windows.Media.ImageSource, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", true);
            // Numbered by position, like every emitted enum.
            Enum(module, "System.Windows.WindowStyle", "None", "SingleBorderWindow", "ThreeDBorderWindow", "ToolWindow");
            var state = Enum(module, "System.Windows.WindowState", "Normal", "Minimized", "Maximized");
            var startup = Enum(module, "System.Windows.WindowStartupLocation", "Manual", "CenterScreen", "CenterOwner");
            // Each virtual-screen getter answers 0.0, so the virtual screen has no size.
            var screen = StaticClass(module, "System.Windows.SystemParameters");
            foreach (var name in new[] { "VirtualScreenLeft", "VirtualScreenTop", "VirtualScreenWidth", "VirtualScreenHeight" })
                Method(screen, "get_" + name, Static, typeof(double));
            screen.CreateType();
            // Window derives from ContentControl.
            var windowBuilder = module.DefineType("System.Windows.Window", TypeAttributes.Public, contentControl);
            // This setter and those below ignore their values.
            Method(windowBuilder, "set_WindowState", typeof(void), state);
            Method(windowBuilder, "set_WindowStartupLocation", typeof(void), startup);
            foreach (var name in new[] { "Left", "Top" })
                Method(windowBuilder, "set_" + name, typeof(void), typeof(double));
            // The Icon setter drops the image source.
            Method(windowBuilder, "set_Icon", typeof(void), imageSource);
            // Show does nothing.
            Method(windowBuilder, "Show", typeof(void));
            // Hide does nothing.
            Method(windowBuilder, "Hide", typeof(void));
            // Close does nothing.
            Method(windowBuilder, "Close", typeof(void));
            // The Closed accessor drops its handler, so Closed is never raised.
            Method(windowBuilder, "add_Closed", typeof(void), typeof(EventHandler));
            // Protected and virtual, so a window subclass can override it and call the base.
            Method(windowBuilder, "OnSourceInitialized", MethodAttributes.Family | MethodAttributes.Virtual, typeof(void), typeof(EventArgs));
            // Created before Application's MainWindow getter, which names it.
            var window = windowBuilder.CreateType();
            // The main window, which the audiometer API asks the application for (there is none).
            Method(application, "get_MainWindow", window);
            // Application stays open until now, since its MainWindow getter needed Window, which
            // is built later.
            application.CreateType();
            // Only what the emitted members do is modelled here.
            var interop = module.DefineType("System.Windows.Interop.WindowInteropHelper", TypeAttributes.Public);
            // The constructor is a bare return and ignores the window.
            Returns(interop.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { window }));
            // Answers IntPtr.Zero through Method's blank local.
            Method(interop, "EnsureHandle", typeof(IntPtr));
            // Handle is IntPtr.Zero too.
            Method(interop, "get_Handle", typeof(IntPtr));
            interop.CreateType();
            // A value type with only a Left field.
            var thickness = module.DefineType("System.Windows.Thickness", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.SequentialLayout, typeof(ValueType));
            thickness.DefineField("Left", typeof(double), FieldAttributes.Public);
            // The constructor is a bare return, so Left stays 0 whatever value is passed.
            Returns(thickness.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(double) }));
            // Created after its field and constructor.
            thickness.CreateType();

            // Each of these enums has a single member, None or OK, numbered 0.
            var result = Enum(module, "System.Windows.MessageBoxResult", "None");
            var button = Enum(module, "System.Windows.MessageBoxButton", "OK");
            var image = Enum(module, "System.Windows.MessageBoxImage", "None");
            var messageBox = StaticClass(module, "System.Windows.MessageBox");
            // Show returns 0, which is None here.
            Returns(messageBox.DefineMethod("Show", Static, result, new[] { typeof(string) }), OpCodes.Ldc_I4_0);
            // The title, buttons and icon are ignored as well.
            Returns(messageBox.DefineMethod("Show", Static, result, new[] { typeof(string), typeof(string), button, image }), OpCodes.Ldc_I4_0);
            // Created after both Show overloads.
            messageBox.CreateType();

            // The file dialogs: the user picks CommonDialog.Answer (a test sets it), or cancels while it is null.
            var commonDialog = module.DefineType("Microsoft.Win32.CommonDialog", TypeAttributes.Public);
            // One static field is shared by every open and save dialog: a value set by a test
            // answers them all until it is set back to null.
            var answer = commonDialog.DefineField("Answer", typeof(string), FieldAttributes.Public | FieldAttributes.Static);
            // ShowDialog returns a nullable bool built from Answer.
            il = commonDialog.DefineMethod("ShowDialog", MethodAttributes.Public, typeof(bool?), Type.EmptyTypes).GetILGenerator();
            il.Emit(OpCodes.Ldsfld, answer);
            il.Emit(OpCodes.Ldnull);
            // An unsigned greater-than against null yields 1 for any non-null reference. For
            // example, Answer "a.csv" gives true and null gives false.
            il.Emit(OpCodes.Cgt_Un);
            // Wraps that bit in a Nullable<bool>.
            il.Emit(OpCodes.Newobj, typeof(bool?).GetConstructor(new[] { typeof(bool) }));
            il.Emit(OpCodes.Ret);
            // Public default constructor, so file dialogs can be constructed.
            commonDialog.DefineDefaultConstructor(MethodAttributes.Public);
            // FileDialog derives from the created CommonDialog.
            var fileDialog = module.DefineType("Microsoft.Win32.FileDialog", TypeAttributes.Public, commonDialog.CreateType());
            // These setters ignore their values.
            foreach (var name in new[] { "Title", "DefaultExt", "Filter", "InitialDirectory" })
                Method(fileDialog, "set_" + name, typeof(void), typeof(string));
            // These setters ignore their values.
            foreach (var name in new[] { "CheckFileExists", "RestoreDirectory" })
                Method(fileDialog, "set_" + name, typeof(void), typeof(bool));
            // FileName returns Answer itself, whatever title, filter or folder was set.
            il = fileDialog.DefineMethod("get_FileName", MethodAttributes.Public | MethodAttributes.SpecialName, typeof(string), Type.EmptyTypes).GetILGenerator();
            il.Emit(OpCodes.Ldsfld, answer);
            il.Emit(OpCodes.Ret);
            // Public default constructor.
            fileDialog.DefineDefaultConstructor(MethodAttributes.Public);
            // Created here, as the base for the two concrete dialogs.
            var file = fileDialog.CreateType();
            // Open and save dialogs behave the same way.
            foreach (var name in new[] { "Microsoft.Win32.OpenFileDialog", "Microsoft.Win32.SaveFileDialog" })
            {
                // Each derives from FileDialog.
                var dialog = module.DefineType(name, TypeAttributes.Public, file);
                // A public default constructor.
                dialog.DefineDefaultConstructor(MethodAttributes.Public);
                // Each one is created here.
                dialog.CreateType();
            }

            // An interface whose two methods are abstract, so converter classes in the tested code
            // load.
            var converter = module.DefineType("System.Windows.Data.IValueConverter", TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract);
            // Both share the (object, Type, object, CultureInfo) signature and return object.
            foreach (var method in new[] { "Convert", "ConvertBack" })
                converter.DefineMethod(method, MethodAttributes.Public | MethodAttributes.Abstract | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                    typeof(object), new[] { typeof(object), typeof(Type), typeof(object), typeof(CultureInfo) });
            // Created after both methods.
            converter.CreateType();
            // The attributes for interface methods: public, abstract, virtual and in a new slot.
            const MethodAttributes Abstract = MethodAttributes.Public | MethodAttributes.Abstract | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot;
            // What the generated code of a view with handlers in its styles or templates implements.
            var styleConnector = module.DefineType("System.Windows.Markup.IStyleConnector", TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract);
            // Connect takes an int and an object.
            styleConnector.DefineMethod("Connect", Abstract, typeof(void), new[] { typeof(int), typeof(object) });
            // Created after Connect.
            styleConnector.CreateType();
            // Convert takes an object[] and ConvertBack returns one.
            var multiConverter = module.DefineType("System.Windows.Data.IMultiValueConverter", TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract);
            multiConverter.DefineMethod("Convert", Abstract, typeof(object), new[] { typeof(object[]), typeof(Type), typeof(object), typeof(CultureInfo) });
            multiConverter.DefineMethod("ConvertBack", Abstract, typeof(object[]), new[] { typeof(object), typeof(Type[]), typeof(object), typeof(CultureInfo) });
            // Created after both methods.
            multiConverter.CreateType();

            // JournalData's document and what its TextData names (Blocks.Clear(), a TextRange over the content),
            // and what HasData asks of it (the blocks' count, the content's insertion positions).
            var block = Class(module, "System.Windows.Documents.Block");
            // A generic class with one type parameter.
            var elements = module.DefineType("System.Windows.Documents.TextElementCollection`1", TypeAttributes.Public);
            // The type parameter is named TextElementType.
            elements.DefineGenericParameters("TextElementType");
            // A public default constructor.
            elements.DefineDefaultConstructor(MethodAttributes.Public);
            // Clear is virtual and does nothing.
            Returns(elements.DefineMethod("Clear", MethodAttributes.Public | MethodAttributes.Virtual, typeof(void), Type.EmptyTypes));
            // Count is an instance getter that always returns 0.
            Property(elements, "Count", typeof(int), OpCodes.Ldc_I4_0, false);
            // Created after Clear and Count.
            elements.CreateType();
            // BlockCollection derives from TextElementCollection<Block>.
            var blocks = Class(module, "System.Windows.Documents.BlockCollection", elements.MakeGenericType(block));
            // Backward is 0 and Forward is 1.
            var direction = Enum(module, "System.Windows.Documents.LogicalDirection", "Backward", "Forward");
            // TextPointer is built with two methods.
            var pointerBuilder = module.DefineType("System.Windows.Documents.TextPointer", TypeAttributes.Public);
            // There is never a next insertion position.
            Returns(pointerBuilder.DefineMethod("GetNextInsertionPosition", MethodAttributes.Public, pointerBuilder, new[] { direction }), OpCodes.Ldnull);
            // CompareTo always answers 0, so any two pointers compare as equal.
            Returns(pointerBuilder.DefineMethod("CompareTo", MethodAttributes.Public, typeof(int), new Type[] { pointerBuilder }), OpCodes.Ldc_I4_0);
            // Created after its two methods.
            var pointer = pointerBuilder.CreateType();
            // TextRange has one constructor.
            var range = module.DefineType("System.Windows.Documents.TextRange", TypeAttributes.Public);
            // The constructor is a bare return and ignores both pointers.
            Returns(range.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { pointer, pointer }));
            // Created after its constructor.
            range.CreateType();
            // FlowDocument has three getters.
            var document = module.DefineType("System.Windows.Documents.FlowDocument", TypeAttributes.Public);
            // Blocks, ContentStart and ContentEnd are instance getters, and each returns null on
            // every document.
            Property(document, "Blocks", blocks, OpCodes.Ldnull, false);
            Property(document, "ContentStart", pointer, OpCodes.Ldnull, false);
            Property(document, "ContentEnd", pointer, OpCodes.Ldnull, false);
            // Created after its three getters.
            document.CreateType();
        }

        /// <summary>
        /// The application, made on a thread of its own that has no dispatcher: its Dispatcher is
        /// null, so the code's "not on the UI thread" checks stay false.
        /// </summary>
        public static object NewApplication(Type type)
        {
            // Filled in by the worker thread.
            object application = null;
            // Activator uses the default constructor that CreateType added to the emitted
            // Application.
            var thread = new System.Threading.Thread(() => application = Activator.CreateInstance(type));
            thread.Start();
            // Join makes sure construction has finished and the thread has ended before the
            // instance is returned.
            thread.Join();
            // get_Current stores this value, so it is made only once.
            return application;
        }

        /// <summary>The colours of SelviTixStyle's ColorsDefault.xaml, all blank; no other resource.</summary>
        public static object FindResource(object key) =>
            Array.IndexOf(new[] { "Foreground", "Background", "Highlight", "IconBackground", "LeftEar", "RightEar", "BothEars", "LeftEarInactive",
                "RightEarInactive", "BothEarsInactive", "AudiogramBackground", "AudiogramDarkLine", "AudiogramLightLine" }, key) >= 0
                ? Activator.CreateInstance(Type.GetType("System.Windows.Media.Color, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", true))
                : null;

        /// <summary>A property that keeps its value; answers its setter.</summary>
        private static MethodBuilder AutoProperty(TypeBuilder type, string name, Type propertyType)
        {
            // A private backing field named "m_" plus the property name.
            var field = type.DefineField("m_" + name, propertyType, FieldAttributes.Private);
            // The getter only loads the field.
            var getter = type.DefineMethod("get_" + name, MethodAttributes.Public | MethodAttributes.SpecialName, propertyType, Type.EmptyTypes);
            var il = getter.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, field);
            il.Emit(OpCodes.Ret);
            // The setter only stores into the field.
            var setter = type.DefineMethod("set_" + name, MethodAttributes.Public | MethodAttributes.SpecialName, typeof(void), new[] { propertyType });
            il = setter.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Stfld, field);
            il.Emit(OpCodes.Ret);
            // Both accessors are attached to one property.
            var property = type.DefineProperty(name, PropertyAttributes.None, propertyType, null);
            property.SetGetMethod(getter);
            property.SetSetMethod(setter);
            // The setter is returned so callers can emit calls to it, as Constructor and Binding's
            // constructor do.
            return setter;
        }

        /// <summary>A constructor taking the value of one property (its setter).</summary>
        private static ConstructorBuilder Constructor(TypeBuilder type, MethodBuilder setter, Type value)
        {
            // Takes one argument, of the property's type.
            var constructor = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { value });
            var il = constructor.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            // Calls object's constructor directly, so this only suits types deriving straight from
            // object, such as PropertyPath.
            il.Emit(OpCodes.Call, typeof(object).GetConstructor(Type.EmptyTypes));
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            // Stores the argument through the property's setter.
            il.Emit(OpCodes.Call, setter);
            il.Emit(OpCodes.Ret);
            return constructor;
        }

        /// <summary>A method that does nothing and answers null, false, zero or a blank struct.</summary>
        private static MethodBuilder Method(TypeBuilder type, string name, Type returnType, params Type[] parameters) =>
            Method(type, name, MethodAttributes.Public, returnType, parameters);

        /// <summary>
        /// The parameters are declared but never read.
        /// </summary>
        private static MethodBuilder Method(TypeBuilder type, string name, MethodAttributes attributes, Type returnType, params Type[] parameters)
        {
            // Getter and setter names are marked SpecialName; add_ and remove_ accessors get it
            // only when the caller passes it.
            var method = type.DefineMethod(name, attributes | (name.StartsWith("get_") || name.StartsWith("set_") ? MethodAttributes.SpecialName : 0), returnType, parameters);
            var il = method.GetILGenerator();
            // A value-type result comes from a declared local that is never written. Locals are
            // zero-initialised by default, so this gives 0, IntPtr.Zero, an enum's first member or
            // a blank struct.
            if (returnType.IsValueType && returnType != typeof(void))
            {
                il.DeclareLocal(returnType);
                il.Emit(OpCodes.Ldloc_0);
            }
            else if (returnType != typeof(void))
                il.Emit(OpCodes.Ldnull);
            // A void method is just this return.
            il.Emit(OpCodes.Ret);
            return method;
        }

        /// <summary>A freezable (WindowsBase's) that can't be frozen (Mono's Freeze is not written) and makes no copies.</summary>
        private static Type Freezable(ModuleBuilder module, string name, Type parent = null)
        {
            // With no parent the type derives from WindowsBase's Freezable; with one, from that
            // parent.
            var type = module.DefineType(name, TypeAttributes.Public, parent ?? typeof(Freezable));
            // Only a root freezable gets the overrides; derived ones such as the geometries
            // inherit them.
            if (parent == null)
            {
                // FreezeCore answers false.
                Method(type, "FreezeCore", MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig, typeof(bool), typeof(bool));
                // CreateInstanceCore answers null.
                Method(type, "CreateInstanceCore", MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig, typeof(Freezable));
            }
            return type.CreateType();
        }

        /// <summary>A delegate type (its members are the runtime's).</summary>
        private static Type Delegate(ModuleBuilder module, string name, params Type[] parameters)
        {
            // A sealed MulticastDelegate subclass.
            var type = module.DefineType(name, TypeAttributes.Public | TypeAttributes.Sealed, typeof(MulticastDelegate));
            // (object, IntPtr) is the constructor signature that compiled delegate creation calls.
            type.DefineConstructor(MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.RTSpecialName | MethodAttributes.SpecialName,
                CallingConventions.Standard, new[] { typeof(object), typeof(IntPtr) }).SetImplementationFlags(MethodImplAttributes.Runtime);
            // Invoke returns void, and its parameters give the handler's shape.
            type.DefineMethod("Invoke", MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual,
                typeof(void), parameters).SetImplementationFlags(MethodImplAttributes.Runtime);
            return type.CreateType();
        }

        /// <summary>
        /// A null parent means object. With no constructor defined, CreateType adds a public
        /// default one.
        /// </summary>
        private static Type Class(ModuleBuilder module, string name, Type parent = null) =>
            module.DefineType(name, TypeAttributes.Public, parent).CreateType();

        /// <summary>
        /// An empty, sealed, sequential value type.
        /// </summary>
        private static Type Struct(ModuleBuilder module, string name) =>
            module.DefineType(name, TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.SequentialLayout, typeof(ValueType)).CreateType();

        /// <summary>
        /// Abstract and sealed, as a C# static class compiles. It is returned uncreated, so the
        /// caller must add its members and then call CreateType.
        /// </summary>
        private static TypeBuilder StaticClass(ModuleBuilder module, string name) =>
            module.DefineType(name, TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);

        /// <summary>
        /// Int-based, with members numbered by position: "Left", "Middle", "Right" become 0, 1 and
        /// 2.
        /// </summary>
        private static Type Enum(ModuleBuilder module, string name, params string[] members)
        {
            // The underlying type is int.
            var type = module.DefineEnum(name, TypeAttributes.Public, typeof(int));
            for (var i = 0; i < members.Length; i++)
                type.DefineLiteral(members[i], i);
            // Created after all its literals.
            return type.CreateType();
        }

        /// <summary>A getter answering null, zero, (Ldloc_0) a blank struct or (Ldtoken) the tests' assembly.</summary>
        private static MethodBuilder Property(TypeBuilder type, string name, Type propertyType, OpCode value, bool isStatic = true)
        {
            // Static unless isStatic is false; only a getter, with no setter.
            var getter = type.DefineMethod("get_" + name, (isStatic ? Static : MethodAttributes.Public) | MethodAttributes.SpecialName, propertyType, Type.EmptyTypes);
            var il = getter.GetILGenerator();
            // Ldloc_0 needs a declared local, and the zero-initialised local gives the blank
            // value.
            if (value == OpCodes.Ldloc_0)
                il.DeclareLocal(propertyType);
            if (value == OpCodes.Ldtoken)
            {
                // Loads the token of PresentationCoreTypeName, turns it into a Type and reads its
                // Assembly.
                il.Emit(OpCodes.Ldtoken, typeof(PresentationCoreTypeName));
                il.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle)));
                il.Emit(OpCodes.Callvirt, typeof(Type).GetProperty(nameof(Type.Assembly)).GetGetMethod());
            }
            else
                il.Emit(value);
            il.Emit(OpCodes.Ret);
            // The getter is attached to a property of the same name.
            type.DefineProperty(name, PropertyAttributes.None, propertyType, null).SetGetMethod(getter);
            // The getter is returned to the caller.
            return getter;
        }

        /// <summary>
        /// Emits an optional value-loading opcode followed by a return.
        /// </summary>
        private static void Returns(MethodBuilder method, OpCode? value = null) => Returns(method.GetILGenerator(), value);

        private static void Returns(MethodBuilder method, FieldInfo value)
        {
            var il = method.GetILGenerator();
            // Returns the static field's current value, a copy for a struct such as Color.Empty.
            il.Emit(OpCodes.Ldsfld, value);
            il.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// A constructor gets only a return: no base constructor call and no stored arguments.
        /// </summary>
        private static void Returns(ConstructorBuilder constructor) => Returns(constructor.GetILGenerator(), null);

        private static void Returns(ILGenerator il, OpCode? value)
        {
            // Without an opcode the body is a bare return, as void methods and constructors need.
            if (value != null)
                il.Emit(value.Value);
            il.Emit(OpCodes.Ret);
        }
    }
}
