using System.Windows.Input;

namespace Common.Interfaces.ModuleInterface
{
    /// @brief Describes keyboard event that a widget in the log panel can sign up for via Module::RegisterKey
    public struct KeyEvent
    {
        /// <summary>
        /// Main key
        /// </summary>
        public Key Key;

        /// <summary>
        /// Modifier keys, CTRL, ALT, SHIFT
        /// </summary>
        public ModifierKeys ModifierKeys;

        /// <summary>
        /// Key validation string
        /// </summary>
        /// <returns>A string reprecentation</returns>
        public override readonly string ToString()
        {
            // With no modifiers only the key is shown, for example "F5"; otherwise "Control, F5".
            if (ModifierKeys == ModifierKeys.None)
            {
                return $"{Key}";
            }
            return $"{ModifierKeys}, {Key}";
        }
    }
}
