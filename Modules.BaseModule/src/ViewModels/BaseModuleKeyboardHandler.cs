/*
 * Routes a module's key events through a chain of steps: an external keyboard overrider, then a
 * command lookup, then the selected test's own handler, and last the module's command delegate.
 * The selected test is only asked when setup is not showing. The overrider's PreviewMode flag
 * decides which pair acts: the preview handlers when it is set, the normal handlers when it is
 * clear. Its Disable flag turns all four off. The key map is built once in the constructor,
 * merging the suite-wide map and then the module's own map. Normal key-down also claims arrow keys
 * and Space when nothing else handles them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Common.Config.Suite;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;

namespace Modules.BaseModule.ViewModels
{
    /// <inheritdoc />
    public class BaseModuleKeyboardHandler : IKeyboardHandler
    {
        private readonly BaseModuleViewModel m_baseModuleViewModel;
        private readonly IKeyboardOverrider m_keyboardOverrider;
        private readonly KeyMap             m_keyMap;
        private readonly Func<Commands, bool> m_commandExecuter;

        /// <summary>
        /// HandleKeyDown returns true for these keys as its last step, so they count as handled
        /// even when no command or test used them.
        /// </summary>
        private readonly List<Key> m_keysAlwaysToHandle = new List<Key>
        {
            Key.Right,
            Key.Left,
            Key.Up,
            Key.Down,
            Key.Space,
        };

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="baseModuleViewModel"></param>
        /// <param name="commandExecuter"></param>
        public BaseModuleKeyboardHandler(BaseModuleViewModel baseModuleViewModel, Func<Commands, bool> commandExecuter)
        {
            m_baseModuleViewModel = baseModuleViewModel;
            var keyMapSettings = SuiteProps.Resolve<KeyMapSettings>();
            var moduleKeyMaps = keyMapSettings?.ModuleKeyMaps;
            // The field is readonly and still unset at this point, so a new empty map is always
            // created before merging.
            if (m_keyMap == null) m_keyMap = new KeyMap();
            if (moduleKeyMaps != null)
            {
                // The suite map is merged first and the module map second; what happens to a key
                // present in both is decided inside KeyMap.MergeFrom.
                if (moduleKeyMaps.TryGetValue(ModuleId.Suite, out var suiteKeyMap))
                {
                    m_keyMap.MergeFrom(suiteKeyMap);
                }
                if (moduleKeyMaps.TryGetValue(baseModuleViewModel.ModuleId, out var moduleKeyMap))
                {
                    m_keyMap.MergeFrom(moduleKeyMap);
                }
            }            
            m_commandExecuter = commandExecuter;
            // Every handler reads this overrider without a null check, so the module controller
            // must supply one.
            m_keyboardOverrider = m_baseModuleViewModel.ModuleController.KeyboardOverrider;
        }

        /// <summary>
        ///     Returns true or false if the current keyboard handler is overriding command and telling specific return value.
        ///     Otherwise returns null.
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private bool? CommandOverridden(Commands command)
        {
            // A non-null answer from OverrideCommand decides the result outright. A null answer
            // with Stop set ends handling as unhandled. Otherwise, and when no OverrideCommand is
            // set, null tells the caller to continue.
            if (m_keyboardOverrider.OverrideCommand != null)
            {
                var overrideHandle = m_keyboardOverrider.OverrideCommand(command);
                if (overrideHandle != null) return overrideHandle.Value;
                if (m_keyboardOverrider.Stop) return false;
            }

            return null;
        }

        /// <summary>
        ///     Handles PrewiewKeyDown event
        /// </summary>
        /// <param name="keyEvent"></param>
        /// <param name="repeat"></param>
        /// <returns></returns>
        public virtual bool HandlePreviewKeyDown(KeyEvent keyEvent, bool repeat)
        {
            // Preview handlers act only in PreviewMode, and the normal handlers only outside it,
            // so each event is processed by at most one of the two paths.
            if (m_keyboardOverrider.Disable) return false;
            if (!m_keyboardOverrider.PreviewMode) return false;
            if (m_keyboardOverrider.OverridePreviewKeyDown != null)
            {
                // A true from the key-level override ends handling as handled. A false with Stop
                // set ends it as unhandled. Any other false lets the chain continue.
                if (m_keyboardOverrider.OverridePreviewKeyDown(keyEvent, repeat)) return true;
                if (m_keyboardOverrider.Stop) return false;
            }

            // Zero stands for "no command" when the key is not in DownMap, and is still offered to
            // CommandOverridden.
            Commands command = 0;
            m_keyMap?.DownMap?.TryGetValue(keyEvent, out command);

            var overrideHandle = CommandOverridden(command);
            // For example, if OverrideCommand returns false for a mapped key, the event is
            // unhandled and neither the test nor the delegate sees it.
            if (overrideHandle is bool) return (bool) overrideHandle;

            // While setup is showing, the selected test is skipped and only the module's own key
            // map applies.
            if (!m_baseModuleViewModel.IsShowingSetup)
            {
                var handled = m_baseModuleViewModel.SelectedTest?.KeyboardHandler
                    ?.HandlePreviewKeyDown(keyEvent, repeat);
                if (handled == true) return true;
            }

            // A held key's repeats do not re-run its command; such a repeat falls through to false
            // even though the key is mapped.
            if (command != 0 && !repeat)
            {
                m_commandExecuter?.Invoke(command);
                return true;
            }
            return false;
        }

        /// <summary>
        ///     Handles PrewieKeyUp event
        /// </summary>
        /// <param name="keyEvent"></param>
        /// <returns></returns>
        public virtual bool HandlePreviewKeyUp(KeyEvent keyEvent)
        {
            if (m_keyboardOverrider.Disable) return false;
            if (!m_keyboardOverrider.PreviewMode) return false;
            if (m_keyboardOverrider.OverridePreviewKeyUp != null)
            {
                if (m_keyboardOverrider.OverridePreviewKeyUp(keyEvent)) return true;
                if (m_keyboardOverrider.Stop) return false;
            }

            // Key-up looks up no command to offer OverrideCommand, so its presence together with
            // Stop ends handling straight away.
            if (m_keyboardOverrider.OverrideCommand != null && m_keyboardOverrider.Stop) return false;

            if (!m_baseModuleViewModel.IsShowingSetup)
            {
                var handled = m_baseModuleViewModel.SelectedTest?.KeyboardHandler?.HandlePreviewKeyUp(keyEvent);
                if (handled == true) return true;
            }

            // Key-up commands come from UpMap, are never passed to OverrideCommand and have no
            // repeat check.
            if (m_keyMap?.UpMap?.TryGetValue(keyEvent, out var command) == true)
                // handle keyboard up only if command was already implemented with KeyDown
            {
                m_commandExecuter?.Invoke(command);
                return true;
            }
            return false;
        }

        /// <summary>
        ///     Handles KeyDown event
        /// </summary>
        /// <param name="keyEvent"></param>
        /// <param name="repeat"></param>
        /// <returns></returns>
        public virtual bool HandleKeyDown(KeyEvent keyEvent, bool repeat)
        {
            if (m_keyboardOverrider.Disable) return false;
            if (m_keyboardOverrider.PreviewMode) return false;
            if (m_keyboardOverrider.OverrideKeyDown != null)
            {
                if (m_keyboardOverrider.OverrideKeyDown(keyEvent, repeat)) return true;
                if (m_keyboardOverrider.Stop) return false;
            }

            Commands command = 0;
            m_keyMap?.DownMap?.TryGetValue(keyEvent, out command);

            var overrideHandle = CommandOverridden(command);
            if (overrideHandle is bool) return (bool) overrideHandle;

            if (!m_baseModuleViewModel.IsShowingSetup)
            {
                var handled = m_baseModuleViewModel.SelectedTest?.KeyboardHandler
                    ?.HandleKeyDown(keyEvent, repeat);
                if (handled == true) return true;
            }

            if (command != 0 && !repeat)
            {
                m_commandExecuter?.Invoke(command);
                return true;
            }
            // For example, an unmapped Left arrow, or a repeat of a mapped one, returns true,
            // while an unmapped letter key returns false.
            return m_keysAlwaysToHandle.Contains(keyEvent.Key);
        }

        /// <summary>
        ///     Handles KeyUp event
        /// </summary>
        /// <param name="keyEvent"></param>
        /// <returns></returns>
        public virtual bool HandleKeyUp(KeyEvent keyEvent)
        {
            if (m_keyboardOverrider.Disable) return false;
            if (m_keyboardOverrider.PreviewMode) return false;
            if (m_keyboardOverrider.OverrideKeyUp != null)
            {
                if (m_keyboardOverrider.OverrideKeyUp(keyEvent)) return true;
                if (m_keyboardOverrider.Stop) return false;
            }

            if (m_keyboardOverrider.OverrideCommand != null && m_keyboardOverrider.Stop) return false;

            if (!m_baseModuleViewModel.IsShowingSetup)
            {
                var handled = m_baseModuleViewModel.SelectedTest?.KeyboardHandler
                    ?.HandleKeyUp(keyEvent);
                if (handled == true) return true;
            }

            if (m_keyMap?.UpMap?.TryGetValue(keyEvent, out var command) == true)
                // handle keyboard up only if command was already implemented with KeyDown
            {
                m_commandExecuter?.Invoke(command);
                return true;
            }
            return false;
        }

        /// <summary>
        ///     Returns IKeyboardModifierSource
        /// </summary>
        public IKeyboardModifierSource KeyboardModifierSource
            => SuiteProps.Resolve<IKeyboardModifierSource>();
    }
}
