using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Hardware.CommonHardware;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Hardware.WREMHardware;

internal partial class WREMMixerLine : BaseMixerLine
{
	private unsafe CModeSwitch* m_modeSwitch;

	protected override int Count => 8;

	/// <summary>
	/// Maps an input pin to its slot among the 8 inputs given by Count. AudInput, and any value not
	/// listed, has no slot and throws ArgumentException.
	/// </summary>
	protected override int InputIndex(InputPinType inputType)
	{
		switch (inputType)
		{
		case InputPinType.ExtInput:
			return 6;
		case InputPinType.ControlInput:
			return 7;
		case InputPinType.Fm:
			return 1;
		case InputPinType.AudInput:
			break;
		case InputPinType.PhoneIn:
			return 0;
		case InputPinType.AccExt1:
			return 2;
		case InputPinType.AccExt2:
			return 3;
		case InputPinType.AccExt3:
			return 4;
		case InputPinType.AccExt4:
			return 5;
		}
		throw new ArgumentException("InputPinType unknown");
	}

	/// <summary>
	/// The line's number on the device, which the mixer write sends: the bit of its pin in the
	/// device's pin mask (USB out 1 left 0 ... FF amp right 11), so the envelope bit of a line is
	/// 1 shifted by this number.
	/// </summary>
	protected override int OutputIndex()
	{
		int mask = Module1.OutputTypeToPinMask(m_outputType);
		int index = 0;
		while (mask > 1)
		{
			mask >>= 1;
			++index;
		}
		return index;
	}

	/// <summary>
	/// Sends the buffer as report 52, addressed by this line's output index. KeepAlive keeps this
	/// object reachable until the native call returns, because only the raw pointer is passed.
	/// </summary>
	protected override unsafe void Write(byte* data, uint size)
	{
		CModeSwitch* modeSwitch = this.m_modeSwitch;
		byte bReportID = 52;
		int outputIndex = this.OutputIndex();
		CModeSwitch.SendReport((CHidSwitch*)modeSwitch, bReportID, (ushort)outputIndex, 1, data, (int)size, false);
		GC.KeepAlive(this);
	}

	public unsafe WREMMixerLine(CModeSwitch* modeSwitch, OutputPinType outputType, List<InputPinType> inputTypes)
		: base(outputType, inputTypes)
	{
		this.m_modeSwitch = modeSwitch;
	}
}
