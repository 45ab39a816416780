/*
 * Low-level helpers for a native meter program. Growable arrays are laid out as three 32-bit
 * pointers (first, last, end of storage) with 16-, 4- and 8-byte elements, and helpers cover their
 * capacity growth, allocation, and element construction and destruction. Resource handles are
 * switched through a slot at offset 12 of the module state, and there are event waits and signals,
 * case-insensitive and byte-pattern searches, and field accessors for serial-port and meter device
 * objects. Array helpers work in sequence: a growth function picks a capacity, an allocator turns
 * a count into bytes, and in-place construction advances the last pointer. Pointers are read and
 * written as 32-bit ints throughout, so these layouts assume 32-bit addresses.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Computes the next capacity for the 16-byte-element array: current capacity plus half, but at
	/// least _Newsize and at most azl. Example: capacity 10 gives 15, while a request for 20
	/// returns 20.
	/// </summary>
	internal static unsafe uint azk(std.eu* h, uint _Newsize)
	{
		// Capacity in elements is end of storage minus first, divided by 16, since each element
		// occupies 16 bytes.
		uint capacity = (uint)(*(int*)((nint)h + 8) - *(int*)h >> 4);
		uint maxSize = azl(h);
		uint half = capacity >> 1;
		// Written as capacity > max - capacity/2 so the test itself cannot overflow the way
		// capacity + capacity/2 could.
		if (capacity > maxSize - half)
		{
			return maxSize;
		}
		uint grown = half + capacity;
		return (grown >= _Newsize) ? grown : _Newsize;
	}

	internal static unsafe uint azl(std.eu* h)
	{
		// 268435455 is the largest count whose size times 16 still fits in 32 bits (268435455 * 16
		// = 4294967280), the same bound azy checks.
		return 268435455u;
	}

	internal static unsafe std.ev* bwk(std.eu* h)
	{
		return (std.ev*)h;
	}

	internal static unsafe uint azn(std.eu* h)
	{
		// Returns capacity, not size: it measures from first to end of storage rather than to
		// last.
		return (uint)(*(int*)((nint)h + 8) - *(int*)h >> 4);
	}

	internal static unsafe uint azo(std.ev* A_0)
	{
		return 268435455u;
	}

	internal static unsafe std.ev* bwl(std.ew* h)
	{
		return (std.ev*)h;
	}

	internal static unsafe void azp(std.ev* __unnamed000, CPixSerialPort.CEnum* _Ptr, CPixSerialPort.CEnum* h)
	{
		ayq(_Ptr, h);
	}

	internal static unsafe CPixSerialPort.CEnum* azq(std.ev* _Al, uint* _Count)
	{
		return azy(_Al, (uint)(*(int*)_Count));
	}

	internal static unsafe CPixSerialPort.CEnum* azs(CPixSerialPort.CEnum** _It)
	{
		return (CPixSerialPort.CEnum*)(*(int*)_It);
	}

	internal static unsafe CPixSerialPort.CEnum* azu(CPixSerialPort.CEnum** _It)
	{
		return (CPixSerialPort.CEnum*)(*(int*)_It);
	}

	internal static unsafe CPixSerialPort.CEnum* azv(std.ez* h)
	{
		// Sets the start field to the current end field and returns it; afterwards both fields
		// match, so azw's loop destroys nothing.
		return (CPixSerialPort.CEnum*)((*(int*)h = *(int*)((nint)h + 4)));
	}

	/// <summary>
	/// Destroys, via ayr, each 16-byte element from the start field up to but not including the end
	/// field.
	/// </summary>
	internal static unsafe void azw(std.ez* h)
	{
		CPixSerialPort.CEnum* first = (CPixSerialPort.CEnum*)(*(int*)((nint)h + 4));
		CPixSerialPort.CEnum* ptr = (CPixSerialPort.CEnum*)(*(int*)h);
		while (ptr != first)
		{
			ayr(ptr);
			ptr = (CPixSerialPort.CEnum*)((nint)ptr + 16);
		}
	}

	/// <summary>
	/// Starts a tracker with both positions at _Dest and the allocator pointer at offset 8; baa or
	/// bac then build elements at the second position.
	/// </summary>
	internal static unsafe std.ez* azx(std.ez* h, CPixSerialPort.CEnum* _Dest, std.ev* _Al_)
	{
		*(int*)h = (int)_Dest;
		*(int*)((nint)h + 4) = (int)_Dest;
		*(int*)((nint)h + 8) = (int)_Al_;
		return h;
	}

	internal static unsafe CPixSerialPort.CEnum* azy(std.ev* h, uint _Count)
	{
		// Counts above the maximum go to avy before the multiplication, so the 16-byte product
		// below cannot wrap.
		if (_Count > 268435455)
		{
			avy();
		}
		uint bytes = _Count * 16;
		// A zero byte count yields null without allocating; requests of 4096 bytes or more go to
		// avm and smaller ones to new.
		void* result = ((bytes.CompareTo(0u) == 0) ? null : ((bytes >= 4096) ? avm(bytes) : @new(bytes)));
		return (CPixSerialPort.CEnum*)result;
	}

	internal static unsafe CPixSerialPort.CEnum** azz(CPixSerialPort.CEnum** _Arg)
	{
		return _Arg;
	}

	internal static unsafe void baa(std.ez* h, CPixSerialPort.CEnum* n)
	{
		// Builds the element at the current end position with ayq, then moves that position 16
		// bytes forward so azw would include it.
		ayq(*(int*)((nint)h + 4), n);
		*(int*)((nint)h + 4) = *(int*)((nint)h + 4) + 16;
	}

	internal static unsafe CPixSerialPort.CEnum* bab(CPixSerialPort.CEnum* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void bac(std.ez* h, CPixSerialPort.CEnum* n)
	{
		// Same as baa but builds with bwm.
		bwm(*(int*)((nint)h + 4), n);
		*(int*)((nint)h + 4) = *(int*)((nint)h + 4) + 16;
	}

	internal static uint bad(uint _Count)
	{
		// Same guard as azy; returns the byte size for _Count 16-byte elements, e.g. 3 gives 48.
		if (_Count > 268435455)
		{
			avy();
		}
		return _Count * 16;
	}

	internal static unsafe CPixSerialPort.CEnum* bae(CPixSerialPort.CEnum* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void baf(std.ev* __unnamed000, CPixSerialPort.CEnum* _Ptr, CPixSerialPort.CEnum* h)
	{
		ayq(_Ptr, h);
	}

	internal static unsafe CPixSerialPort.CEnum* bag(CPixSerialPort.CEnum* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void bah(std.ev* __unnamed000, CPixSerialPort.CEnum* _Ptr, CPixSerialPort.CEnum* h)
	{
		bwm(_Ptr, h);
	}

	internal static unsafe HWND__* WndGetSafeHwnd(CWnd* h)
	{
		// Returns null for a null window; otherwise the handle stored at offset 32.
		return (h != null) ? (HWND__*)(*(int*)((nint)h + 32)) : null;
	}

	internal static unsafe uint WinThreadResume(CWinThread* h)
	{
		// The thread handle is read from offset 44; WinThreadSetPriority uses the same field.
		return ResumeThread(*(int*)((nint)h + 44));
	}

	internal static unsafe int WinThreadSetPriority(CWinThread* h, int nPriority)
	{
		return SetThreadPriority(*(int*)((nint)h + 44), nPriority);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool FileExists(char* Name)
	{
		if (Name == null)
		{
			return false;
		}
		// GetFileAttributesW returns 0xFFFFFFFF on failure, so any path with readable attributes,
		// a directory included, counts as existing.
		return GetFileAttributesW(Name) != uint.MaxValue;
	}

	/// <summary>
	/// Layout used by all PixDllResourceManager methods: offset 0 the instance to switch to, offset
	/// 4 the handle to restore, offset 8 an ID. When aba holds a value it becomes the saved handle
	/// and is cleared, leaving the module state unchanged; otherwise the current resource handle is
	/// saved and replaced by HInstance.
	/// </summary>
	internal static unsafe CPixDllResourceManager* PixDllResourceManagerConstruct(CPixDllResourceManager* h, HINSTANCE__* HInstance)
	{
		*(int*)((nint)h + 8) = 0;
		*(int*)h = (int)HInstance;
		if (aba != null)
		{
			*(int*)((nint)h + 4) = aba;
			// Clearing aba hands the stored handle to this one object, so a later constructor
			// reads the module state instead.
			aba = 0;
		}
		else
		{
			*(int*)((nint)h + 4) = *(int*)((nint)AfxGetModuleState() + 12);
			int value = *(int*)h;
			*(int*)((nint)AfxGetModuleState() + 12) = value;
		}
		return h;
	}

	/// <summary>
	/// Switches the current resource handle (module state offset 12) to HInstance when it differs,
	/// and keeps the previous one for PixDllResourceManagerRestore. If aba is empty, the previous
	/// handle is also recorded there.
	/// </summary>
	internal static unsafe CPixDllResourceManager* PixDllResourceManagerConstruct(CPixDllResourceManager* h, HINSTANCE__* HInstance, uint IDD)
	{
		*(int*)h = (int)HInstance;
		int previous = *(int*)((nint)AfxGetModuleState() + 12);
		*(int*)((nint)h + 4) = previous;
		*(int*)((nint)h + 8) = (int)IDD;
		int instance = *(int*)h;
		// When HInstance already is the current handle nothing is switched, and
		// PixDllResourceManagerRestore will also do nothing because offsets 0 and 4 are equal.
		if (instance != previous)
		{
			*(int*)((nint)AfxGetModuleState() + 12) = instance;
			if (aba == null)
			{
				aba = *(int*)((nint)h + 4);
			}
		}
		return h;
	}

	/// <summary>
	/// Writes the saved handle back only when a switch happened (offsets 0 and 4 differ) and aba is
	/// empty; while aba holds a value the switched handle stays in place.
	/// </summary>
	internal static unsafe void PixDllResourceManagerRestore(CPixDllResourceManager* h)
	{
		int saved = *(int*)((nint)h + 4);
		if (*(int*)h != saved && aba == null)
		{
			*(int*)((nint)AfxGetModuleState() + 12) = saved;
		}
	}

	/// <summary>
	/// True selects the object's own instance and false the saved handle, written to the module
	/// state with no checks.
	/// </summary>
	internal static unsafe void PixDllResourceManagerSelect(CPixDllResourceManager* h, [MarshalAs(UnmanagedType.U1)] bool Local)
	{
		int handle;
		if (Local)
		{
			handle = *(int*)h;
		}
		else
		{
			handle = *(int*)((nint)h + 4);
		}
		*(int*)((nint)AfxGetModuleState() + 12) = handle;
	}

	/// <summary>
	/// Case-insensitive wide-string search comparing characters with char.ToLowerInvariant; returns
	/// a pointer into mains at the first match, or null. An empty mains returns null at once.
	/// </summary>
	internal static unsafe char* strstri(char* mains, char* subs)
	{
		int index = 0;
		ushort current = *(ushort*)mains;
		if (current == 0)
		{
			return null;
		}
		int firstLower = char.ToLowerInvariant(*subs);
		char* candidate = mains;
		while (true)
		{
			int matched = 0;
			if (char.ToLowerInvariant((char)current) == firstLower)
			{
				char* sub = subs;
				char* main = candidate;
				do
				{
					// Success is decided by looking one character ahead in subs: when the next one
					// is the terminator, every character so far has matched. Example: mains
					// "Hello", subs "LL" returns mains + 2.
					if (*(ushort*)((nint)sub + 2) == 0)
					{
						return (char*)(index * 2 + (nint)mains);
					}
					main = (char*)((nint)main + 2);
					matched = matched + 1;
					sub = (char*)(matched * 2 + (nint)subs);
				}
				while (char.ToLowerInvariant(*main) == char.ToLowerInvariant(*sub));
			}
			index = index + 1;
			// A failed attempt resumes at the next start position, so a match overlapping the
			// failed attempt is still found.
			candidate = (char*)(index * 2 + (nint)mains);
			current = *(ushort*)candidate;
			if (current == 0)
			{
				return null;
			}
		}
	}

	/// <summary>
	/// Finds the first occurrence of the needle bytes in haystack and returns its address, or null.
	/// An empty needle matches at haystack itself.
	/// </summary>
	internal static unsafe void* memmem(void* haystack, uint haystack_len, void* needle, uint needle_len)
	{
		// lastStart is the last position where a whole needle still fits; it is computed before
		// the length checks but only used after them.
		sbyte* lastStart = (sbyte*)((nint)haystack - (int)needle_len + (int)haystack_len);
		if (needle_len == 0)
		{
			return haystack;
		}
		if (haystack_len < needle_len)
		{
			return null;
		}
		sbyte* candidate = (sbyte*)haystack;
		if ((nuint)(nint)haystack <= (nuint)(nint)lastStart)
		{
			sbyte* needleCursor;
			uint remaining;
			while (true)
			{
				if (*candidate == *(sbyte*)needle)
				{
					// The first byte matched; remaining counts needle bytes still to confirm, and
					// a one-byte needle returns here.
					remaining = needle_len - 1;
					needleCursor = (sbyte*)((nint)needle + 1);
					if (remaining == 0)
					{
						return candidate;
					}
					byte b = *(byte*)(candidate + 1);
					byte b2 = *(byte*)(nint)needleCursor;
					// Entry needs b >= b2, the loop needs b <= b2, and it breaks on b < b2, so
					// scanning continues only while bytes are equal. Example: haystack "abcab",
					// needle "ca" matches at index 2.
					if (b >= b2)
					{
						// offset makes offset + needleCursor address the haystack byte at the same
						// distance from candidate as needleCursor is from needle.
						int offset = (int)((nint)candidate + 1 - ((nint)needle + 1));
						while (b <= b2)
						{
							if (remaining == 1)
							{
								return candidate;
							}
							remaining = remaining - 1;
							needleCursor = needleCursor + 1;
							b = *(byte*)(offset + needleCursor);
							b2 = *(byte*)(nint)needleCursor;
							if (b < b2)
							{
								break;
							}
						}
					}
				}
				candidate = candidate + 1;
				if ((nuint)(nint)candidate > (nuint)(nint)lastStart)
				{
					return null;
				}
			}
		}
		return null;
	}

	internal static unsafe void bau(std.fm* h)
	{
		baw(h);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool bav(ATL.bc* str1, char* psz2)
	{
		// True when buk returns 0 for the two strings.
		return buk(str1, psz2) == 0;
	}

	internal static unsafe std.fo* bax(std.fm* h)
	{
		return (std.fo*)h;
	}

	internal static unsafe std.fo* baz(std.fp* h)
	{
		return (std.fo*)h;
	}

	internal static unsafe void bbc(ATL.fl* _First, ATL.fl* _Last, std.fo* _Al)
	{
		// Destroys each 4-byte element in [_First, _Last) with buv; the allocator argument is not
		// read.
		if (_First != _Last)
		{
			do
			{
				buv(_First);
				_First = (ATL.fl*)((nint)_First + 4);
			}
			while (_First != _Last);
		}
	}

	internal static unsafe ATL.fl* bbd(std.fm* h)
	{
		// Returns the element just before last, so the array must not be empty.
		return (ATL.fl*)(*(int*)((nint)h + 4) - 4);
	}

	internal static unsafe void bbe(std.fm* h, ATL.fl* _Val)
	{
		bbk(h, _Val);
	}

	internal static unsafe void bwp(std.fm* h, ATL.fl* _Val)
	{
		bbl(h, _Val);
	}

	/// <summary>
	/// Moves _Right into h: its three pointers are copied and its fields zeroed, leaving _Right
	/// empty and h holding the storage.
	/// </summary>
	internal static unsafe std.fm* bbf(std.fm* h, std.fm* _Right)
	{
		ATL.fl* myend = (ATL.fl*)(*(int*)((nint)_Right + 8));
		*(int*)((nint)_Right + 8) = 0;
		ATL.fl* mylast = (ATL.fl*)(*(int*)((nint)_Right + 4));
		*(int*)((nint)_Right + 4) = 0;
		ATL.fl* myfirst = (ATL.fl*)(*(int*)_Right);
		*(int*)_Right = 0;
		*(int*)h = (int)myfirst;
		*(int*)((nint)h + 4) = (int)mylast;
		*(int*)((nint)h + 8) = (int)myend;
		return h;
	}

	internal static unsafe std.fm* bbf(std.fm* h)
	{
		*(int*)h = 0;
		*(int*)((nint)h + 4) = 0;
		*(int*)((nint)h + 8) = 0;
		return h;
	}

	internal static unsafe ATL.bc* bbg(std.cx* h)
	{
		return (ATL.bc*)(*(int*)((nint)h + 4) - 4);
	}

	internal static unsafe void bwh(std.cx* h, ATL.bc* _Val)
	{
		bbq(h, _Val);
	}

	internal static unsafe ATL.fl* bbh(ATL.fl* _Ptr)
	{
		return _Ptr;
	}

	internal static unsafe void bbi(std.fo* __unnamed000, ATL.fl* _Ptr)
	{
		buv(_Ptr);
	}

	internal static unsafe ATL.fl* bbj(ATL.fl* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ATL.fl* bbk(std.fm* h, ATL.fl* n)
	{
		// When last differs from end of storage there is room, so bbv builds the value in place;
		// otherwise bbw receives the insert position for the full case. bbl and bbq follow the
		// same pattern.
		uint mylast = (uint)(*(int*)((nint)h + 4));
		if (mylast != *(int*)((nint)h + 8))
		{
			return bbv(h, n);
		}
		return bbw(h, (int)mylast, n);
	}

	internal static unsafe ATL.fl* bbl(std.fm* h, ATL.fl* n)
	{
		uint mylast = (uint)(*(int*)((nint)h + 4));
		if (mylast != *(int*)((nint)h + 8))
		{
			return bby(h, n);
		}
		return bbz(h, (int)mylast, n);
	}

	internal static unsafe std.fo* bbm(std.fo* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ATL.fl* bbn(ATL.fl** _Val, void** _New_val)
	{
		ATL.fl* result = (ATL.fl*)(*(int*)_Val);
		*(int*)_Val = *(int*)_New_val;
		return result;
	}

	/// <summary>
	/// Fills the three fields from the pointers that n, p and s point to; the allocator argument is
	/// not stored.
	/// </summary>
	internal static unsafe std.fp* bbo(std.fp* h, std._One_then_variadic_args_t __unnamed000, std.fo* _Val1, ATL.fl** n, ATL.fl** p, ATL.fl** s)
	{
		*(int*)h = *(int*)n;
		*(int*)((nint)h + 4) = *(int*)p;
		*(int*)((nint)h + 8) = *(int*)s;
		return h;
	}

	internal static unsafe std.fp* bbp(std.fp* h, std._Zero_then_variadic_args_t A_0)
	{
		*(int*)h = 0;
		*(int*)((nint)h + 4) = 0;
		*(int*)((nint)h + 8) = 0;
		return h;
	}

	internal static unsafe ATL.bc* bbq(std.cx* h, ATL.bc* n)
	{
		uint mylast = (uint)(*(int*)((nint)h + 4));
		if (mylast != *(int*)((nint)h + 8))
		{
			return bcd(h, n);
		}
		return bce(h, (int)mylast, n);
	}

	/// <summary>
	/// Bit 0 of flags decides whether the 4-byte object's memory is freed after the destructor runs.
	/// Without it, only the destructor runs.
	/// </summary>
	internal static unsafe void* bbr(ATL.fl* h, uint flags)
	{
		buv(h);
		if ((flags & 1u) != 0)
		{
			delete(h, 4u);
		}
		return h;
	}

	[SpecialName]
	internal static unsafe std.fo* bbs(std.fo* h, std.fo* A_0)
	{
		return h;
	}

	internal static unsafe std.fs* bbt(std.fs* h, ATL.fl* _First, ATL.fl* _Last, ATL.fl* _End)
	{
		*(int*)h = (int)_First;
		*(int*)((nint)h + 4) = (int)_Last;
		*(int*)((nint)h + 8) = (int)_End;
		return h;
	}

	internal static unsafe std.fs* bbt(std.fs* h)
	{
		*(int*)h = 0;
		*(int*)((nint)h + 4) = 0;
		*(int*)((nint)h + 8) = 0;
		return h;
	}

	internal static unsafe std.fo* bbs(std.fo* h)
	{
		return h;
	}

	internal static unsafe ATL.fl* bbu(ATL.fl* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ATL.fl* bbv(std.fm* h, ATL.fl* n)
	{
		// Constructs at last with buj, advances last by one 4-byte element and returns the old
		// last, which now addresses the new element.
		buj(*(int*)((nint)h + 4), n);
		int mylast = *(int*)((nint)h + 4);
		*(int*)((nint)h + 4) = mylast + 4;
		return (ATL.fl*)(mylast);
	}

	internal static unsafe ATL.fl* bbx(ATL.fl* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ATL.fl* bby(std.fm* h, ATL.fl* n)
	{
		buj(*(int*)((nint)h + 4), n);
		int mylast = *(int*)((nint)h + 4);
		*(int*)((nint)h + 4) = mylast + 4;
		return (ATL.fl*)(mylast);
	}

	internal static unsafe std.fo* bca(std.fo* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ATL.fl** bcb(ATL.fl** _Arg)
	{
		return _Arg;
	}

	internal static unsafe ATL.bc* bcc(ATL.bc* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ATL.bc* bcd(std.cx* h, ATL.bc* n)
	{
		// Same as bbv for ATL.bc elements, built with btc.
		btc(*(int*)((nint)h + 4), n);
		int mylast = *(int*)((nint)h + 4);
		*(int*)((nint)h + 4) = mylast + 4;
		return (ATL.bc*)(mylast);
	}

	internal static unsafe void bcf(std.fm* h, ATL.fl* A_0, ATL.fl* A_1)
	{
	}

	/// <summary>
	/// azk's growth rule for 4-byte elements: capacity (end minus first, divided by 4) plus half,
	/// at least _Newsize, capped at bcj. Example: capacity 1000 gives 1500.
	/// </summary>
	internal static unsafe uint bci(std.fm* h, uint _Newsize)
	{
		uint capacity = (uint)(*(int*)((nint)h + 8) - *(int*)h >> 2);
		uint maxSize = bcj(h);
		uint half = capacity >> 1;
		if (capacity > maxSize - half)
		{
			return maxSize;
		}
		uint grown = half + capacity;
		return (grown >= _Newsize) ? grown : _Newsize;
	}

	internal static unsafe uint bcj(std.fm* h)
	{
		// 1073741823 * 4 is 4294967292, the largest element count whose byte size fits in 32 bits;
		// bcx checks the same bound.
		return 1073741823u;
	}

	internal static unsafe std.fo* bwn(std.fm* h)
	{
		return (std.fo*)h;
	}

	internal static unsafe uint bck(std.fm* h)
	{
		return (uint)(*(int*)((nint)h + 8) - *(int*)h >> 2);
	}

	internal static unsafe uint bcl(std.fo* A_0)
	{
		return 1073741823u;
	}

	internal static unsafe std.fo* bwo(std.fp* h)
	{
		return (std.fo*)h;
	}

	internal static unsafe void bcm(std.fo* __unnamed000, ATL.fl* _Ptr, ATL.fl* h)
	{
		buj(_Ptr, h);
	}

	internal static unsafe ATL.fl* bcn(std.fo* _Al, uint* _Count)
	{
		return bcx(_Al, (uint)(*(int*)_Count));
	}

	internal static unsafe ATL.fl* bcp(ATL.fl** _It)
	{
		return (ATL.fl*)(*(int*)_It);
	}

	internal static unsafe ATL.fl* bcr(ATL.fl** _It)
	{
		return (ATL.fl*)(*(int*)_It);
	}

	internal static unsafe void bcs(std.fo* __unnamed000, ATL.fl* _Ptr, ATL.fl* h)
	{
		buj(_Ptr, h);
	}

	internal static unsafe void bct(std.cy* __unnamed000, ATL.bc* _Ptr, ATL.bc* h)
	{
		btc(_Ptr, h);
	}

	internal static unsafe ATL.fl* bcu(std.ft* h)
	{
		// Same as azv for the 4-byte tracker.
		return (ATL.fl*)((*(int*)h = *(int*)((nint)h + 4)));
	}

	/// <summary>
	/// Same as azw with 4-byte steps and buv.
	/// </summary>
	internal static unsafe void bcv(std.ft* h)
	{
		ATL.fl* first = (ATL.fl*)(*(int*)((nint)h + 4));
		ATL.fl* ptr = (ATL.fl*)(*(int*)h);
		while (ptr != first)
		{
			buv(ptr);
			ptr = (ATL.fl*)((nint)ptr + 4);
		}
	}

	internal static unsafe std.ft* bcw(std.ft* h, ATL.fl* _Dest, std.fo* _Al_)
	{
		*(int*)h = (int)_Dest;
		*(int*)((nint)h + 4) = (int)_Dest;
		*(int*)((nint)h + 8) = (int)_Al_;
		return h;
	}

	internal static unsafe ATL.fl* bcx(std.fo* h, uint _Count)
	{
		// Same pattern as azy: out-of-range counts go to avy, then bytes = count * 4, null for
		// zero, avm at 4096 bytes or more.
		if (_Count > 1073741823)
		{
			avy();
		}
		uint bytes = _Count << 2;
		void* result = ((bytes.CompareTo(0u) == 0) ? null : ((bytes >= 4096) ? avm(bytes) : @new(bytes)));
		return (ATL.fl*)result;
	}

	internal static unsafe ATL.fl** bcy(ATL.fl** _Arg)
	{
		return _Arg;
	}

	internal static unsafe void bcz(std.ft* h, ATL.fl* n)
	{
		// bcz and bda are identical: build with buj at the tracker's end position and advance it 4
		// bytes.
		buj(*(int*)((nint)h + 4), n);
		*(int*)((nint)h + 4) = *(int*)((nint)h + 4) + 4;
	}

	internal static unsafe void bda(std.ft* h, ATL.fl* n)
	{
		buj(*(int*)((nint)h + 4), n);
		*(int*)((nint)h + 4) = *(int*)((nint)h + 4) + 4;
	}

	internal static unsafe ATL.fl* bdb(ATL.fl* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void bdc(std.fo* __unnamed000, ATL.fl* _Ptr, ATL.fl* h)
	{
		buj(_Ptr, h);
	}

	internal static unsafe void* bdd(CPixEvent* h)
	{
		// The event handle lives at offset 4; bde, PixEventWait, bdn and bdo all use it.
		return (void*)(*(int*)((nint)h + 4));
	}

	internal static unsafe void bde(CPixEvent* h)
	{
		ResetEvent(*(int*)((nint)h + 4));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool bdh(CPixSyncObject* h, uint Time)
	{
		return false;
	}

	internal static unsafe void bdi(CPixSyncObject* h)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool PixEventWait(CPixEvent* h, uint Time)
	{
		uint waitResult = WaitForSingleObject(*(int*)((nint)h + 4), Time);
		// 0 is WAIT_OBJECT_0 and 128 is WAIT_ABANDONED; both count as signalled, while a timeout
		// or a failure returns false.
		return waitResult.CompareTo(0u) == 0 || waitResult.CompareTo(128u) == 0;
	}

	internal static unsafe void bdn(CPixEvent* h)
	{
		// bdn and bdo both just signal the event.
		SetEvent(*(int*)((nint)h + 4));
	}

	internal static unsafe void bdo(CPixEvent* h)
	{
		SetEvent(*(int*)((nint)h + 4));
	}

	/// <summary>
	/// Offset 12 of the module state holds the resource handle, the slot the PixDllResourceManager
	/// methods save and replace; offset 8 holds the instance handle.
	/// </summary>
	internal static unsafe void AfxSetResourceHandle(HINSTANCE__* hInstResource)
	{
		*(int*)((nint)AfxGetModuleState() + 12) = (int)hInstResource;
	}

	internal static unsafe HINSTANCE__* AfxGetResourceHandle()
	{
		return (HINSTANCE__*)(*(int*)((nint)AfxGetModuleState() + 12));
	}

	internal static unsafe HINSTANCE__* AfxGetInstanceHandle()
	{
		return (HINSTANCE__*)(*(int*)((nint)AfxGetModuleState() + 8));
	}

	internal static unsafe char* wcschr(char* _String, [MarshalAs(UnmanagedType.U2)] char _C)
	{
		return bwq(_String, _C);
	}

	/// <summary>
	/// Stores DoReport as a one-byte flag at offset 4 of the meter object.
	/// </summary>
	internal static unsafe void bdq(CSPLMeter* h, [MarshalAs(UnmanagedType.U1)] bool DoReport)
	{
		*(bool*)((nint)h + 4) = DoReport;
	}

	internal static unsafe double* bdr(std.ga* h)
	{
		// bdr returns the last pointer, one past the final double; bds returns the first.
		return (double*)(*(int*)((nint)h + 4));
	}

	internal static unsafe double* bds(std.ga* h)
	{
		return (double*)(*(int*)h);
	}

	internal static unsafe void bdt(std.ga* h)
	{
		bdz(h);
	}

	internal static unsafe std.ga* bdu(std.ga* h)
	{
		*(int*)h = 0;
		*(int*)((nint)h + 4) = 0;
		*(int*)((nint)h + 8) = 0;
		return h;
	}

	internal static unsafe CSPLMeter.CStreamingPoint* bdv(std.gb* h, uint _Pos)
	{
		// Returns the 16-byte element at _Pos with no range check, so _Pos must be below bdw.
		return (CSPLMeter.CStreamingPoint*)((int)(_Pos * 16) + *(int*)h);
	}

	internal static unsafe uint bdw(std.gb* h)
	{
		return (uint)(*(int*)((nint)h + 4) - *(int*)h >> 4);
	}

	internal static unsafe void bdx(std.gb* h)
	{
		bea(h);
	}

	internal static unsafe std.gb* bdy(std.gb* h)
	{
		*(int*)h = 0;
		*(int*)((nint)h + 4) = 0;
		*(int*)((nint)h + 8) = 0;
		return h;
	}

	internal static unsafe std.gc* beb(std.ga* h)
	{
		return (std.gc*)h;
	}

	internal static unsafe std.gd* bed(std.gb* h)
	{
		return (std.gd*)h;
	}

	internal static unsafe std.gc* bef(std.ge* h)
	{
		return (std.gc*)h;
	}

	internal static unsafe std.gd* beg(std.gf* h)
	{
		return (std.gd*)h;
	}

	internal static unsafe double* beh(double* _Ptr)
	{
		return _Ptr;
	}

	internal static unsafe std.ge* bei(std.ge* h, std._Zero_then_variadic_args_t A_0)
	{
		*(int*)h = 0;
		*(int*)((nint)h + 4) = 0;
		*(int*)((nint)h + 8) = 0;
		return h;
	}

	internal static unsafe std.gf* bej(std.gf* h, std._Zero_then_variadic_args_t A_0)
	{
		*(int*)h = 0;
		*(int*)((nint)h + 4) = 0;
		*(int*)((nint)h + 8) = 0;
		return h;
	}

	internal static unsafe void bek(double* _First, double* _Last, std.gc* _Al)
	{
	}

	internal static unsafe void bel(CSPLMeter.CStreamingPoint* _First, CSPLMeter.CStreamingPoint* _Last, std.gd* _Al)
	{
	}

	internal static unsafe std.gg* bem(std.gg* h)
	{
		*(int*)h = 0;
		*(int*)((nint)h + 4) = 0;
		*(int*)((nint)h + 8) = 0;
		return h;
	}

	internal static unsafe std.gc* ben(std.gc* h)
	{
		return h;
	}

	internal static unsafe std.gh* beo(std.gh* h)
	{
		*(int*)h = 0;
		*(int*)((nint)h + 4) = 0;
		*(int*)((nint)h + 8) = 0;
		return h;
	}

	internal static unsafe std.gd* bep(std.gd* h)
	{
		return h;
	}

	/// <summary>
	/// Returns the raw double at offset 0 of the date object.
	/// </summary>
	internal static unsafe double beq(ATL.COleDateTime* h)
	{
		return *(double*)h;
	}

	internal static unsafe void bet(CSPLMeter* h, char* RegistryKey)
	{
		// A null key leaves the string at offset 8 unchanged.
		if (RegistryKey != null)
		{
			btl((ATL.bc*)((nint)h + 8), RegistryKey);
		}
	}

	/// <summary>
	/// Zeroes the double at offset 0 and the int at offset 8 of n; the meter object is not read.
	/// </summary>
	internal static unsafe ATL.COleDateTime* bev(CSPLMeter* h, ATL.COleDateTime* n)
	{
		*(double*)n = 0.0;
		*(int*)((nint)n + 8) = 0;
		return n;
	}

	internal static unsafe void bew(CSPLMeter* h)
	{
	}

	internal static unsafe int bex(CSPLMeter* h)
	{
		return 0;
	}

	internal static unsafe double bey(CSPLMeter* h, int Frequency, int HarmonicNumber, std.ga* Harmonics)
	{
		return -2147483648.0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool bez(CSPLMeter* h)
	{
		return false;
	}

	internal static unsafe void bfa(CSPLMeter* h)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool bfb(CSPLMeter* h, std.gb* data)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool bfc(CSPLMeter* h, HWND__* hParentWnd)
	{
		return false;
	}

	/// <summary>
	/// Stores the device pointer at offset 240 of the serial port object.
	/// </summary>
	internal static unsafe void bff(CSerialPort* h, CSPLMeterDevice* Device)
	{
		*(int*)((nint)h + 240) = (int)Device;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool bfg(CSPLMeterDevice* h)
	{
		// True unless the int at offset 56 holds -1.
		return *(int*)((nint)h + 56) != -1;
	}

	internal static unsafe int bfh(CSPLMeterDevice* h)
	{
		return *(int*)((nint)h + 304);
	}

	internal static unsafe void* bfi(CSPLMeterDevice* h, uint flags)
	{
		// Runs bfz on the device, then frees it only when bit 0 of flags is set; 308 is the size
		// passed to delete.
		bfz(h);
		if ((flags & 1u) != 0)
		{
			delete(h, 308u);
		}
		return h;
	}

	internal static unsafe void bfm()
	{
		// Flushes the CRT stream at index 0, then, if key code 27 reports any state, queries both
		// state functions again and discards the results.
		fflush(__acrt_iob_func(0u));
		if (GetKeyState(27) != 0 || GetAsyncKeyState(27) != 0)
		{
			GetKeyState(27);
			GetAsyncKeyState(27);
		}
	}

	internal static unsafe void bfu(CSerialPort* h, sbyte* Data, int Size)
	{
	}

	internal static unsafe void bfx(CSerialPort* h)
	{
		axd((CPixSerialPort*)h);
	}

	internal static unsafe int bgb(CSPLMeterDevice* h)
	{
		return 1;
	}

	internal static unsafe void bgj(CSPLMeterDevice* h, sbyte* Data, int Size)
	{
	}

	internal static unsafe void bhb(CSPLMeterDevice* h)
	{
		*(int*)((nint)h + 304) = 5;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool bhc(CSPLMeterDevice* h)
	{
		// Bit 0x8000 of GetKeyState and GetAsyncKeyState is set while the key is down. When key 27
		// is down, bfm runs and offset 304 gets 5, the value bhb also stores.
		if ((ushort)(GetKeyState(27) & 0x8000) != 0 || (ushort)(GetAsyncKeyState(27) & 0x8000) != 0)
		{
			bfm();
			*(int*)((nint)h + 304) = 5;
		}
		// Any nonzero value at offset 304 counts as true; bfh reads the same field.
		return *(int*)((nint)h + 304) != 0;
	}

	internal static unsafe double* bhk(std.ga* h, uint _Pos)
	{
		// Returns the double at _Pos with no range check, so _Pos must be below bhl.
		return (double*)((int)(_Pos * 8) + *(int*)h);
	}

	internal static unsafe uint bhl(std.ga* h)
	{
		return (uint)(*(int*)((nint)h + 4) - *(int*)h >> 3);
	}

	internal static unsafe std.ga* bhm(std.ga* h, std.ga* _Right)
	{
		// Self-assignment returns at once, so bhs never copies a vector onto itself.
		if (h == _Right)
		{
			return h;
		}
		int first = *(int*)_Right;
		// Passes the source's first pointer and its size, last minus first divided by 8.
		bhs(h, (double*)first, (uint)(*(int*)((nint)_Right + 4) - first >> 3));
		return h;
	}

	internal static unsafe void bhn(std.ga* h, double* _Val)
	{
		bhu(h, _Val);
	}

	internal static unsafe void bwt(std.ga* h, double* _Val)
	{
		bhv(h, _Val);
	}

	internal static unsafe ATL.fl* bho(std.fm* h, uint _Pos)
	{
		// Returns the 4-byte element at _Pos with no range check; bhp gives the size it must stay
		// below.
		return (ATL.fl*)((int)(_Pos * 4) + *(int*)h);
	}

	internal static unsafe uint bhp(std.fm* h)
	{
		return (uint)(*(int*)((nint)h + 4) - *(int*)h >> 2);
	}

	internal static unsafe std.gc* bwr(std.ga* h)
	{
		return (std.gc*)h;
	}

	internal static unsafe std.gc* bws(std.ge* h)
	{
		return (std.gc*)h;
	}

	internal static unsafe std.ga* bhq(std.ga* _Val)
	{
		return _Val;
	}

	internal static unsafe void bhr(std.gc* _Left, std.gc* _Right)
	{
	}

	/// <summary>
	/// Replaces the contents with _Newsize doubles starting at _First, picking one of three cases
	/// by comparing with capacity and current size.
	/// </summary>
	internal static unsafe void bhs(std.ga* h, double* _First, uint _Newsize)
	{
		int myfirst = *(int*)h;
		// Beyond capacity: bhw is called with the new size, then bie writes all values from the
		// first slot and its result becomes last.
		if (_Newsize > (uint)(*(int*)((nint)h + 8) - myfirst >> 3))
		{
			bhw(h, _Newsize);
			*(int*)((nint)h + 4) = bie(_First, _Newsize, *(int*)h, (std.gc*)h);
			return;
		}
		uint size = (uint)(*(int*)((nint)h + 4) - myfirst >> 3);
		if (_Newsize > size)
		{
			// Between size and capacity: bix overwrites the existing elements, then bie appends
			// the rest at last. Example: size 3, capacity 8, _Newsize 5 copies 3 over and appends
			// 2.
			double* middle = (double*)((int)(size * 8) + (nint)_First);
			bix(_First, middle, myfirst);
			_First = middle;
			*(int*)((nint)h + 4) = bie(_First, _Newsize - size, *(int*)((nint)h + 4), (std.gc*)h);
		}
		else
		{
			// Not larger than size: bix overwrites the first _Newsize elements, and last moves to
			// first plus _Newsize * 8 bytes.
			int prefixBytes = (int)_Newsize * 8;
			int newLast = myfirst + prefixBytes;
			bix(_First, (double*)(prefixBytes + (nint)_First), myfirst);
			*(int*)((nint)h + 4) = newLast;
		}
	}

	internal static unsafe double* bht(double* _Arg)
	{
		return _Arg;
	}

	internal static unsafe double* bhu(std.ga* h, double* n)
	{
		// Same room-or-full branch as bbk: bij builds in place when last differs from end of
		// storage, otherwise bik receives the position. bhv does the same with bim and bin.
		uint mylast = (uint)(*(int*)((nint)h + 4));
		if (mylast != *(int*)((nint)h + 8))
		{
			return bij(h, n);
		}
		return bik(h, (int)mylast, n);
	}

	internal static unsafe double* bhv(std.ga* h, double* n)
	{
		uint mylast = (uint)(*(int*)((nint)h + 4));
		if (mylast != *(int*)((nint)h + 8))
		{
			return bim(h, n);
		}
		return bin(h, (int)mylast, n);
	}
}
