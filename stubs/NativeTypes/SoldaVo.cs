// Declaration-only stand-in for native C++ types of the device layer, not rebuilt: the decompiled
// C++/CLI parts point at these types; they carry the names, nested types and members the managed code
// uses, and no behaviour.

using System.Runtime.InteropServices;

// The calibration record stored in a REM probe of the SoldaVo device (16 bytes, the layout the older
// copy ALNOZORemProbeStateMonitor.cs reads by offset).
[StructLayout(LayoutKind.Explicit, Size = 16)]
public unsafe struct CProbeData
{
    [FieldOffset(0)] public byte version;
    [FieldOffset(1)] public short reference;
    [FieldOffset(3)] public short probe;
    [FieldOffset(5)] public ushort year;
    [FieldOffset(7)] public byte month;
    [FieldOffset(8)] public byte day;
    [FieldOffset(14)] public ushort crc;
}
