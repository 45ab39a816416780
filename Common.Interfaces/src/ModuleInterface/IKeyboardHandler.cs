namespace Common.Interfaces.ModuleInterface;

using Common.Interfaces.Enums;

/// <summary>
/// This interface is used for keyboard handling.
/// </summary>
public interface IKeyboardHandler {
	/// <summary>
	/// The HandlePreviewKeyDown method handles the key down event (https://msdn.microsoft.com/en-us/library/system.windows.input.keyboard.previewkeydown.aspx).
	/// </summary>
	/// <param name="keyEvent">The key event.</param>
	/// <param name="repeat">If true, the event is a repeat event.</param>
	/// <returns>True if the function takes care of the event completely; otherwise false.</returns>
	bool HandlePreviewKeyDown(KeyEvent keyEvent, bool repeat);

	/// <summary>
	/// The HandlePreviewKeyUp method handles the key up event (https://msdn.microsoft.com/en-us/library/system.windows.input.keyboard.previewkeyup.aspx).
	/// </summary>
	/// <param name="keyEvent">The key event.</param>
	/// <returns>True if the function takes care of the event completely; otherwise false.</returns>
	bool HandlePreviewKeyUp(KeyEvent keyEvent);

	/// <summary>
	/// The HandleKeyDown method handles the key down event (https://msdn.microsoft.com/en-us/library/system.windows.input.keyboard.keydown.aspx).
	/// </summary>
	/// <param name="keyEvent">The key event.</param>
	/// <param name="repeat">If true, the event is a repeat event.</param>
	/// <returns>True if the function takes care of the event completely; otherwise false.</returns>
	bool HandleKeyDown(KeyEvent keyEvent, bool repeat);

	/// <summary>
	/// The HandleKeyUp method handles the key up event (https://msdn.microsoft.com/en-us/library/system.windows.input.keyboard.keyup.aspx).
	/// </summary>
	/// <param name="keyEvent">The key event.</param>
	/// <returns>True if the function takes care of the event completely; otherwise false.</returns>
	bool HandleKeyUp(KeyEvent keyEvent);

	/// <summary>
	/// The keyboard modifier object.
	/// </summary>
	IKeyboardModifierSource KeyboardModifierSource { get; }
}
