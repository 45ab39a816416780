/*
 * Reads the keyboard state at the moment of the call. The modifier properties ask WPF's Keyboard
 * about the left and the right key of each pair. The combined properties AND those results
 * together. GetCharFromKey goes through user32 to turn a WPF key into the character that the
 * current layout and shift state would type.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// The keyboard state as WPF sees it at the time of the call.
    /// </summary>
    public static class KeyboardHelper
    {
        /// <summary>
        /// Keyboard.Modifiers merges the left and right keys into one flag each.
        /// </summary>
        public static ModifierKeys ModifierKeys => Keyboard.Modifiers;

        public static bool IsKeyDown(Key key) => Keyboard.IsKeyDown(key);

        public static bool IsShiftDown => IsKeyDown(Key.LeftShift) || IsKeyDown(Key.RightShift);

        public static bool IsCtrlDown => IsKeyDown(Key.LeftCtrl) || IsKeyDown(Key.RightCtrl);

        public static bool IsAltDown => IsKeyDown(Key.LeftAlt) || IsKeyDown(Key.RightAlt);

        public static bool IsWindowsDown => IsKeyDown(Key.LWin) || IsKeyDown(Key.RWin);

        /// <summary>
        /// Other keys do not matter: Ctrl+Shift+Alt also counts as true.
        /// </summary>
        public static bool IsCtrlShiftDown => IsCtrlDown && IsShiftDown;

        public static bool IsCtrlAltDown => IsCtrlDown && IsAltDown;

        public static bool IsCtrlShiftTabDown => IsCtrlShiftDown && IsKeyDown(Key.Tab);

        /// <summary>
        /// The character the key types with the current keyboard layout and shift state, or null
        /// when it types none.
        /// </summary>
        public static char? GetCharFromKey(Key key)
        {
            // ToUnicode and MapVirtualKey work on Win32 virtual-key codes, not on WPF Key values.
            var virtualKey = (uint)KeyInterop.VirtualKeyFromKey(key);
            // GetKeyboardState fills one byte for each of the 256 virtual keys, so the array needs
            // that size. The shift and caps bits in it decide the case of the result.
            var keyboardState = new byte[256];
            GetKeyboardState(keyboardState);
            // Map type 0 turns a virtual-key code into a scan code.
            var scanCode = MapVirtualKey(virtualKey, 0);
            var buffer = new StringBuilder(2);
            // Only a return of 1 (exactly one character written) gives a character. Zero (no
            // character), negative (dead key) and values of 2 or more all give null.
            return ToUnicode(virtualKey, scanCode, keyboardState, buffer, buffer.Capacity, 0) == 1 ? buffer[0] : (char?)null;
        }

        [DllImport("user32.dll")]
        private static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKey(uint uCode, uint uMapType);

        [DllImport("user32.dll")]
        private static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState,
            [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff, int cchBuff, uint wFlags);
    }
}
