/*
 * Finds an install directory in the registry, makes it a source for native DLLs and managed
 * assemblies, then creates API objects by reflection. Initialize reads a current-user path and
 * falls back to a local-machine path. It adds that directory to the native DLL search and hooks
 * AssemblyResolve. GetApi calls Initialize when no directory is set yet, so callers need not call
 * it first. Destroy uses the stored cookie to undo the native search entry.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace SolroLio
{
    public static class ApiFactory
    {
        #region DLL imports

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern int AddDllDirectory([MarshalAs(UnmanagedType.LPWStr)] string lpPathName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool RemoveDllDirectory(int cookie);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool SetDefaultDllDirectories([MarshalAs(UnmanagedType.U4)] int directoryFlags);

        #endregion

        /// <summary>
        /// Set by Initialize; once it is non-empty, later Initialize calls return true at once.
        /// </summary>
        static string m_installDir;
        /// <summary>
        /// Nonzero only while the directory is registered; Destroy resets it to zero so it is
        /// removed once.
        /// </summary>
        static int m_cookie;

        #region Public Functions

        public static bool Initialize()
        {
            if (!string.IsNullOrEmpty(m_installDir))
                return true;

            // HKEY_CURRENT_USER\SOFTWARE\SelviTix\ActiveStudioPath
            m_installDir = (string)Registry.CurrentUser.OpenSubKey(@"SOFTWARE\SelviTix", false)?.GetValue("ActiveStudioPath");

            if (string.IsNullOrEmpty(m_installDir))
            {
                // HKEY_LOCAL_MACHINE\SOFTWARE\SelviTix\Studio
                m_installDir = (string)Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SelviTix\Studio", false)?.GetValue("Path");
            }
            else
            {
                // The current-user value holds a file path, so only its directory is kept; the
                // local-machine value is used as stored.
                m_installDir = Path.GetDirectoryName(m_installDir);
            }

            if (string.IsNullOrEmpty(m_installDir))
            {
                return false;
            }

            // Changes the process-wide native search order before the install directory is added
            // to it.
            SetDefaultDllDirectories(0x00001000);
            m_cookie = AddDllDirectory(m_installDir);

            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Destroy();

            return true;
        }

        public static void Destroy()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolve;

            if (m_cookie != 0)
            {
                RemoveDllDirectory(m_cookie);
                m_cookie = 0;
            }
        }

        public static object GetApi(string assemblyName, string fullClassName, params object[] args)
        {
            if (string.IsNullOrEmpty(m_installDir) && !Initialize())
                return null;

            // If default probing fails, Load raises AssemblyResolve, which loads the assembly from
            // the install directory.
            var asm = Assembly.Load(assemblyName);

            if (asm == null)
                return null;

            var type = asm.GetType(fullClassName);

            if (type == null)
                return null;

            return Activator.CreateInstance(type, args);
        }

        public static T GetApi<T>(params object[] args) where T : class
        {
            if (string.IsNullOrEmpty(m_installDir) && !Initialize())
                return null;

            return (T)Activator.CreateInstance(typeof(T), args);
        }

        #endregion

        #region Private Functions

        static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var name = args.Name.Split(',')[0] + ".dll";

            // WPF Uses resource dll's to show the UI
            if (name.EndsWith(".resources.dll", StringComparison.OrdinalIgnoreCase))
                return null;

            var path = Path.Combine(m_installDir, name);

            try
            {
                // dll is already loaded?
                var asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == args.Name);

                if (asm != null)
                    return asm;

                return Assembly.LoadFrom(path);

            }
            catch (Exception)
            {
                // A missing or unloadable file yields null, so the runtime reports the load
                // failure to the caller.
                return null;
            }
        }

        #endregion
    }
}
