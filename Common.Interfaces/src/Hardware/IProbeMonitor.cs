using System.ComponentModel;
namespace Common.Interfaces.Hardware;

/// <summary>
/// Interface for supporting probe state and battery monitoring.
/// </summary>
public interface IProbeMonitor : INotifyPropertyChanged {
	/// <summary>
	/// Gets or sets monitoring state.
	/// </summary>
	bool IsEnabled { get; set; }

	/// <summary>
	/// Gets battery level (in percent).
	/// </summary>
	int Level { get; set; }
}
