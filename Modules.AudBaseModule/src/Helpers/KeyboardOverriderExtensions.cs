/*
 * SaveState copies the overrider's three flags and five handler delegates into a private State
 * object and hands it out as a plain object. RestoreState casts that object back and writes all
 * eight values onto the overrider. Call SaveState before installing a dialog's own handlers, then
 * call RestoreState with that same token. The handlers come back as the same delegate references
 * that were saved.
 */
using System;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;

namespace Modules.AudBaseModule.Helpers
{
    /// <summary>
    /// Saves what a keyboard overrider holds, so a dialog can put its own handlers in and give the
    /// former ones back when it closes.
    /// </summary>
    internal static class KeyboardOverriderExtensions
    {
        /// <summary>
        /// Private, so only SaveState can make the token that RestoreState accepts.
        /// </summary>
        private class State
        {
            public bool Disable;
            public bool Stop;
            public bool PreviewMode;
            public Func<KeyEvent, bool, bool> OverridePreviewKeyDown;
            public Func<KeyEvent, bool> OverridePreviewKeyUp;
            public Func<KeyEvent, bool, bool> OverrideKeyDown;
            public Func<KeyEvent, bool> OverrideKeyUp;
            public Func<Commands, bool?> OverrideCommand;
        }

        public static object SaveState(this IKeyboardOverrider overrider)
        {
            return new State
            {
                Disable = overrider.Disable,
                Stop = overrider.Stop,
                PreviewMode = overrider.PreviewMode,
                OverridePreviewKeyDown = overrider.OverridePreviewKeyDown,
                OverridePreviewKeyUp = overrider.OverridePreviewKeyUp,
                OverrideKeyDown = overrider.OverrideKeyDown,
                OverrideKeyUp = overrider.OverrideKeyUp,
                OverrideCommand = overrider.OverrideCommand,
            };
        }

        public static void RestoreState(this IKeyboardOverrider overrider, object savedState)
        {
            // Any object not made by SaveState throws InvalidCastException here; null passes the
            // cast and throws NullReferenceException on the next line.
            var state = (State)savedState;
            overrider.Disable = state.Disable;
            overrider.Stop = state.Stop;
            overrider.PreviewMode = state.PreviewMode;
            overrider.OverridePreviewKeyDown = state.OverridePreviewKeyDown;
            overrider.OverridePreviewKeyUp = state.OverridePreviewKeyUp;
            overrider.OverrideKeyDown = state.OverrideKeyDown;
            overrider.OverrideKeyUp = state.OverrideKeyUp;
            overrider.OverrideCommand = state.OverrideCommand;
        }
    }
}
