namespace Common.Interfaces.Hardware;

using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;

/// <summary>
/// Extends IHardwareDevice with routing specific members.
/// </summary>
public interface IRoutedHardwareDevice : IHardwareDevice, IDisposable {
	/// <summary>
	/// Specifies fixed damping values used.
	/// </summary>
	[Flags]
	enum MuteDamping {
		/// <summary>
		/// Specifies fixed damping input.
		/// </summary>
		MuteDamping = 200,
	}

	/// <summary>
	/// Gets or sets the main sample frequency.
	/// </summary>
	int Frequency { get; set; }

	/// <summary>
	/// Gets or sets hardware routing value.
	/// </summary>
	/// <param name="outputType">OutputType to set the value for.</param>
	/// <param name="inputType">InputType to set the value for.</param>
	/// <param name="damping">Value to set.</param>
	void SetRoutingValue(OutputType outputType, InputType inputType, double damping);

	/// <summary>
	/// Clears the output levels and input routing for the specifed type.
	/// </summary>
	/// <param name="outputType">OutputType to clear levels for.</param>
	void ClearRoutingValues(OutputType outputType);

	/// <summary>
	/// Mutes or unmutes output.
	/// </summary>
	/// <param name="outputTypes">List of OutputTypes to mute/unmute.</param>
	/// <param name="mute">True to mute; false to unmute.</param>
	/// <param name="wait">Specifies if operation should wait until the action is completed.</param>
	/// <returns>True if success; otherwise false.</returns>
	bool MuteOutputs(IList<OutputType> outputTypes, bool mute, bool wait = true);

	/// <summary>
	/// Mutes or unmutes a particular input source.
	/// </summary>
	/// <param name="outputType">OutputType to mute.</param>
	/// <param name="inputType">InputType to mute.</param>
	/// <param name="mute">True to mute; false to unmute.</param>
	/// <returns>True if success; otherwise false.</returns>
	bool MuteInput(OutputType outputType, InputType inputType, bool mute);

	/// <summary>
	/// Sets level directly on output.
	/// </summary>
	/// <param name="outputType">The output type to set level for.</param>
	/// <param name="level">Level to set.</param>
	void SetLevel(OutputType outputType, double level);

	/// <summary>
	/// Applies new level and routine setting.
	/// </summary>
	void Apply();

	/// <summary>
	/// Sets temporary input gain.
	/// </summary>
	/// <param name="inputType">Input type to set gain.</param>
	/// <param name="gain">New gain to set.</param>
	/// <returns>True if success; false of failure or input gain not supported.</returns>
	bool SetInputGain(InputType inputType, double gain);

	/// <summary>
	/// Gets input gain range for the specified input.
	/// </summary>
	/// <param name="inputType">The input type to get the range for.</param>
	/// <param name="min">Output value specifying the minimum gain value.</param>
	/// <param name="max">Output value specifying the maximum gain value.</param>
	/// <returns>True if success; false of failure or input gain not supported.</returns>
	bool GetInputGainRange(InputType inputType, ref double min, ref double max);

	/// <summary>
	/// Gets maximum usable level for the specified output and signal type (and optional frequency).
	/// </summary>
	/// <param name="outputType">The output type to get maximum level for.</param>
	/// <param name="signalType">The signal type to get maximum level.</param>
	/// <param name="frequency">The optional frequency to get maximum level for.</param>
	/// <returns>The maximum usable level.</returns>
	double GetMaxLevel(OutputType outputType, SignalType signalType, int? frequency = null);
}
