using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Windows API calls used across the suite.
    /// </summary>
    public static partial class NativeWindowsHelper
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);

        [DllImport("kernel32.dll")]
        public static extern int GetCurrentProcessId();

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr ExtractAssociatedIcon(IntPtr hInst, StringBuilder lpIconPath, out ushort lpiIcon);

        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PathIsNetworkPath(string pszPath);

        /// <summary>
        /// The high bit (0x8000) is set while the key is down.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern short GetAsyncKeyState(int vKey);

        /// <summary>
        /// Whether the key with this virtual-key code (for letters, the capital letter) is down now.
        /// </summary>
        public static bool IsAsyncKeyState(int vKey)
        {
            return (GetAsyncKeyState(vKey) & 0x8000) != 0;
        }
    }
}
