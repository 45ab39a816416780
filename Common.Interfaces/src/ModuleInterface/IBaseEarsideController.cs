using System.ComponentModel;
using Common.Interfaces.Enums;

namespace Common.Interfaces.ModuleInterface;

/// <summary>
/// Interface that handles minimal earside functionality.
/// </summary>
public interface IBaseEarsideController : INotifyPropertyChanged {
	/// <summary>
	/// Gets or sets which earside that should be active.
	/// </summary>
	Earside Earside { get; set; }

	/// <summary>
	/// Gets or sets whether dual earside is allowed or not.
	/// Ie if both ears can be measured at the same time.
	/// </summary>
	bool SupportDualEarside { get; set; }

	/// <summary>
	/// Gets or sets a flag forcing the earside selection to / both,
	/// overruling the normal selected earside.
	/// </summary>
	bool IsBothDisabled { get; set; }

	/// <summary>
	/// Gets if earside has been swapped for this earside.
	/// </summary>
	bool EarsidesSwapped { get; }
}
