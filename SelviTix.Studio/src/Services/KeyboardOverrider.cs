/*
 * Implements IKeyboardOverrider as a plain settable holder: the flags and delegates carry no logic
 * here, so any behaviour comes from whoever assigns the delegates and whoever reads them.
 */
using System;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Enums;

namespace SelviTix.Studio.Services
{
    public class KeyboardOverrider : IKeyboardOverrider
    {
        public bool Disable { get; set; }
        public bool Stop { get; set; }
        public bool PreviewMode { get; set; }

        public Func<KeyEvent, bool, bool> OverridePreviewKeyDown { get; set; }

        public Func<KeyEvent, bool> OverridePreviewKeyUp { get; set; }

        public Func<KeyEvent, bool, bool> OverrideKeyDown { get; set; }

        public Func<KeyEvent, bool> OverrideKeyUp { get; set; }

        /// <summary>
        /// The nullable result lets a handler give a third answer, null, besides true and false.
        /// </summary>
        public Func<Commands, bool?> OverrideCommand { get; set; }
    }
}
