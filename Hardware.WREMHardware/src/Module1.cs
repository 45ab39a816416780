/*
 * Static helpers work on a CBtIo device through raw byte offsets into its memory, and map
 * OutputPinType values to channel numbers, pin masks and codes. A device's timer handle is stored
 * at offset 20. SetTimerIdle re-arms that timer through the Win32 timer-queue API. Ticks arrive
 * through TimerCallback or HandleTimer, and both check the byte at offset 24 before calling
 * OnTimerTick. WaitForReady and WaitWhileBusy poll the device with Sleep and timeGetTime, and
 * FindAttenuationIndex snaps a requested level to an entry in an attenuation table.
 */
using System.Runtime.InteropServices;
using System.Security;
using Common.Interfaces.Hardware;
using Hardware.SoldaVo;
using Hardware.CommonHardware;

internal unsafe partial class Module1
{
    [DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Winapi)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep
    (
        uint p0
    );

    [DllImport("WINMM.dll", CallingConvention = CallingConvention.Winapi)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint timeGetTime();

    [DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Winapi)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int ChangeTimerQueueTimer(void* TimerQueue, void* Timer, uint DueTime, uint Period);

    [return : MarshalAs(UnmanagedType.U1)]
    internal static bool ReadSectors
    (
        CBtIo*  device,
        byte    startSector,
        byte*   sectors
    )
    {
        // The extra argument points 16 bytes into the same buffer as the first.
        return ReadSectors(device, startSector, sectors, sectors + 16);
    }

    internal static int GetState
    (
        CBtIo*  device
    )
    {
        // Reads the 32-bit value stored 64 bytes into the device object.
        return *(int*)((byte*)device + 64);
    }

    [return : MarshalAs(UnmanagedType.U1)]
    internal static bool RequestEquals
    (
        CBtIo.CRequest* left,
        CBtIo.CRequest* right
    )
    {
        byte* leftBytes = (byte*)left;
        byte* rightBytes = (byte*)right;
        // Requests are equal when their first 18 bytes match; any bytes after that are ignored.
        if (leftBytes[0] != rightBytes[0] || leftBytes[1] != rightBytes[1])
        {
            return false;
        }
        for (int i = 2; i < 18; i++)
        {
            if (leftBytes[i] != rightBytes[i])
            {
                return false;
            }
        }
        return true;
    }

    [return : MarshalAs(UnmanagedType.U1)]
    internal static bool IsRequestActive
    (
        CBtIo.CRequest* request
    )
    {
        // A nonzero 32-bit value at offset 20 marks the request as active.
        return *(int*)((byte*)request + 20) != 0;
    }

    /// <summary>
    /// The parameters follow the Win32 timer-queue callback shape, and lpParam is the device
    /// itself.
    /// </summary>
    internal static void TimerCallback
    (
        void*   lpParam,
        byte    TimerOrWaitFired
    )
    {
        // A nonzero byte at offset 24 suppresses the tick, so both timer entry points honour the
        // same flag.
        if (*((byte*)lpParam + 24) == 0)
        {
            OnTimerTick((CBtIo*)lpParam);
        }
    }

    internal static void HandleTimer
    (
        CBtIo*  device
    )
    {
        if (*((byte*)device + 24) == 0)
        {
            OnTimerTick(device);
        }
    }

    internal static void ResetQueues
    (
        CBtIo*  device
    )
    {
        // Requests are cleared before responses, and both calls pass true.
        ClearRequests(device, true);
        ClearResponses(device, true);
    }

    [return : MarshalAs(UnmanagedType.U1)]
    internal static bool WaitForReady
    (
        CBtIo*  device
    )
    {
        if (IsDeviceReady(device, 0))
        {
            return true;
        }
        // Unsigned subtraction keeps the elapsed time right even if timeGetTime wraps around. The
        // loop polls every 40 ms and gives up after about 5 seconds, which is roughly 125 polls.
        uint start = timeGetTime();
        do
        {
            Sleep(40u);
            if (IsDeviceReady(device, 0))
            {
                return true;
            }
        }
        while (timeGetTime() - start < 5000u);
        return false;
    }

    [return : MarshalAs(UnmanagedType.U1)]
    internal static bool WaitWhileBusy
    (
        CBtIo*  device
    )
    {
        // Works like WaitForReady but waits for the busy state to clear. It returns true at once
        // if the device is not busy.
        if (!IsDeviceBusy(device, 0))
        {
            return true;
        }
        uint start = timeGetTime();
        do
        {
            Sleep(40u);
            if (!IsDeviceBusy(device, 0))
            {
                return true;
            }
        }
        while (timeGetTime() - start < 5000u);
        return false;
    }

    internal static void SetTimerIdle
    (
        CBtIo*  device,
        [MarshalAs(UnmanagedType.U1)] bool idle
    )
    {
        // The device holds its timer handle 20 bytes in. A null queue argument refers to the
        // default timer queue.
        void* timer = *(void**)((byte*)device + 20);
        if (idle)
        {
            // When idle, the timer fires every 360000 ms, which is six minutes.
            ChangeTimerQueueTimer(null, timer, 360000u, 360000u);
        }
        else
        {
            // When active, the first tick comes after 5 ms and later ticks every 250 ms.
            ChangeTimerQueueTimer(null, timer, 5u, 250u);
        }
    }

    internal static int OutputTypeToChannel
    (
        OutputPinType outputType
    )
    {
        // The side bits (Left and Right) are stripped so that either side maps to the same
        // channel; unknown kinds give 0.
        OutputPinType kind = outputType & ~OutputPinType.Both;
        switch (kind)
        {
            case OutputPinType.FF:
                return 1;
            case OutputPinType.FFAmp:
                return 16;
            case OutputPinType.MonitorHeadset:
                return 2;
            default:
                return 0;
        }
    }

    internal static ushort OutputTypeToPinMask
    (
        OutputPinType outputType
    )
    {
        int mask = 0;
        // The two top flag bits select which side gets a pin; the low part names the output kind.
        // With both flags set, the two masks for that kind are ORed, e.g. MonitorHeadset gives 0x40 |
        // 0x80 = 0xC0.
        OutputPinType kind = outputType & ~OutputPinType.Both;
        // Each right-side mask is its left-side mask shifted up one bit, such as 0x40 and 0x80, or
        // 0x1 and 0x2. A value with neither side flag, or an unlisted kind, gives 0.
        if ((outputType & OutputPinType.Left) != OutputPinType.Undefined)
        {
            switch (kind)
            {
                case OutputPinType.MonitorHeadset:
                    mask = 0x40;
                    break;
                case OutputPinType.FF:
                    mask = 0x100;
                    break;
                case OutputPinType.FFAmp:
                    mask = 0x400;
                    break;
                case OutputPinType.UsbOut1:
                    mask = 0x1;
                    break;
                case OutputPinType.UsbOut2:
                    mask = 0x4;
                    break;
            }
        }
        if ((outputType & OutputPinType.Right) != OutputPinType.Undefined)
        {
            switch (kind)
            {
                case OutputPinType.MonitorHeadset:
                    mask |= 0x80;
                    break;
                case OutputPinType.FF:
                    mask |= 0x200;
                    break;
                case OutputPinType.FFAmp:
                    mask |= 0x800;
                    break;
                case OutputPinType.UsbOut1:
                    mask |= 0x2;
                    break;
                case OutputPinType.UsbOut2:
                    mask |= 0x8;
                    break;
            }
        }
        return (ushort)mask;
    }

    internal static int FindAttenuationIndex
    (
        float*  attn,
        int     size,
        double* level
    )
    {
        // A first entry at or below minus MUTE_DAMPING is skipped, so the mute level is never
        // chosen.
        int start = attn[0] <= (float)(-BaseHardwareDevice.MUTE_DAMPING) ? 1 : 0;
        float last = attn[size - 1];
        // Levels are distances below the last table entry. For a table ascending toward its last
        // entry, the method picks the first entry within the requested distance and writes the
        // actual distance back into level.
        double target = -*level;
        float startValue = attn[start];
        int result;
        // A request beyond the table's range is clamped to the start entry.
        if (target < (double)startValue - (double)last)
        {
            *level = (double)last - (double)startValue;
            result = start;
        }
        else
        {
            // If no entry qualifies, the last index is returned and level is left unchanged.
            result = size - 1;
            // Example: attn = {-60, -40, -20, 0}, with start 0, and level 30 gives target -30. At
            // index 1, -40 is not greater than -30. At index 2, -20 is greater, so index 2 is
            // returned and level becomes 20.
            for (int i = start + 1; i < size; i++)
            {
                float value = attn[i];
                if ((double)value - (double)last > target)
                {
                    result = i;
                    *level = (double)last - (double)value;
                    break;
                }
            }
        }
        return result;
    }

    internal static byte OutputTypeToCode
    (
        OutputPinType outputType
    )
    {
        // This uses the same side-stripping as the channel mapping, so Left and Right of one kind
        // share a code. Unknown kinds and both USB outputs give 0.
        OutputPinType kind = outputType & ~OutputPinType.Both;
        switch (kind)
        {
            case OutputPinType.FF:
                return 98;
            case OutputPinType.FFAmp:
                return 73;
            case OutputPinType.MonitorHeadset:
                return 97;
            default:
                return 0;
        }
    }
}
