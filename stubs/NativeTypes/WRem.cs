// Declaration-only stand-in for native C++ types of the WREM device (Hardware.WREMHardware), not rebuilt: the
// decompiled C++/CLI part points at these types; they carry the names, nested types and members the
// managed code uses, and no behaviour.

// The device's Bluetooth I/O queue; CRequest is one queued request.
public unsafe struct CBtIo
{
    public unsafe struct CRequest { }
}

public unsafe partial struct CModeSwitch
{
    /// <summary>
    /// Sends a HID report (report id, index, count, data) through the mode switch.
    /// </summary>
    public static bool SendReport(CHidSwitch* modeSwitch, byte reportId, ushort index, int count, byte* data, int size, bool wait) => throw new System.NotSupportedException();
}
