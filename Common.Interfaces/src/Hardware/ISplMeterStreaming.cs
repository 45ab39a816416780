namespace Common.Interfaces.Hardware;

/// <summary>
/// Provide streaming of received SPL meter data.
/// </summary>
public interface ISplMeterStreaming {
	/// <summary>
	/// Starts streaming.
	/// </summary>
	bool Start();

	/// <summary>
	/// Stops streaming.
	/// </summary>
	void Stop();

	/// <summary>
	/// Gets received streaming data.
	/// </summary>
	/// <returns>An array of the received data, or null if no data is available.</returns>
	(int, double)[]? GetData();
}
