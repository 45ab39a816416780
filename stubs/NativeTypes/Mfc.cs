// Declaration-only stand-in for native C++ types of the device layer, not rebuilt: the decompiled
// C++/CLI parts point at these types; they carry the names, nested types and members the managed code
// uses, and no behaviour.

// MFC

public unsafe struct CSingleLock { }
public unsafe struct CCriticalSection { }
public unsafe struct CSyncObject { }
public unsafe struct CEvent
{
    public void* m_handle;
}
public unsafe struct CObject { }
public unsafe struct CArchive { }
public unsafe struct CDumpContext { }
public unsafe struct CException { }
