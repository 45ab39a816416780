/*
 * Declares callback delegates, a product-type enum and a device interface whose members exchange
 * raw pointers and single-byte booleans with native code, so the file needs unsafe code and
 * explicit marshalling.
 */
using System.Runtime.InteropServices;
using Common.Interfaces.Enums;

/// <summary>
/// The U1 attribute marshals the bool return as one byte, not the four-byte Win32 BOOL.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
delegate bool OnWriteDelegate();

namespace Hardware
{
    namespace CommonHardware
    {
        public delegate void DeviceChangeDelegate([MarshalAs(UnmanagedType.U1)] bool AddedOrRemoved);
        public delegate void DeviceErrorDelegate(uint code, string message);

        public enum ProductType
        {
            AUD,
            REM,
            HIT,
            WREM
        }

        public unsafe interface IBtRemHardwareDevice : Common.Interfaces.Hardware.IRemHardwareDevice, Common.Interfaces.Hardware.IHardwareDevice
        {
            CModeSwitch* ModeSwitch { get; }
            bool UseProbeLeds { [return: MarshalAs(UnmanagedType.U1)] get; }
            /// <summary>
            /// Sector data passes through raw pointers, so the caller supplies the buffers.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U1)]
            bool ReadBTSector(int address, int sector, byte* data, void* readDataVector);
            [return: MarshalAs(UnmanagedType.U1)]
            bool WriteBTSector(int address, int sector, byte* data, void* readDataVector);
            [return: MarshalAs(UnmanagedType.U1)]
            bool WriteLastConnectedSerial(Earside earside, string serial);
            /// <summary>
            /// Reads back the serial that WriteLastConnectedSerial stores for the same ear side.
            /// </summary>
            string ReadLastConnectedSerial(Earside earside);
        }
    }
}
