/*
 * Keeps the display and system awake, or releases that request, through the Win32
 * SetThreadExecutionState call with flags from NativeWindowsHelper.
 */
using System.Windows;
using System.Runtime.InteropServices;
using static Seldavex.MvvmTools.Helpers.Implementations.NativeWindowsHelper;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public static class DisableScreensaverHelper
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);
        public static void SetKeepScreenOn(bool isKeepScreenOn)
        {
            if (isKeepScreenOn)
            {
                SetThreadExecutionState(EXECUTION_STATE.ES_AWAYMODE_REQUIRED | EXECUTION_STATE.ES_CONTINUOUS |
                                        EXECUTION_STATE.ES_DISPLAY_REQUIRED | EXECUTION_STATE.ES_SYSTEM_REQUIRED);
            }
            else
            {
                // ES_CONTINUOUS on its own clears the display, system and away-mode requirements
                // set earlier, letting the screensaver and sleep run again.
                SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS);
            }
        }
    }
}
