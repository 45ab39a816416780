using System.Collections.Generic;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware;

/// <summary>
/// Interface with REM Hit related hardware members.
/// </summary>
public interface IRemHitHardwareDevice {
	/// <summary>
	/// Gets a read-only list of supported probe gain values.
	/// </summary>
	IList<double> ProbeGains { get; }

	/// <summary>
	/// Gets a read-only list of supported reference gain values.
	/// </summary>
	IList<double> ReferenceGains { get; }

	/// <summary>
	/// Gets or sets a hint of which probe gains should be used.
	/// </summary>
	GainHintType ProbeGainHint { get; set; }

	/// <summary>
	/// Sets the status of the probe leds.
	/// </summary>
	/// <param name="side">Probe earside side.</param>
	/// <param name="ledColor">Setting for the number one LED of the probe.</param>
	void SetProbeLed(Earside side, LedColors ledColor);

	/// <summary>
	/// Gets or sets a value indicating whether the probe's leds should be used or not.
	/// </summary>
	bool UseProbeLeds { get; set; }
}
