/*
 * Bit flags typed as uint and nested in NativeWindowsHelper, combinable with OR because the enum
 * is marked Flags.
 */
using System;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public static partial class NativeWindowsHelper
    {
    [Flags]
    public enum EXECUTION_STATE : uint
    {
        ES_AWAYMODE_REQUIRED = 0x00000040,
        ES_CONTINUOUS = 0x80000000,
        ES_DISPLAY_REQUIRED = 0x00000002,
        ES_SYSTEM_REQUIRED = 0x00000001
    }
    }
}
