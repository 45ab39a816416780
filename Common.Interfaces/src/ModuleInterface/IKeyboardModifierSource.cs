using System.ComponentModel;
namespace Common.Interfaces.ModuleInterface;

/// <summary>
/// Base interface for keyboard modifier handling.
/// </summary>
public interface IKeyboardModifierSource : INotifyPropertyChanged {
	/// <summary>
	/// Gets the state of the CTRL key.
	/// </summary>
	bool IsCtrlDown { get; }

	/// <summary>
	/// Gets the state of the SHIFT key.
	/// </summary>
	bool IsShiftDown { get; }

	/// <summary>
	/// Gets the state of the ALT key.
	/// </summary>
	bool IsAltDown { get; }

	/// <summary>
	/// Gets the state of the WIN key.
	/// </summary>
	bool IsWinDown { get; }
}
