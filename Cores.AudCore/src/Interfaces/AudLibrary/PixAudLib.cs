using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// The audio library's access to device records: the text of a record's strings and the records of
/// a device list. Like Module1's entry points they live in the assembly's native part, which is not
/// rebuilt.
/// </summary>
internal static unsafe class PixAudLib
{
    // The device record starts with the device's name string.
    internal static char* GetText(CPixAudioDevice* device) => Module1.GetStringData((ATL.ac*)device);

    internal static char* GetText(ATL.ac* text) => Module1.GetStringData(text);

    [DllImport("AudCore.dll", EntryPoint = "ASC__PixAudioDevices_Count", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int GetDeviceCount(CPixAudioDevices* devices);

    [DllImport("AudCore.dll", EntryPoint = "ASC__PixAudioDevices_Get", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern CPixAudioDevice* GetDevice(CPixAudioDevices* devices, int index);
}
