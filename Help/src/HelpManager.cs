/*
 * Finds a compiled help (.chm) file named after the running executable and opens topics in it
 * through Windows Forms help. The constructor resolves the file path once into static state shared
 * by all members. It looks under the configured languages folder first, then next to the
 * executable. ShowHelp initializes on first use, records a telemetry event, then shows the topic.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using System.Windows.Forms;

using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.SuiteTools;

using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;

namespace Help
{
    public class HelpManager
    {
        public static string PageNotFound = "about:blank";

        /// <summary>
        /// Holds the most recently constructed instance, which Current and IsInitialized read.
        /// </summary>
        private static HelpManager m_helpModuleInstance = null;

        private static string m_path;
        /// <summary>
        /// Created only when a help file was found; it becomes the help window's owner when
        /// TopmostWindow is false.
        /// </summary>
        private static Control m_dummyHostControl = null;

        public HelpManager()
        {
            // The instance registers itself first, so a direct new HelpManager() also makes
            // IsInitialized true.
            HelpManager.m_helpModuleInstance = this;
            IConfiguration configuration = SeldavexServiceProvider.Resolve<IConfiguration>();
            string startupPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            if (configuration != null)
            {
                m_path = ResolvePath(Path.Combine(startupPath, configuration.LanguagesPath));
            }
            // Falls back to the executable's folder when configuration is missing or the languages
            // folder holds no help file.
            if (m_path == null)
            {
                m_path = ResolvePath(startupPath);
            }

            if (m_path != null)
            {
                m_dummyHostControl = new Control();
            }
        }

        /// <summary>
        /// For MyApp.exe under UI culture de-CH, tries rootDir\de-CH\MyApp.chm, then
        /// rootDir\de\MyApp.chm, then rootDir\MyApp.chm, and returns null if none exists.
        /// </summary>
        private string ResolvePath(string rootDir)
        {
            string chmFile = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + ".chm";
            string result;
            result = Path.Combine(rootDir, CultureInfo.CurrentUICulture.Name, chmFile);
            if (File.Exists(result))
                return result;
            result = Path.Combine(rootDir, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, chmFile);
            if (File.Exists(result))
                return result;
            result = Path.Combine(rootDir, chmFile);
            if (File.Exists(result))
                return result;
            return null;
        }

        public static HelpManager Current
        {
            get
            {
                return m_helpModuleInstance;
            }
        }

        /// <summary>
        /// Returns null for an empty name and PageNotFound when no help file exists; otherwise
        /// prefers a CurrentCulture subfolder beside the .chm and falls back to an unchecked base
        /// path.
        /// </summary>
        public string GetPage(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            string page;
            if (m_path == null)
                return PageNotFound;
            string dir = Path.GetDirectoryName(m_path);
            page = Path.Combine(dir, CultureInfo.CurrentCulture.Name, name + ".html");
            if (File.Exists(page))
                return page;
            return Path.Combine(dir, name + ".html");
        }

        public static bool TopmostWindow
        {
            get;set;
        }= true;

        public static bool IsInitialized
        {
            get
            {
                return m_helpModuleInstance != null;
            }
        }

        public static void Initialize()
        {
            if (m_helpModuleInstance == null)
            {
                m_helpModuleInstance = new HelpManager();
            }
        }

        public static bool ShowHelp(string targetPage)
        {
            // Holding Ctrl+Shift+F1 first shows the topic name in a message box.
            if (KeyboardHelper.IsCtrlShiftDown && KeyboardHelper.IsKeyDown(System.Windows.Input.Key.F1))
            {
                SuiteProps.InfoMessageBox(targetPage, null);
            }
            if (!IsInitialized)
            {
                Initialize();
            }
            // Logged even when no help file exists; skipped if no telemetry service resolves.
            SuiteProps.Resolve<ITelemetryControl>()?.Event("Help", new List<(string, object)> { ("Page", targetPage), ("Language", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName) });
            if (m_path != null)
            {
                // Opens targetPage.html inside the .chm; a null owner leaves the help window
                // unowned.
                System.Windows.Forms.Help.ShowHelp(TopmostWindow ? null : m_dummyHostControl, m_path, HelpNavigator.Topic, targetPage + ".html");
                return true;
            }
            return false;
        }
    }
}
