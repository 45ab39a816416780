namespace Common.Interfaces.Hardware;

/// <summary>
/// Classes that want to be called back by the SerialPort wrapper must supply this interface to it.
/// </summary>
public interface ISerialDataHandler {
	/// <summary>
	/// Is called when the SerialPort wrapper have collected at least one line of data (including the line ending).
	/// </summary>
	/// <param name="data">The data received from the serial port (including the line ending character) as a string.</param>
	void ProcessData(string data);

	/// <summary>
	/// Called when an error reported from the Port.
	/// </summary>
	/// <param name="code">Source code where the error was initiated.</param>
	/// <param name="message">Optional message describing the error details.</param>
	void OnError(uint code, string? message = null);

	/// <summary>
	/// Is called on a read timeout.
	/// </summary>
	void OnReadTimeout();

	/// <summary>
	/// Is called on a write timeout.
	/// </summary>
	void OnWriteTimeout();
}
