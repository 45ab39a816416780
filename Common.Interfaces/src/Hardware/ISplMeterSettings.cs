using System;
using System.ComponentModel;
using Common.Interfaces.Setup;

namespace Common.Interfaces.Hardware;

/// <summary>
/// Base interface for SPL meter custom settings.
/// </summary>
public interface ISplMeterSettings: ISettings, INotifyPropertyChanged, ICloneable {
	/// <summary>
	/// Gets the name of the settings.
	/// </summary>
	string Name { get; }
}
