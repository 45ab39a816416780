namespace Common.Interfaces.Hardware;

/// <summary>
/// Interface for supporting HW offset handling.
/// </summary>
public interface IRemHitHardwareOffsets {
	/// <summary>
	/// Gets HW offset for Reference microphone.
	/// </summary>
	double BaseRefOffset { get; }

	/// <summary>
	/// Gets HW offset for Probe microphone (tube).
	/// </summary>
	double BaseProbeOffset { get; }
}
