using System;
using Common.Interfaces.Enums;

namespace Common.Interfaces.ModuleInterface;

/// <summary>
/// Defines earside switching notifications.
/// </summary>
public interface IEarsideController : IBaseEarsideController {

	/// <summary>
	/// Gets the "natural default" earside to use.
	/// If simulated left is set, simulated left will be returned.
	/// </summary>
	Earside DefaultEarside { get; }

	/// <summary>
	/// Gets single earside to use without swapping.
	/// If simulated left is active, simulated left is returned.
	/// If simulated left is active and left side is selected. left side is returned.
	/// </summary>
	Earside SingleEarside { get; }

	/// <summary>
	/// Makes the default (natural) earside the current earside.
	/// </summary>
	/// <returns>Either Left or Right, or Both.</returns>
	Earside MakeDefaultEarside();

	/// <summary>
	/// Makes the single (natural) earside the current earside.
	/// If simulated left is active, make simulated left current.
	/// </summary>
	/// <returns>Either Left or Right, if SingleEarside is Both, Right is returned.</returns>
	Earside MakeSingleEarside();

	/// <summary>
	/// The EarsideChanging event is raised when the SwappableEarside method is assigned and the actual input is goingto change.
	/// </summary>
	event Action<bool, Earside> EarsideChanging;

	/// <summary>
	/// Toggles between current earside and alternate earside.
	/// </summary>
	/// <param name="supportDualEarside">If true, earside switching toggles between supported earsides only.
	/// If false, within the BOTH option is included in the toggle.</param>
	/// <returns>The selected earside.</returns>
	Earside Toggle(bool supportDualEarside = false);
}
