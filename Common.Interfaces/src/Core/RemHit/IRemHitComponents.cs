using System;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Playlists;

namespace Common.Interfaces.Core.RemHit
{
	/// <summary>
	/// Microphones of a REM probe or of a box.
	/// </summary>
	public enum MicrophoneSystem
	{
		RemProbe,
		Box,
		SlmInput1
	}

	/// <summary>
	/// Each value combines bits of RemHitMicsFlags: LeftProbe 5 = Left 1 + Probe 4.
	/// </summary>
	[Flags]
	public enum RemHitMics
	{
		Undefined = 0,
		LeftProbe = 5, // 1 Flag for microphone of one probe 4 single probe box 0 no probe 1 probe connected 
		LeftRef = 9, // 8 reference microphone 0 no reference 1 reference connected
		RightProbe = 6, // 2 right
		/// <summary>
		/// RightRef 10 = Right 2 + Reference 8.
		/// </summary>
		RightRef = 10, // 2 right
		/// <summary>
		/// LeftBoth 13 = Left 1 + Probe 4 + Reference 8.
		/// </summary>
		LeftBoth = 13,
		RightBoth = 14,
		/// <summary>
		/// Coupler 20 = Probe 4 + Box 16.
		/// </summary>
		Coupler = 20,
		Reference = 24,
		/// <summary>
		/// All 31 sets all five flag bits.
		/// </summary>
		All = 31
	}

	/// <summary>
	/// Single bits for side, microphone type and box.
	/// </summary>
	[Flags]
	public enum RemHitMicsFlags
	{
		Left = 0x1,
		Right = 0x2,
		Side = Left | Right,
		Probe = 0x4,
		Reference = 0x8,
		Box = 0x10
	}
}
