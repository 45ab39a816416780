// Declaration-only stand-in for native C++ types of the device layer, not rebuilt: the decompiled
// C++/CLI parts point at these types; they carry the names, nested types and members the managed code
// uses, and no behaviour.

// C runtime, Windows SDK and C++/CLI start-up types

public unsafe struct __std_exception_data { }
public unsafe struct _s__ThrowInfo { }
public unsafe struct _RTL_CRITICAL_SECTION { }
public unsafe struct _SYSTEMTIME { }
public unsafe struct _SECURITY_ATTRIBUTES { }
public unsafe partial struct _GUID { }
public unsafe struct tagVARIANT { }
public unsafe struct tm { }
public unsafe struct HWND__ { }

namespace CrtImplementationDetails
{
    public enum Progress { NotStarted, Started, Finished }
    public unsafe struct LanguageSupport { }
}

// gcroot<> handles and other template instances under the decompiler's short names
public unsafe struct fx { }
public unsafe struct fy { }
public unsafe struct fz { }
public unsafe struct uf { }
public unsafe struct bg { }
public unsafe struct bh { }
public unsafe struct bi { }
public unsafe struct bj { }
public unsafe struct bk { }
public unsafe struct bl { }
public unsafe struct bn { }

namespace a
{
    public unsafe struct gy { }
}

namespace e
{
    public unsafe struct __clr_placement_new_t { }
}

public unsafe struct _EXCEPTION_POINTERS { }
public unsafe struct HINSTANCE__ { }
public unsafe struct HKEY__ { }

public unsafe struct EHExceptionRecord { }

public enum __scrt_native_startup_state
{
    __scrt_native_startup_uninitialized,
    __scrt_native_startup_initializing,
    __scrt_native_startup_initialized
}
