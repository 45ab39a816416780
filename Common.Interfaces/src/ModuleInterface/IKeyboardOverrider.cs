using System;
using Common.Interfaces.Enums;

namespace Common.Interfaces.ModuleInterface;

/// <summary>
/// The KeyboardOverrider class allow to overrides the keyboard handling.
/// </summary>
public interface IKeyboardOverrider {
	/// <summary>
	/// Specifies if  keyboard processing should be disabled temporary.
	/// </summary>
	bool Disable { get; set; }

	/// <summary>
	/// Specifies that the keyboard should stop the operation.
	/// </summary>
	bool Stop { get; set; }

	/// <summary>
	/// Pecifies that keyboard overrider should store the events ass preview events
	/// (so that lower layers should not get to know the event).
	/// </summary>
	bool PreviewMode { get; set; }

	/// <summary>
	/// A function handling preview keydown events.
	/// </summary>
	Func<KeyEvent, bool, bool>? OverridePreviewKeyDown { get; set; }

	/// <summary>
	/// A function handling preview keyup events.
	/// </summary>
	Func<KeyEvent, bool>? OverridePreviewKeyUp { get; set; }

	/// <summary>
	/// A function handling main keydown events.
	/// </summary>
	Func<KeyEvent, bool, bool>? OverrideKeyDown { get; set; }

	/// <summary>
	/// A function handling main keyup events.
	/// </summary>
	Func<KeyEvent, bool>? OverrideKeyUp { get; set; }

	/// <summary>
	/// A function handling commands.
	/// </summary>
	Func<Commands, bool?>? OverrideCommand { get; set; }
}
