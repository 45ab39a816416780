/*
 * Starts the client process. It builds the configuration and registers it, and makes sure only one
 * process runs by handing the command line of any later launch to the first one. It then creates
 * the WPF application, merges its resource dictionaries, applies process priority and rendering
 * settings from the app config, and runs the message loop. Once the application starts, OnStartup
 * builds the MainViewModel, shows its window and activates it. Any exception thrown during this
 * sequence is logged and shown in a message box, and then Main returns.
 */
using Common.Config.Suite;
using Common.SuiteTools;
using ConfigurationNS;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Seldavex.MvvmTools.Services.Interfaces;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using System.Xml.XPath;
using SelviTix.VRAClient.ViewModels;
using Configuration = ConfigurationNS.Configuration;


namespace SelviTix.VRAClient
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Shared by Main, LoadResources and OnStartup, so it must be assigned before LoadResources
        /// reads its color settings.
        /// </summary>
        private static Configuration m_configuration;
        /// <summary>
        /// When this has a value at startup, OnStartup shuts the application down with that code
        /// instead of opening the main window.
        /// </summary>
        private static int? m_exitCode;
        private static MainViewModel m_mainViewModel;

        [STAThread]
        public static void Main()
        {
            try
            {
                // STEP: Create configuration
                m_configuration = new Configuration("VRAClient");
                // Published both as SuiteProps.Configuration and as the registered IConfiguration
                // service, so shared code can reach it either way.
                SuiteProps.Configuration = m_configuration;
                SuiteProps.Register<Common.Interfaces.Configuration.IConfiguration>(m_configuration);

                // STEP: Setup single instance
                var singleInstanceProvider = new SingleInstance(@"Global\SelviTix_VRAClient_UID");
                SeldavexServiceProvider.Register<ISingleAplicationArgumentProvider>(singleInstanceProvider);

                // STEP: if not the first instance, then pass the commandline to the first instance and exit
                if (!singleInstanceProvider.IsFirstInstance)
                {
                    // A later launch forwards its full command line, including the executable path
                    // that GetCommandLineArgs puts first, and exits without creating any window.
                    singleInstanceProvider.PassArgumentsToFirstInstance(Environment.GetCommandLineArgs());
                    return;
                }

                singleInstanceProvider.ListenForArgumentsFromSuccessiveInstances();

                // STEP: Create Application
                var app = new App();

                // Reads m_configuration, which is why the configuration step has to come first.
                LoadResources(app);

                app.Startup += OnStartup;
                app.InitializeComponent();
                // Closing the main window alone does not end the process; MainViewModel.OnClosing
                // calls Shutdown itself.
                app.ShutdownMode = ShutdownMode.OnExplicitShutdown;

                // STEP: Apply the configured process priority
                ProcessPriorityClass priorityClass;
                // A missing or unrecognised PriorityClass setting makes TryParse fail and leaves
                // the process priority unchanged.
                if (Enum.TryParse(ConfigurationManager.AppSettings.Get("PriorityClass"), out priorityClass))
                {
                    Process.GetCurrentProcess().PriorityClass = priorityClass;
                }

                // STEP: If hardware acceleration is disabled, we want to use software rendering
                if (Convert.ToBoolean(ConfigurationManager.AppSettings.Get("DisableHardwareAcceleration")))
                {
                    // Reached only for a true value; a missing setting converts to false, while
                    // text that is not a boolean throws into the catch below.
                    RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
                }

                // STEP: Run application
                app.Run();
            }
            catch (Exception exception)
            {
                // Log the error
                ErrorLogger.LogWithTime("VRAError", exception);
                // The message box shows at most the first 4200 characters and always appends an
                // ellipsis line, so a 5000-character trace is cut to 4200 characters and a
                // 300-character one is shown whole.
                var errorMessage = exception.ToString();
                // Show the user a message
                SuiteProps.ErrorMessageBox($"{errorMessage.Substring(0, Math.Min(errorMessage.Length, 4200))}\n...", null);
            }
        }

        /// <summary>
        /// Builds the merged dictionary list in a fixed order: one color dictionary, then brushes,
        /// the shared style, the runtime style and icons. WPF searches later merged dictionaries
        /// first, so on duplicate keys the later entries win.
        /// </summary>
        private static void LoadResources(App app)
        {
            var mergedDictionaries = app.Resources.MergedDictionaries;
            var colorSettings = m_configuration.SettingsManager.GetSetting<ColorSettings>();
            ResourceDictionary themedColors = null;
            if (!String.IsNullOrEmpty(colorSettings.ThemeName))
            {
                try
                {
                    // A theme is used only when ThemeName is set, but the XAML is read from
                    // FilePath; any load or parse failure is logged and falls back to the default
                    // colors.
                    var xmlReader = XmlReader.Create(colorSettings.FilePath);
                    mergedDictionaries.Add(themedColors = (ResourceDictionary)XamlReader.Load(xmlReader));
                }
                catch (Exception exception)
                {
                    ErrorLogger.LogWithTime("Error", exception.ToString());
                    themedColors = null;
                }
            }

            // This is null either when no theme is named or when loading it failed, so exactly one
            // color dictionary is always added.
            if (themedColors == null)
            {
                var colorDictionary = new ResourceDictionary
                {
                    Source = new Uri("pack://application:,,,/SelviTixStyle;component/ColorsDefault.xaml")
                };
                mergedDictionaries.Add(colorDictionary);
            }

            var brushDictionary = new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/SelviTixStyle;component/Brushes.xaml")
            };
            mergedDictionaries.Add(brushDictionary);

            var commonResources = new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/ElvaNia;component/Style/SelviTixStyle.xaml")
            };
            mergedDictionaries.Add(commonResources);

            var runtimeResources = new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/ElvaNia;component/Style/SelviTixRuntimeStyle.xaml")
            };
            mergedDictionaries.Add(runtimeResources);

            var icons = new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/Icons;component/Icons.xaml")
            };
            mergedDictionaries.Add(icons);
        }

        private static void OnStartup(object sender, StartupEventArgs startupEventArgs)
        {
            if (m_exitCode != null)
            {
                Current.Shutdown(m_exitCode.Value);
                return;
            }

            // The view model creates the MainWindow itself; it becomes the application's main
            // window before it is shown, and Activate runs only after Show.
            m_mainViewModel = new MainViewModel(m_configuration);
            Current.MainWindow = (Window)m_mainViewModel.View;
            ((Window)m_mainViewModel.View).Show();

            m_mainViewModel.Activate();
        }
    }
}
