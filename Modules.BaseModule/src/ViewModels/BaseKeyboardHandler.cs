/*
 * Translates key events into commands by looking each event up in a key map and passing any match,
 * with a repeat flag, to a delegate supplied by the caller. Both key-down handlers (preview and
 * normal) read DownMap and pass the caller's repeat flag. Both key-up handlers read UpMap and
 * always pass false for repeat. If the map or a table is missing, the lookup fails and the handler
 * returns false. If only the delegate is missing, the call is skipped but a found key still
 * returns true.
 */
using Common.Config.Suite;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Services;
using System;

namespace Modules.BaseModule.ViewModels
{
    /// <inheritdoc />
    public class BaseKeyboardHandler : IKeyboardHandler
    {
        private readonly KeyMap m_keyMap;
        /// <summary>
        /// Receives the command and the repeat flag; its bool result is never read, so a found key
        /// counts as handled whatever it returns.
        /// </summary>
        private readonly Func<Commands, bool, bool> m_commandExecuter;

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="keyMap"></param>
        /// <param name="commandExecuter"></param>
        public BaseKeyboardHandler(KeyMap keyMap, Func<Commands, bool, bool> commandExecuter)
        {
            m_keyMap = keyMap;
            m_commandExecuter = commandExecuter;
        }


        /// <inheritdoc />
        public bool HandlePreviewKeyDown(KeyEvent keyEvent, bool repeat)
        {
            // Comparing to true turns the null from a missing map or table into a plain false.
            if (m_keyMap?.DownMap?.TryGetValue(keyEvent, out var command) == true)
            {
                m_commandExecuter?.Invoke(command, repeat);
                return true;
            }
            return false;
        }

        /// <inheritdoc />
        public bool HandleKeyDown(KeyEvent keyEvent, bool repeat)
        {
            if (m_keyMap?.DownMap?.TryGetValue(keyEvent, out var command) == true)
            {
                m_commandExecuter?.Invoke(command, repeat);
                return true;
            }
            return false;
        }

        /// <inheritdoc />
        public bool HandlePreviewKeyUp(KeyEvent keyEvent)
        {
            if (m_keyMap?.UpMap?.TryGetValue(keyEvent, out var command) == true)
            {
                m_commandExecuter?.Invoke(command, false);
                return true;
            }
            return false;
        }

        /// <inheritdoc />
        public bool HandleKeyUp(KeyEvent keyEvent)
        {
            if (m_keyMap?.UpMap?.TryGetValue(keyEvent, out var command) == true)
            {
                m_commandExecuter?.Invoke(command, false);
                return true;
            }

            return false;
        }
        /// <inheritdoc />
        public IKeyboardModifierSource KeyboardModifierSource
            => SeldavexServiceProvider.Resolve<IKeyboardModifierSource>();
    }
}
