/*
 * Maps input pin types to slot indices for a nine-slot mixer line and sends raw byte buffers for
 * its output through a native call on a stored mode-switch pointer. The constructor hands the
 * output type and input list to the base class and keeps the pointer, which Write later uses with
 * OutputIndex.
 */
using System.Collections.Generic;
using Hardware.CommonHardware;
using Common.Interfaces.Hardware;

using System;

class MixerLine
    : BaseMixerLine
{
    /// <summary>
    /// Unmanaged pointer from the caller; this class never frees it, so it must stay valid while
    /// Write can run.
    /// </summary>
    unsafe CModeSwitch * m_modeSwitch;

    protected override int Count
    {
        get
        {
            return 9;
        }
    }

    protected override int InputIndex(InputPinType inputType)
    {
        // Several inputs share a slot; for example, FMTuner and PlaybackMode1 both give 1. Every
        // returned value lies in 0 to 8.
        switch (inputType)
        {
            case InputPinType.CD:
                return 3;
            case InputPinType.Bluetooth:
                return 4;
            case InputPinType.AUX1:
                return 2;
            case InputPinType.FMTuner:
                return 1;
            case InputPinType.DABTuner:
                return 0;
            case InputPinType.PlaybackMode1:
                return 1;
            case InputPinType.PlaybackMode1Mixed:
                return 2;
            case InputPinType.PlaybackMode2:
                return 7;
            case InputPinType.XSPortLeft:
                return 5;
            case InputPinType.XSPortRight:
                return 6;
            case InputPinType.XS1:
                return 5;
            case InputPinType.XS2:
                return 6;
            case InputPinType.OpticalIn:
                return 8;
            case InputPinType.OpticalOut:
                return 8;
            case InputPinType.CDMerus:
                return 0;
            case InputPinType.TapeIn:
                return 7;
        }
        // Any unlisted input type reaches this exception.
        throw new ArgumentException("InputPinType unknown");
    }
    protected override unsafe void Write(byte * data, uint size)
    {
        unsafe
        {
            Module1.aio((CHidSwitch*)m_modeSwitch, (byte)0x44, (ushort)OutputIndex(),
                        1, data, (int)size, false);
        }
        // Keeps this instance reachable until the native call has returned.
        GC.KeepAlive(this);
    }

public unsafe MixerLine(OutputPinType outputType,
                 CModeSwitch* modeSwitch,
                 List<InputPinType> inputs)
           : base(outputType, inputs)
    {
        // Stored as given, without a null check.
        m_modeSwitch = modeSwitch;
    }

}  // class MixerLine
