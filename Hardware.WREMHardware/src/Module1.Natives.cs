using System.Runtime.InteropServices;
using System.Security;

// Native functions of this mixed assembly that its Module1 calls; the first commit holds no
// declarations for them. They live in the assembly's native part (the device's Bluetooth I/O
// queue), which is not rebuilt.
internal unsafe partial class Module1
{
    /// <summary>
    /// Reads two 16-byte sectors from startSector into the two buffers.
    /// </summary>
    [DllImport("WREMHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ReadSectors(CBtIo* device, byte startSector, byte* first, byte* second);

    [DllImport("WREMHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void OnTimerTick(CBtIo* device);

    [DllImport("WREMHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ClearRequests(CBtIo* device, [MarshalAs(UnmanagedType.U1)] bool all);

    [DllImport("WREMHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ClearResponses(CBtIo* device, [MarshalAs(UnmanagedType.U1)] bool all);

    [DllImport("WREMHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IsDeviceReady(CBtIo* device, int index);

    [DllImport("WREMHardware.dll", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IsDeviceBusy(CBtIo* device, int index);
}
