namespace Common.Interfaces.ModuleInterface;

/// <summary>
/// Interface that the splash screen implements so that the
/// application's ModuleController can update the current text of the splash.
/// </summary>
public interface IStartupSplash {
	/// <summary>
	/// Gets or Sets the Status message of the loading animation on the splash screen.
	/// </summary>
	string? Message { get; set; }
}
