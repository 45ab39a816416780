namespace Common.Interfaces.Hardware;

/// <summary>
/// Extends IRemHitHardwareDevice with REM-specific members.
/// </summary>
public interface IRemHardwareDevice : IRemHitHardwareDevice {
	/// <summary>
	/// Gets the number of microphones supported by a REM device.
	/// </summary>
	int RemMicrophoneNumber { get; }
}
