/*
 * Gives Module1's code P/Invoke access to one fixed-address global and to C runtime, MFC, Win32
 * and library functions, all imported from SplMeter.dll with the Cdecl convention. Each
 * declaration sets SetLastError, so the runtime saves the thread's last Win32 error after the
 * call, and each suppresses the unmanaged code security stack walk. Native objects pass as raw
 * pointers to their struct types and wide strings as char*, so the marshaller neither copies nor
 * converts them and callers must keep that memory alive and pinned. Overloads sharing a name bind
 * to the same export and differ only in their managed parameter types.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

// Native globals and native functions of this mixed assembly that Module1's code uses but that the
// decompiled Module1 does not declare: the C runtime, MFC, Win32 and the library's own C++ members,
// in the call shapes the code uses. Like the other native entry points of Module1 they live in the
// assembly's native part, which is not rebuilt.
internal unsafe partial class Module1
{
	/// <summary>
	/// FixedAddressValueType keeps this static int at one address for the field's whole lifetime,
	/// so a pointer to it taken once stays valid across garbage collections.
	/// </summary>
	[FixedAddressValueType]
	internal static int aba;

	/// <summary>
	/// char* is a pointer to 16-bit UTF-16 units passed as a bare address, so a managed string must
	/// stay pinned with fixed for the call; U1 sends the bool as a single byte, the size of a C++
	/// bool, where the default four-byte BOOL would not match the native signature.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void asb(char* p0, char* p1, int p2, [MarshalAs(UnmanagedType.U1)] bool p3);

	/// <summary>
	/// asu and asv return HKEY__*, the same key type that RegCloseKey, RegDeleteKeyW,
	/// RegDeleteValueW and RegSetValueExW take.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern HKEY__* asu(CPixRegistry* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern HKEY__* asv(CPixRegistry* p0, char* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int asw(CPixRegistry* p0, char* p1, char* p2, void* p3);

	/// <summary>
	/// In this file the std and ATL struct types appear only behind pointers, so the marshaller
	/// never reads or lays out their fields.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void atr(std.cx* p0);

	/// <summary>
	/// aug and bce share one shape and return an ATL.bc pointer, the type that btc, btl, btn and
	/// buk take.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern ATL.bc* aug(std.cx* p0, int p1, ATL.bc* p2);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void avy();

	/// <summary>
	/// Every function from axd to ayg takes a CPixSerialPort pointer first, which must point to a
	/// live native instance for the whole call.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void axd(CPixSerialPort* p0);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void axg(CPixSerialPort* p0);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void axh(CPixSerialPort* p0);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void axq(CPixSerialPort* p0, [MarshalAs(UnmanagedType.U1)] bool p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void axr(CPixSerialPort* p0);

	/// <summary>
	/// The U1 return reads a single byte, matching a C++ bool; with the default four-byte BOOL,
	/// stray upper bytes could turn a false result into true.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool aye(CPixSerialPort* p0, int p1, int* p2);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool ayg(CPixSerialPort* p0, int p1);

	/// <summary>
	/// The two ayq overloads reach the same export; C# picks one by whether the first argument is
	/// an int or a CEnum pointer.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ayq(CPixSerialPort.CEnum* p0, CPixSerialPort.CEnum* p1);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ayq(int p0, CPixSerialPort.CEnum* p1);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ayr(CPixSerialPort.CEnum* p0);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern CPixSerialPort.CEnum* azf(std.eu* p0, int p1, CPixSerialPort.CEnum* p2);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void baw(std.fm* p0);

	/// <summary>
	/// bbw and bbz return ATL.fl pointers, the type that buj and buv take.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern ATL.fl* bbw(std.fm* p0, int p1, ATL.fl* p2);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern ATL.fl* bbz(std.fm* p0, int p1, ATL.fl* p2);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern ATL.bc* bce(std.cx* p0, int p1, ATL.bc* p2);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void bdz(std.ga* p0);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void bea(std.gb* p0);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void bfz(CSPLMeterDevice* p0);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void bhw(std.ga* p0, uint p1);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int bie(double* p0, uint p1, int p2, std.gc* p3);

	/// <summary>
	/// bij through bin each take a std.ga pointer and a double pointer and return a double pointer;
	/// the int forms add an int between the two.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern double* bij(std.ga* p0, double* p1);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern double* bik(std.ga* p0, int p1, double* p2);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern double* bim(std.ga* p0, double* p1);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern double* bin(std.ga* p0, int p1, double* p2);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void bix(double* p0, double* p1, int p2);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void btc(int p0, ATL.bc* p1);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void btc(ATL.bc* p0, ATL.bc* p1);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void btl(ATL.bc* p0, char* p1);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void btn(ATL.bc* p0);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void btt(CSingleLock* p0);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void* bty(uint p0);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void buj(int p0, ATL.fl* p1);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void buj(ATL.fl* p0, ATL.fl* p1);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int buk(ATL.bc* p0, char* p1);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void buv(ATL.fl* p0);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void bwm(int p0, CPixSerialPort.CEnum* p1);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void bwm(CPixSerialPort.CEnum* p0, CPixSerialPort.CEnum* p1);

	/// <summary>
	/// U2 keeps the char parameter at two bytes; without it the default ANSI setting would send a
	/// one-byte character instead of the UTF-16 unit that char* beside it uses.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern char* bwq(char* p0, [MarshalAs(UnmanagedType.U2)] char p1);

	/// <summary>
	/// The @ only escapes the C# keyword, so the export looked up is named new; the size is a
	/// 32-bit byte count, and memory it returns goes back through delete, not free.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void* @new(uint p0);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void delete(void* p0);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void delete(void* p0, uint p1);

	/// <summary>
	/// free gives back memory from the C runtime heap; it must not receive memory from new or from
	/// another allocator.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void free(void* p0);

	/// <summary>
	/// The returned MFC module state belongs to MFC, so the caller must not free it.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern AFX_MODULE_STATE* AfxGetModuleState();

	/// <summary>
	/// Throws MFC's CMemoryException as a C++ exception, so the call does not return normally.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void AfxThrowMemoryException();

	/// <summary>
	/// p0 is the SCODE carried by the COleException that MFC throws; the call does not return
	/// normally.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void AfxThrowOleException(int p0);

	/// <summary>
	/// Returns nonzero on success; on zero the reason is in the last error the runtime saved, read
	/// with Marshal.GetLastWin32Error.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int CloseHandle(uint p0);

	/// <summary>
	/// Each Enter needs a matching Leave on the same thread; the owning thread may enter again, so
	/// two Enters need two Leaves before another thread can get in.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);

	/// <summary>
	/// Must run before the first Enter; p1 is how many times a waiting thread spins before it
	/// blocks, and the result is nonzero on success.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int InitializeCriticalSectionAndSpinCount(_RTL_CRITICAL_SECTION* p0, uint p1);

	/// <summary>
	/// p1 is the serial line function code to carry out; the result is nonzero on success.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int EscapeCommFunction(uint p0, uint p1);

	/// <summary>
	/// p1 and p2 are the recommended input and output queue sizes in bytes; the driver may choose
	/// other sizes.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int SetupComm(uint p0, uint p1, uint p2);

	/// <summary>
	/// Returns the number of UTF-16 characters stored, not counting the terminator, or zero on
	/// failure; p4 is the buffer and p5 its size in characters unless the flags in p0 ask for an
	/// allocated buffer.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint FormatMessageW(uint p0, void* p1, uint p2, uint p3, char* p4, uint p5, sbyte** p6);

	/// <summary>
	/// The high bit says the key is down at this moment, so any negative result, such as -32768
	/// (0x8000 as a short), means pressed.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern short GetAsyncKeyState(int p0);

	/// <summary>
	/// Reflects the key as of the thread's current message, not this moment; negative means down,
	/// and a set low bit means a toggle key such as Caps Lock is on.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern short GetKeyState(int p0);

	/// <summary>
	/// Returns 0xFFFFFFFF (INVALID_FILE_ATTRIBUTES) when the path is missing or unreadable, so that
	/// case must be tested before any attribute bit.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint GetFileAttributesW(char* p0);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint GetLastError();

	/// <summary>
	/// Returns 0 (ERROR_SUCCESS) on success; the registry functions return their error code
	/// directly rather than through the last error.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int RegCloseKey(HKEY__* p0);

	/// <summary>
	/// p1 names a subkey of p0; the call fails while that subkey still has subkeys of its own.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int RegDeleteKeyW(HKEY__* p0, char* p1);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int RegDeleteValueW(HKEY__* p0, char* p1);

	/// <summary>
	/// p2 is reserved and must be 0, p3 is the value type, and p4 and p5 are the data and its size
	/// in bytes; a wide string counts its terminator, so "Meter" takes (5+1)*2 = 12 bytes.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int RegSetValueExW(HKEY__* p0, char* p1, uint p2, uint p3, byte* p4, uint p5);

	/// <summary>
	/// Copies subkey p1 of p0, with its values and subkeys, into p2; p3 is reserved and 0, and the
	/// result is 0 on success.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int SHCopyKeyW(HKEY__* p0, char* p1, HKEY__* p2, uint p3);

	/// <summary>
	/// Counts UTF-16 units before the terminator: "abc" gives 3, and a null pointer gives 0.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int lstrlenW(char* p0);

	/// <summary>
	/// SetEvent and ResetEvent return nonzero on success; the int and void* forms carry the event
	/// handle in different managed types.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int SetEvent(int p0);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int SetEvent(void* p0);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int ResetEvent(int p0);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int ResetEvent(void* p0);

	/// <summary>
	/// p1 is a timeout in milliseconds, where 0xFFFFFFFF waits forever; the result is 0 when the
	/// object was signalled and 0x102 on timeout.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint WaitForSingleObject(int p0, uint p1);

	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint WaitForSingleObject(uint p0, uint p1);

	/// <summary>
	/// Returns the suspend count before the call, or 0xFFFFFFFF on failure; the thread runs only
	/// once the count reaches zero, so a thread suspended twice needs two calls, and the first
	/// returns 2.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint ResumeThread(int p0);

	/// <summary>
	/// p1 is a priority level, with 0 for normal; the result is nonzero on success.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int SetThreadPriority(int p0, int p1);

	/// <summary>
	/// p0 points at the first character of a BSTR, just past its length prefix; a null pointer is
	/// allowed, and a string from any other allocator must not be passed.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void SysFreeString(char* p0);

	/// <summary>
	/// Index 0 gives stdin, 1 gives stdout and 2 gives stderr, as the C FILE pointers that fflush
	/// takes.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void* __acrt_iob_func(uint p0);

	/// <summary>
	/// Returns 0 on success; a null stream flushes every open output stream.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int fflush(void* p0);

	/// <summary>
	/// Does not return: it reports an invalid parameter to the C runtime, which ends the process.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _invalid_parameter_noinfo_noreturn();

	/// <summary>
	/// Returns seconds since the Unix epoch as a 64-bit value, and also stores it through p0 unless
	/// p0 is null.
	/// </summary>
	[DllImport("SplMeter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern long _time64(long* p0);
}
