// Declaration-only stand-in for native C++ types of the device layer, not rebuilt: the decompiled
// C++/CLI parts point at these types; they carry the names, nested types and members the managed code
// uses, and no behaviour.

// ATL and the ATL/MFC string classes (short names are the decompiler's names for template instances)
namespace ATL
{
    public unsafe struct CAtlBaseModule { }
    public unsafe struct CAtlComModule { }
    public unsafe struct CAtlReleaseManagedClassFactories { }
    public unsafe struct CAtlStringMgr { }
    public unsafe struct CAtlTransactionManager { }
    public unsafe partial struct CComBSTR { }
    public unsafe struct CComCriticalSection { }
    public unsafe struct CComVariant { }
    public unsafe struct CFileTimeSpan { }
    public unsafe struct CHandle { }
    public unsafe struct CNilStringData { }
    public unsafe struct CRegKey { }
    public unsafe struct CTime { }
    public unsafe struct CWin32Heap { }
    public unsafe struct IAtlStringMgr { }
    public unsafe struct _ATL_WIN_MODULE70 { }
    public unsafe struct ch { }
    public unsafe struct ci { }
    public unsafe struct di { }
    public unsafe struct dj { }
    public unsafe struct h { }
    public unsafe struct hc { }
    public unsafe struct he { }
    public unsafe struct hg { }
    public unsafe struct hi { }
    public unsafe struct hk { }
    public unsafe struct hm { }
    public unsafe struct ho { }
    public unsafe struct hq { }
    public unsafe struct ht { }
    public unsafe struct hv { }
    public unsafe struct hx { }
    public unsafe struct hz { }
    public unsafe struct ib { }
    public unsafe struct id { }
    public unsafe struct ig { }
    public unsafe struct ii { }
    public unsafe struct ik { }
    public unsafe struct im { }
    public unsafe struct ip { }
    public unsafe struct ir { }
    public unsafe struct iu { }
    public unsafe struct iw { }
    public unsafe struct iy { }
    public unsafe struct l { }
    public unsafe struct mm { }
    public unsafe partial struct COleDateTime { public enum DateTimeStatus { error = -1, valid = 0, invalid = 1, @null = 2 } }
    namespace ATLImplementationDetails { public unsafe struct CAtlStringMgrStaticInitializer { } }
}
