using System;
using System.ComponentModel;
using System.Windows;
using Common.Interfaces.Setup;

namespace Common.Interfaces.Hardware;

/// <summary>
/// Defines what an SPL meter view model should implement.
/// </summary>
public interface ISplMeterViewModel : INotifyPropertyChanged {
	/// <summary>
	/// Gets access to the SPL meter manager.
	/// </summary>
	ISplMeterManager SplMeterManager { get; }

	/// <summary>
	/// Gets the SPL meter being configured.
	/// </summary>
	ISplMeter? SplMeter { get; }

	/// <summary>
	/// Gets or sets a filter used for which SPL meters that should be listed by the SPL meter setup UI.
	/// </summary>
	Func<ISplMeter, bool>? Filter { get; set; }

	/// <summary>
	/// Gets or sets a flag that enables/disables the view is it is not being used (so do not burn resources).
	/// </summary>
	bool UseCustom { get; set; }

	/// <summary>
	/// Gets the SPL meter setup view, or null if not available.
	/// </summary>
	FrameworkElement? SplMeterSetupView { get; }

	/// <summary>
	/// Raised when the setup UI wants to read the SPL meter information.
	/// </summary>
	event Action? ReadSplMeterInformation;
}
