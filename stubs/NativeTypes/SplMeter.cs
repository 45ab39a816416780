// Declaration-only stand-in for native C++ types of the device layer, not rebuilt: the decompiled
// C++/CLI parts point at these types; they carry the names, nested types and members the managed code
// uses, and no behaviour.

// Types that the SPL meter library's Module1 (SplMeter) points at: the meter, its serial port,
// registry and log classes, and MFC.

public unsafe struct CSPLMeter
{
    public unsafe struct CStreamingPoint { }
}
public unsafe struct CSPLMeterDevice { }
public unsafe struct CSerialPort { }
public unsafe struct CPixSerialPort
{
    public unsafe struct CEnum { }
    public unsafe struct CSettings { }
}
public unsafe struct CPixRegistry { }
public unsafe struct CPixLog { }
public unsafe struct CPixDllResourceManager { }
public unsafe struct CPixGenericException { }
public unsafe struct CPixSyncObject { }
public unsafe struct TPurgeInfo
{
    public char* FromSection;
    public char* ToSection;
    public uint Level;
}
public unsafe struct CFileStatus { }
public unsafe struct CWinApp { }
public unsafe struct AFX_MODULE_STATE
{
    public CWinApp* m_pCurrentWinApp;
}
public unsafe struct CWinThread { }
public unsafe struct CWnd { }
public unsafe struct _DCB { }

namespace std
{
    // vector<> and other template instances under the decompiler's short names
    public unsafe struct _Zero_then_variadic_args_t { }
    public unsafe struct cx
    {
        public ATL.bc* _Myfirst;
        public ATL.bc* _Mylast;
        public ATL.bc* _Myend;
    }
    public unsafe struct cy { }
    public unsafe struct cz
    {
        public _Compressed_pair _Mypair;
        public unsafe struct _Compressed_pair
        {
            public da _Myval2;
        }
    }
    public unsafe struct da
    {
        public ATL.bc* _Myfirst;
        public ATL.bc* _Mylast;
        public ATL.bc* _Myend;
    }
    public unsafe partial struct dd
    {
        public ATL.bc* _Mylast;
        public ATL.bc* _Myptr;
    }
    public unsafe struct eu { }
    public unsafe struct ev { }
    public unsafe struct ew { }
    public unsafe struct ez { }
    public unsafe struct fm { }
    public unsafe struct fo { }
    public unsafe struct fp { }
    public unsafe struct fs { }
    public unsafe struct ft { }
    public unsafe struct ga { }
    public unsafe struct gb { }
    public unsafe struct gc { }
    public unsafe struct gd { }
    public unsafe struct ge { }
    public unsafe struct gf { }
    public unsafe struct gg { }
    public unsafe struct gh { }
}

namespace ATL
{
    public unsafe partial struct CComBSTR
    {
        public char* m_str;
    }
    public unsafe partial struct COleDateTime
    {
        public DateTimeStatus m_status;
    }
    public unsafe struct _ATL_SAFE_ALLOCA_IMPL
    {
        public unsafe struct dj { }
    }
    // CString instances under the decompiler's short names
    public unsafe struct bc { }
    public unsafe struct fl { }
}
