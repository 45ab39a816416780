/*
 * Bit flags naming which parts of a signal's state changed; values combine with bitwise OR, None
 * is zero and All sets every bit.
 */
using System;

namespace Cores.AudCore
{
	[Flags]
	public enum SignalUpdateFlags : uint
	{
		None = 0u,
		Level = 1u,
		IsSignalPresented = 2u,
		InputGain = 4u,
		SignalType = 8u,
		InputType = 16u,
		InputChannel = 32u,
		OutputChannel = 64u,
		Frequency = 128u,
		PulseType = 256u,
		Monitor = 512u,
		Equalization = 1024u,
		Weighting = 2048u,
		SignalSuspended = 4096u,
		PulseTiming = 8192u,
		MinMaxLevels = 16384u,
		All = 4294967295u
	}
}
