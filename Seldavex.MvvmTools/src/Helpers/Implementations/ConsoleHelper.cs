using System;
using System.Runtime.InteropServices;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Controls Console windows in Windows 32 systems.
    /// </summary>
    public class ConsoleHelper
    {
        /// <summary>
        /// Shared by the whole process, because the process can own at most one console.
        /// </summary>
        private static bool m_isAttached;

        /// <summary>
        /// Attach to existing console.
        /// </summary>
        /// <param name="consoleId">The id of the process whose console to attach to (uint.MaxValue = attach to the parent process).</param>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool AttachConsole(UInt32 consoleId);

        /// <summary>
        /// Deattach from existing console.
        /// </summary>
        /// <returns>True if the method succeed.</returns>
        [DllImport("kernel32.dll")]
        static extern bool FreeConsole();

        /// <summary>
        /// Create a new console windows.
        /// </summary>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool AllocConsole();

        /// <summary>
        /// Retrieve the current console window.
        /// </summary>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// Change window visibility.
        /// </summary>
        /// <param name="hWnd">Console window</param>
        /// <param name="nCmdShow">Indicate what to do (hidden/show) with the window represented by the specified handle.</param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        const int SW_HIDE = 0;
        const int SW_SHOW = 5;

        /// <summary>
        /// Attach to the console of the parent process, if there is one,
        /// such as when started from a command prompt.
        /// </summary>
        /// <returns>True if the method succeed</returns>
        public static Boolean Attach()
        {
            if (!m_isAttached)
            {
                // uint.MaxValue asks to attach to the parent process's console. The call fails
                // when there is none, such as when started from Explorer, and the flag then stays
                // false so a later call tries again.
                m_isAttached = AttachConsole(uint.MaxValue);
            }
            return m_isAttached;
        }

        /// <summary>
        /// Detach if previously attached.
        /// </summary>
        public static void Detach()
        {
            // FreeConsole is called only after this class attached or allocated a console, so a
            // console it never took is left alone.
            if (m_isAttached)
            {
                FreeConsole();
                m_isAttached = false;
            }
        }

        /// <summary>
        /// Get flag indicating if we are attached.
        /// </summary>
        public static Boolean IsAttached => m_isAttached;

        /// <summary>
        /// Show the existing debug window console, or create one if there is none.
        /// </summary>
        public static void Show() // Shows the console window
        {
            var handle = GetConsoleWindow();
            // With no console window, a new one is created and marked attached, so Detach releases
            // it later.
            if (handle == IntPtr.Zero)
            {
                AllocConsole();
                m_isAttached = true;
            }
            else
            {
                // An existing console window, attached or only hidden, is shown again instead of
                // allocating a second one.
                ShowWindow(handle, SW_SHOW); // 5
            }
        }

        /// <summary>
        /// Hide the debug window console.
        /// </summary>
        public static void Hide() // Hides the console window
        {
            var handle = GetConsoleWindow();
            if (handle != IntPtr.Zero)
            {
                ShowWindow(handle, SW_HIDE); //0 
            }
        }
    }// class ConsoleHelper
}
