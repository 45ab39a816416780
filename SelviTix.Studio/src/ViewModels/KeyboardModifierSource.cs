/*
 * Turns raw key events into bindable modifier flags. The caller passes each key to ProcessKey with
 * whether it went down or up, ProcessKey sets the matching flag, and consumers read the flags
 * through IKeyboardModifierSource.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using System.Windows.Input;
using Common.Interfaces.ModuleInterface;

namespace SelviTix.Studio.ViewModels
{
    /// <summary>
    /// Keeps track of the state of the ctrl, shift, and alt keys
    /// </summary>
    internal class KeyboardModifierSource : PropertyChangeHelper, IKeyboardModifierSource
    {
        #region Member Variables

        private bool m_isCtrlDown;
        private bool m_isShiftDown;
        private bool m_isAltDown;
        private bool m_isWinDown;

        #endregion

        #region Properties

        public bool IsCtrlDown
        {
            get { return m_isCtrlDown; }
            set { SetProperty(value, ref m_isCtrlDown); }
        }

        public bool IsShiftDown
        {
            get { return m_isShiftDown; }
            set { SetProperty(value, ref m_isShiftDown); }
        }

        public bool IsAltDown
        {
            get { return m_isAltDown; }
            set { SetProperty(value, ref m_isAltDown); }
        }

        public bool IsWinDown
        {
            get { return m_isWinDown; }
            set { SetProperty(value, ref m_isWinDown); }
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Left and right variants share one flag, so releasing either side clears it. For example,
        /// LeftShift down, then RightShift down, then LeftShift up leaves IsShiftDown false.
        /// </summary>
        internal void ProcessKey(Key key, bool keyDown)
        {
            switch (key)
            {
                case Key.LWin:
                case Key.RWin:
                    IsWinDown = keyDown;
                    break;
                case Key.LeftShift:
                case Key.RightShift:
                    IsShiftDown = keyDown;
                    break;
                case Key.LeftCtrl:
                case Key.RightCtrl:
                    IsCtrlDown = keyDown;
                    break;
                case Key.LeftAlt:
                case Key.RightAlt:
                    IsAltDown = keyDown;
                    break;
            }

            // Alt and Windows are then read from KeyboardHelper, which overrides what the switch
            // just set for those two keys; any other key, such as a letter, also refreshes them.
            IsAltDown = KeyboardHelper.IsAltDown;
            IsWinDown = KeyboardHelper.IsWindowsDown;
        }

        #endregion
    }
}
