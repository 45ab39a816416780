/*
 * Static unsafe helpers that work on native objects through raw pointers, reading and writing
 * fields at fixed byte offsets instead of through declared members. They cover a log bit mask,
 * critical-section locking, registry reads, writes and deletes that record their last status in
 * the object, and a serial port whose requests are handed over through shared buffer fields and
 * event handles. They also hold growable-array and allocator helpers over 4-byte and 16-byte
 * elements. Several registry and port methods call one another, so the field offsets used here
 * must agree across all of them.
 */
using System;
using std;
using ATL;

internal partial class Module1
{
	internal static unsafe bool arb(CPixGenericException* h)
	{
		// Reads the byte at offset 16 as a flag; any nonzero byte counts as true.
		return *(bool*)((IntPtr)h + 16) != false;
	}

	internal static unsafe int arc(CPixGenericException* h)
	{
		return *(int*)((IntPtr)h + 8);
	}

	internal static unsafe void are(CObject* h, CDumpContext* dc)
	{
	}

	internal static unsafe void arf(CObject* h)
	{
	}

	internal static unsafe void arg(CObject* h, CArchive* ar)
	{
	}

	/// <summary>
	/// Passes every argument unchanged to FormatMessageW and returns its character count.
	/// </summary>
	internal static unsafe uint FormatMessage(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId, char* lpBuffer, uint nSize, sbyte** Arguments)
	{
		return FormatMessageW(dwFlags, lpSource, dwMessageId, dwLanguageId, lpBuffer, nSize, Arguments);
	}

	internal static unsafe void* arh(uint nSize)
	{
		return @new(nSize);
	}

	internal static unsafe void ari(void* p)
	{
		delete(p);
	}

	internal static unsafe void arj(CObject* h)
	{
	}

	internal static unsafe void ark(CException* h)
	{
	}

	internal static unsafe void PixLogLock(CPixLog* h)
	{
		// Locks the critical section embedded at offset 24.
		EnterCriticalSection((_RTL_CRITICAL_SECTION*)((IntPtr)h + 24));
	}

	/// <summary>
	/// Returns true when any bit of LogMask is also set in the mask at offset 4. For example, mask
	/// 0b0101 with LogMask 0b0100 gives true, and with LogMask 0b0010 gives false.
	/// </summary>
	internal static unsafe bool PixLogIsEnabled(CPixLog* h, int LogMask)
	{
		int enabled;
		if ((*(int*)((IntPtr)h + 4) & LogMask) == 0)
		{
			enabled = 0;
		}
		else
		{
			enabled = 1;
		}
		return (byte)enabled != 0;
	}

	/// <summary>
	/// Sets or clears LogMask bits and returns the mask as it was before the change, so a caller
	/// can restore it later. For example, mask 0b0101 with LogMask 0b0010 becomes 0b0111 when
	/// enabling. With LogMask 0b0100 it becomes 0b0001 when disabling.
	/// </summary>
	internal static unsafe int PixLogEnable(CPixLog* h, int LogMask, bool DoEnable)
	{
		int previousMask = *(int*)((IntPtr)h + 4);
		if (DoEnable)
		{
			*(int*)((IntPtr)h + 4) = previousMask | LogMask;
		}
		else
		{
			*(int*)((IntPtr)h + 4) = ~LogMask & previousMask;
		}
		return previousMask;
	}

	/// <summary>
	/// Runs asb with the section range and level from Info, then frees the 12-byte Info block, so
	/// Info must not be used after this returns.
	/// </summary>
	internal static unsafe uint asa(TPurgeInfo* Info)
	{
		asb(Info->FromSection, Info->ToSection, (int)Info->Level, false);
		delete(Info, 12u);
		return 0u;
	}

	/// <summary>
	/// Zeroes the first 24 bytes of the status object and returns it for chaining.
	/// </summary>
	internal static unsafe CFileStatus* asc(CFileStatus* h)
	{
		*(long*)h = 0L;
		*(long*)((IntPtr)h + 8) = 0L;
		*(long*)((IntPtr)h + 16) = 0L;
		return h;
	}

	internal static unsafe CTime* asd(CTime* h)
	{
		*(long*)h = 0L;
		return h;
	}

	/// <summary>
	/// Reverses _MarkAllocaS: it steps back 8 bytes to the marker and frees the block only when the
	/// marker equals 56797. A pointer without that marker is left alone.
	/// </summary>
	internal static unsafe void _freea(void* _Memory)
	{
		if (_Memory != null)
		{
			_Memory = (void*)((IntPtr)_Memory - 8);
			if (*(int*)_Memory == 56797)
			{
				free(_Memory);
			}
		}
	}

	/// <summary>
	/// Writes the marker into the first 4 bytes of an 8-byte header and returns the address just
	/// after the header. A null pointer is returned as null.
	/// </summary>
	internal static unsafe void* _MarkAllocaS(void* _Ptr, uint _Marker)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = (int)_Marker;
			_Ptr = (void*)((IntPtr)_Ptr + 8);
		}
		return _Ptr;
	}

	/// <summary>
	/// Adds room for the 8-byte header and returns 0 when the sum wraps around. For example,
	/// 0xFFFFFFFC + 8 wraps to 4, which is not larger than the input, so the result is 0.
	/// </summary>
	internal static uint _MallocaComputeSize(uint _Size)
	{
		uint sizeWithMarker = _Size + 8;
		int size;
		if (sizeWithMarker > _Size)
		{
			size = (int)sizeWithMarker;
		}
		else
		{
			size = 0;
		}
		return (uint)size;
	}

	internal static unsafe void ase(CSingleLock* h)
	{
		btt(h);
	}

	internal static unsafe CTime* asd(CTime* h, long time)
	{
		*(long*)h = time;
		return h;
	}

	internal static unsafe CTime* asg(CTime* h)
	{
		*(long*)h = _time64(null);
		return h;
	}

	/// <summary>
	/// Enters the critical section at offset 8 and reports success with 1.
	/// </summary>
	internal static unsafe int asj(CCriticalSection* h)
	{
		EnterCriticalSection((_RTL_CRITICAL_SECTION*)((IntPtr)h + 8));
		return 1;
	}

	/// <summary>
	/// The timeout is ignored: this blocks until the lock is free and then returns 1.
	/// </summary>
	internal static unsafe int asj(CCriticalSection* h, uint dwTimeout)
	{
		EnterCriticalSection((_RTL_CRITICAL_SECTION*)((IntPtr)h + 8));
		return 1;
	}

	internal static unsafe int ask(CSyncObject* h, int A_0, int* A_1)
	{
		return 1;
	}

	/// <summary>
	/// Leaves the critical section at offset 8. It must pair with an earlier asj on the same
	/// object.
	/// </summary>
	internal static unsafe int asl(CCriticalSection* h)
	{
		LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((IntPtr)h + 8));
		return 1;
	}

	internal static int HRESULT_FROM_WIN32(uint x)
	{
		// Positive codes keep their low 16 bits and are combined with 0x80070000. For example, 5
		// becomes 0x80070005. Zero and values with the top bit set pass through unchanged.
		return (int)(((int)x > 0) ? (x & 0xFFFFu | 0x80070000u) : x);
	}

	/// <summary>
	/// Initializes the critical section at offset 8 with a spin count of 0. Returns 0 on success;
	/// on failure it returns the GetLastError code converted the same way as HRESULT_FROM_WIN32.
	/// </summary>
	internal static unsafe int asm(CCriticalSection* h)
	{
		if (InitializeCriticalSectionAndSpinCount((_RTL_CRITICAL_SECTION*)((IntPtr)h + 8), 0u) == 0)
		{
			uint lastError = GetLastError();
			return (int)(((int)lastError <= 0) ? lastError : (lastError & 0xFFFFu | 0x80070000u));
		}
		return 0;
	}

	internal static unsafe CWinApp* AfxGetApp()
	{
		return AfxGetModuleState()->m_pCurrentWinApp;
	}

	/// <summary>
	/// Throws a memory exception when hr equals -2147024882 and an OLE exception for any other
	/// value.
	/// </summary>
	internal static void aso(int hr)
	{
		if (hr == -2147024882)
		{
			AfxThrowMemoryException();
		}
		AfxThrowOleException(hr);
	}

	/// <summary>
	/// Replaces the root key handle at offset 4 and the mask at offset 8. The previous handle is
	/// returned so the caller can restore it. Handles are stored as 32-bit values.
	/// </summary>
	internal static unsafe HKEY__* PixRegistrySetRootKey(CPixRegistry* h, HKEY__* Handle, uint Mask)
	{
		HKEY__* previousHandle = (HKEY__*)(nint)(*(int*)((IntPtr)h + 4));
		*(int*)((IntPtr)h + 4) = (int)(nint)Handle;
		*(int*)((IntPtr)h + 8) = (int)Mask;
		return previousHandle;
	}

	/// <summary>
	/// Assigns both name strings with btl; the two-argument overload below changes only the field
	/// at offset 16.
	/// </summary>
	internal static unsafe void ast(CPixRegistry* h, char* CompanyName, char* AppKey)
	{
		btl((bc*)((IntPtr)h + 12), CompanyName);
		btl((bc*)((IntPtr)h + 16), AppKey);
	}

	internal static unsafe void ast(CPixRegistry* h, char* AppKey)
	{
		btl((bc*)((IntPtr)h + 16), AppKey);
	}

	/// <summary>
	/// Handles three cases. A null Entry deletes the whole Section key under the key from asu. A
	/// null Value deletes one value. Otherwise it writes Value as a REG_SZ string. The result code
	/// is stored at offset 20, and zero means success; early returns leave that field unchanged.
	/// </summary>
	internal static unsafe bool PixRegistryWriteString(CPixRegistry* h, char* Section, char* Entry, char* Value)
	{
		int status;
		if (Entry == null)
		{
			HKEY__* appKey = asu(h, false);
			if ((IntPtr)appKey == IntPtr.Zero)
			{
				return false;
			}
			status = RegDeleteKeyW(appKey, Section);
			RegCloseKey(appKey);
		}
		else if (Value == null)
		{
			HKEY__* sectionKey = asv(h, Section, false);
			if ((IntPtr)sectionKey == IntPtr.Zero)
			{
				return false;
			}
			status = RegDeleteValueW(sectionKey, Entry);
			RegCloseKey(sectionKey);
		}
		else
		{
			HKEY__* sectionKey = asv(h, Section, false);
			if (*(int*)((IntPtr)h + 20) != 0)
			{
				return false;
			}
			// The byte length counts the terminating null. For example, "abc" has lstrlenW 3, so 3
			// * 2 + 2 = 8 bytes.
			status = RegSetValueExW(sectionKey, Entry, 0u, 1u, (byte*)Value, (uint)(lstrlenW(Value) * 2 + 2));
			RegCloseKey(sectionKey);
		}
		*(int*)((IntPtr)h + 20) = status;
		return (byte)((status == 0) ? 1 : 0) != 0;
	}

	/// <summary>
	/// Writes pData as REG_BINARY only when both Size and pData are nonzero. Otherwise it deletes
	/// the entry, or the whole section when Entry is null, through PixRegistryWriteString.
	/// </summary>
	internal static unsafe bool PixRegistryWriteBinary(CPixRegistry* h, char* Section, char* Entry, void* pData, int Size)
	{
		if (Size != 0 && pData != null)
		{
			HKEY__* sectionKey = asv(h, Section, false);
			if ((IntPtr)sectionKey == IntPtr.Zero)
			{
				return false;
			}
			int status = RegSetValueExW(sectionKey, Entry, 0u, 3u, (byte*)pData, (uint)Size);
			RegCloseKey(sectionKey);
			*(int*)((IntPtr)h + 20) = status;
			return (byte)((status == 0) ? 1 : 0) != 0;
		}
		if (Entry == null)
		{
			return PixRegistryWriteString(h, Section, null, null);
		}
		return PixRegistryWriteString(h, Section, Entry, null);
	}

	/// <summary>
	/// Deletes a value, or the whole section when Entry is null, by sending a null Value to
	/// PixRegistryWriteString.
	/// </summary>
	internal static unsafe bool PixRegistryDeleteEntry(CPixRegistry* h, char* Section, char* Entry)
	{
		if (Entry == null)
		{
			return PixRegistryWriteString(h, Section, null, null);
		}
		return PixRegistryWriteString(h, Section, Entry, null);
	}

	/// <summary>
	/// A section exists when asv returns a non-null key; that key is closed again before returning.
	/// </summary>
	internal static unsafe bool PixRegistrySectionExists(CPixRegistry* h, char* Section)
	{
		HKEY__* sectionKey = asv(h, Section, true);
		int exists;
		if ((IntPtr)sectionKey == IntPtr.Zero)
		{
			exists = 0;
		}
		else
		{
			exists = 1;
		}
		bool result = (byte)exists != 0;
		if (sectionKey != null)
		{
			RegCloseKey(sectionKey);
		}
		return result;
	}

	/// <summary>
	/// With a null Entry this checks the section key. Otherwise it reports whether asw returns
	/// nonzero for the entry.
	/// </summary>
	internal static unsafe bool PixRegistryExists(CPixRegistry* h, char* Section, char* Entry)
	{
		if (Entry == null)
		{
			HKEY__* sectionKey = asv(h, Section, true);
			int exists;
			if ((IntPtr)sectionKey == IntPtr.Zero)
			{
				exists = 0;
			}
			else
			{
				exists = 1;
			}
			bool result = (byte)exists != 0;
			if (sectionKey != null)
			{
				RegCloseKey(sectionKey);
			}
			return result;
		}
		int hasValue;
		if (asw(h, Section, Entry, null) == 0)
		{
			hasValue = 0;
		}
		else
		{
			hasValue = 1;
		}
		return (byte)hasValue != 0;
	}

	/// <summary>
	/// Opens the source key with the same asv flag the existence checks use and the destination
	/// with the flag the writers use. It then copies with SHCopyKeyW. Each key that was opened is
	/// closed, even when the other failed or the copy did not succeed.
	/// </summary>
	internal static unsafe bool PixRegistryCopySection(CPixRegistry* h, char* FromSection, char* ToSection)
	{
		HKEY__* fromKey = asv(h, FromSection, true);
		HKEY__* toKey = asv(h, ToSection, false);
		int copied;
		if ((IntPtr)fromKey != IntPtr.Zero && (IntPtr)toKey != IntPtr.Zero && SHCopyKeyW(fromKey, null, toKey, 0u) == 0)
		{
			copied = 1;
		}
		else
		{
			copied = 0;
		}
		bool result = (byte)copied != 0;
		if (fromKey != null)
		{
			RegCloseKey(fromKey);
		}
		if (toKey != null)
		{
			RegCloseKey(toKey);
		}
		return result;
	}

	internal static unsafe void atn(cx* h, bc* _Val)
	{
		atv(h, _Val);
	}

	internal static unsafe void ato(cx* h)
	{
		atr(h);
	}

	/// <summary>
	/// Moves the three buffer pointers from _Right into h and nulls them in _Right. Afterwards only
	/// h refers to the buffer, so destroying _Right does not free it.
	/// </summary>
	internal static unsafe cx* atp(cx* h, cx* _Right)
	{
		bc* myend = _Right->_Myend;
		_Right->_Myend = null;
		bc* mylast = _Right->_Mylast;
		_Right->_Mylast = null;
		bc* myfirst = _Right->_Myfirst;
		_Right->_Myfirst = null;
		h->_Myfirst = myfirst;
		h->_Mylast = mylast;
		h->_Myend = myend;
		return h;
	}

	internal static unsafe cx* atp(cx* h)
	{
		h->_Myfirst = null;
		h->_Mylast = null;
		h->_Myend = null;
		return h;
	}

	internal static unsafe cy* atq(cx* h)
	{
		return (cy*)h;
	}

	internal static unsafe cy* ats(cz* h)
	{
		return (cy*)h;
	}

	internal static unsafe bc* atu(bc* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// When the last pointer has reached the end pointer, the buffer is full and aug must grow it.
	/// Otherwise auf builds the element in place. Only the low 32 bits of the pointers are
	/// compared.
	/// </summary>
	internal static unsafe bc* atv(cx* h, bc* n)
	{
		uint mylast = (uint)h->_Mylast;
		if ((int)mylast == (int)(nint)h->_Myend)
		{
			return aug(h, (int)mylast, n);
		}
		return auf(h, n);
	}

	internal static unsafe cy* atw(cy* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Returns the old pointer after copying 4 bytes of the new value over it.
	/// </summary>
	internal static unsafe bc* atx(bc** _Val, void** _New_val)
	{
		bc* result = *_Val;
		*(int*)_Val = *(int*)_New_val;
		return result;
	}

	internal static unsafe cz* aty(cz* h, _One_then_variadic_args_t A_0, cy* _Val1, bc** n, bc** p, bc** s)
	{
		h->_Mypair._Myval2._Myfirst = *n;
		h->_Mypair._Myval2._Mylast = *p;
		h->_Mypair._Myval2._Myend = *s;
		return h;
	}

	internal static unsafe cz* atz(cz* h, _Zero_then_variadic_args_t A_0)
	{
		h->_Mypair._Myval2._Myfirst = null;
		h->_Mypair._Myval2._Mylast = null;
		h->_Mypair._Myval2._Myend = null;
		return h;
	}

	/// <summary>
	/// Runs btn on each 4-byte element from _First up to, not including, _Last. It does not free
	/// the storage.
	/// </summary>
	internal static unsafe void aua(bc* _First, bc* _Last, cy* _Al)
	{
		while ((IntPtr)_First != (IntPtr)_Last)
		{
			btn(_First);
			_First = (bc*)((IntPtr)_First + 4);
		}
	}

	internal static unsafe cy* auc(cy* h, cy* A_0)
	{
		return h;
	}

	internal static unsafe da* aud(da* h, bc* _First, bc* _Last, bc* _End)
	{
		h->_Myfirst = _First;
		h->_Mylast = _Last;
		h->_Myend = _End;
		return h;
	}

	internal static unsafe da* aud(da* h)
	{
		h->_Myfirst = null;
		h->_Mylast = null;
		h->_Myend = null;
		return h;
	}

	internal static unsafe cy* auc(cy* h)
	{
		return h;
	}

	internal static unsafe bc* aue(bc* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Builds a copy of n at the current end with btc, then moves the end forward by one 4-byte
	/// element. It returns the new element's address.
	/// </summary>
	internal static unsafe bc* auf(cx* h, bc* n)
	{
		btc(h->_Mylast, n);
		bc* mylast = h->_Mylast;
		h->_Mylast = (bc*)((IntPtr)mylast + 4);
		return mylast;
	}

	internal static unsafe cy* auh(cy* _Arg)
	{
		return _Arg;
	}

	internal static unsafe bc** aui(bc** _Arg)
	{
		return _Arg;
	}

	internal static unsafe bc* auj(bc* _Ptr)
	{
		return _Ptr;
	}

	internal static unsafe void auk(cy* _Param0, bc* _Ptr)
	{
		btn(_Ptr);
	}

	/// <summary>
	/// Destroys the element; when bit 0 of flags is set, it also frees its 4 bytes.
	/// </summary>
	internal static unsafe void* aul(bc* h, uint flags)
	{
		btn(h);
		if ((flags & 1u) != 0)
		{
			delete(h, 4u);
		}
		return h;
	}

	internal static unsafe void aum(cx* h, bc* A_0, bc* A_1)
	{
	}

	/// <summary>
	/// Grows capacity by half and keeps the larger of that and _Newsize. For example, capacity 10
	/// grows to 15: a _Newsize of 12 gives 15 and a _Newsize of 20 gives 20. When adding half would
	/// pass auq's maximum, the maximum is returned.
	/// </summary>
	internal static unsafe uint aup(cx* h, uint _Newsize)
	{
		uint capacity = (uint)((int)h->_Myend - (int)h->_Myfirst >> 2);
		uint maxSize = auq(h);
		uint half = capacity >> 1;
		if (capacity > maxSize - half)
		{
			return maxSize;
		}
		uint grown = half + capacity;
		uint result;
		if (grown >= _Newsize)
		{
			result = grown;
		}
		else
		{
			result = _Newsize;
		}
		return result;
	}

	/// <summary>
	/// 1073741823 is the largest element count whose 4-byte size still fits in 32 bits.
	/// </summary>
	internal static unsafe uint auq(cx* h)
	{
		return 1073741823u;
	}

	internal static unsafe cy* bwi(cx* h)
	{
		return (cy*)h;
	}

	internal static unsafe uint aur(cx* h)
	{
		return (uint)((int)h->_Myend - (int)h->_Myfirst >> 2);
	}

	internal static unsafe uint aus(cy* _Param0)
	{
		return 1073741823u;
	}

	internal static unsafe cy* bwj(cz* h)
	{
		return (cy*)h;
	}

	internal static unsafe void aut(cy* _Param0, bc* _Ptr, bc* h)
	{
		btc(_Ptr, h);
	}

	internal static unsafe bc* auu(cy* _Al, uint* _Count)
	{
		return ave(_Al, (uint)(*(int*)_Count));
	}

	internal static unsafe bc* auw(bc** _It)
	{
		return *_It;
	}

	internal static unsafe bc* auy(bc** _It)
	{
		return *_It;
	}

	internal static int auz()
	{
		return int.MaxValue;
	}

	/// <summary>
	/// Returns the pointer to the smaller value; on a tie it returns _Left.
	/// </summary>
	internal static unsafe uint* ava(uint* _Left, uint* _Right)
	{
		return (*_Right >= *_Left) ? _Left : _Right;
	}

	/// <summary>
	/// Moves the cursor to the last constructed element and returns it.
	/// </summary>
	internal static unsafe bc* avb(dd* h)
	{
		bc* result = h->_Mylast;
		h->_Myptr = result;
		return result;
	}

	/// <summary>
	/// Destroys elements from the pointer at offset 0 up to the pointer at offset 4.
	/// </summary>
	internal static unsafe void avc(dd* h)
	{
		bc* last = (bc*)(nint)(*(int*)((IntPtr)h + 4));
		for (bc* current = (bc*)(nint)(*(int*)h); (IntPtr)current != (IntPtr)last; current = (bc*)((IntPtr)current + 4))
		{
			btn(current);
		}
	}

	internal static unsafe dd* avd(dd* h, bc* _Dest, cy* _Al_)
	{
		h->_Myptr = _Dest;
		h->_Mylast = _Dest;
		*(int*)((IntPtr)h + 8) = (int)(nint)_Al_;
		return h;
	}

	internal static unsafe bc* ave(cy* h, uint _Count)
	{
		if (_Count > 1073741823)
		{
			avy();
		}
		uint bytes = _Count << 2;
		void* result;
		if (bytes == 0)
		{
			result = null;
		}
		else if (bytes >= 4096)
		{
			result = avm(bytes);
		}
		else
		{
			result = @new(bytes);
		}
		return (bc*)result;
	}

	internal static unsafe bc** avf(bc** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Builds a copy of n at _Mylast and advances it by one element. avh below does the same.
	/// </summary>
	internal static unsafe void avg(dd* h, bc* n)
	{
		btc(h->_Mylast, n);
		h->_Mylast = (bc*)((IntPtr)h->_Mylast + 4);
	}

	internal static unsafe void avh(dd* h, bc* n)
	{
		btc(h->_Mylast, n);
		h->_Mylast = (bc*)((IntPtr)h->_Mylast + 4);
	}

	internal static uint avi(uint _Count)
	{
		if (_Count > 1073741823)
		{
			avy();
		}
		return _Count << 2;
	}

	internal static unsafe void* avj(uint _Bytes)
	{
		if (_Bytes == 0)
		{
			return null;
		}
		if (_Bytes >= 4096)
		{
			return avm(_Bytes);
		}
		return @new(_Bytes);
	}

	internal static unsafe bc* avk(bc* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void avl(cy* _Param0, bc* _Ptr, bc* h)
	{
		btc(_Ptr, h);
	}

	/// <summary>
	/// Allocates 35 extra bytes and rounds the address up to a multiple of 32. The original block
	/// pointer is stored in the 4 bytes just before the returned address. For example, block 0x1004
	/// gives 0x1027, which rounds down to 0x1020, and 0x1004 is stored at 0x101C. A wrapped size
	/// calls avy, and a null allocation calls _invalid_parameter_noinfo_noreturn.
	/// </summary>
	internal static unsafe void* avm(uint _Bytes)
	{
		uint paddedBytes = _Bytes + 35;
		if (paddedBytes <= _Bytes)
		{
			avy();
		}
		void* block = @new(paddedBytes);
		if (block != null)
		{
			void* aligned = (void*)((uint)((byte*)block + 35) & 4294967264u);
			*(((int*)aligned) - 1) = (int)(nint)block;
			return aligned;
		}
		_invalid_parameter_noinfo_noreturn();
		return null;
	}

	internal static unsafe void* avn(uint _Bytes)
	{
		return @new(_Bytes);
	}

	/// <summary>
	/// Placement form: no memory is allocated and _Where is returned unchanged.
	/// </summary>
	internal static unsafe void* @new(uint _Size, void* _Where)
	{
		return _Where;
	}

	internal static unsafe void awa(_Container_base0* h)
	{
	}

	internal static unsafe void awb(_Container_base0* h, _Container_base0* A_0)
	{
	}

	internal static unsafe void awc(_Container_base0* h, _Fake_allocator* A_0)
	{
	}

	internal static uint awd()
	{
		return 3u;
	}

	internal static unsafe ATL._ATL_SAFE_ALLOCA_IMPL.dj* awe(ATL._ATL_SAFE_ALLOCA_IMPL.dj* h)
	{
		*(int*)h = 0;
		return h;
	}

	internal static unsafe void awf(void* p)
	{
		free(p);
	}

	internal static unsafe char* T2OLE_EX(char* lp, uint __unnamed001)
	{
		return lp;
	}

	internal static unsafe void awi(COleDateTime* h, COleDateTime.DateTimeStatus status)
	{
		h->m_status = status;
	}

	internal static unsafe CComBSTR* awj(CComBSTR* h)
	{
		h->m_str = null;
		return h;
	}

	internal static unsafe void awk(CComBSTR* h)
	{
		// Frees the string held in m_str; the field itself is not cleared here.
		SysFreeString(h->m_str);
	}

	/// <summary>
	/// Returns the address of m_str, which sits at the start of the object, so a callee can store a
	/// new string there.
	/// </summary>
	internal static unsafe char** awl(CComBSTR* h)
	{
		return (char**)h;
	}

	internal static unsafe char* awm(CComBSTR* h)
	{
		return h->m_str;
	}

	internal static unsafe COleDateTime.DateTimeStatus awo(COleDateTime* h)
	{
		return h->m_status;
	}

	internal static unsafe bool atg(CPixRegistry* h, char* Section, char* Entry, char* Value)
	{
		return PixRegistryWriteString(h, Section, Entry, Value);
	}

	internal static unsafe bool PixSerialPortIsOpen(CPixSerialPort* h)
	{
		int isOpen;
		// A handle value of -1 at offset 40 marks the port as closed; the port methods below check
		// it before touching the device.
		if (*(int*)((IntPtr)h + 40) == -1)
		{
			isOpen = 0;
		}
		else
		{
			isOpen = 1;
		}
		return (byte)isOpen != 0;
	}

	internal static unsafe void awr(CPixSerialPort* h)
	{
	}

	internal static unsafe void aws(CPixSerialPort* h)
	{
	}

	internal static unsafe void awt(CPixSerialPort* h, uint Status)
	{
	}

	internal static unsafe void axc(CPixSerialPort.CSettings* h)
	{
		btn((bc*)h);
	}

	internal static unsafe void axi(CPixSerialPort* h)
	{
		axg(h);
	}

	internal static unsafe void axj(CPixSerialPort* h)
	{
		axh(h);
	}

	/// <summary>
	/// Records whether the field at offset 76 was nonzero, then calls axh before storing the new
	/// timeouts. axg runs again only if that field was set beforehand.
	/// </summary>
	internal static unsafe void PixSerialPortSetTimeouts(CPixSerialPort* h, int ReadTimeout, int WriteTimeout)
	{
		int wasRunning;
		if (*(int*)((IntPtr)h + 76) == 0)
		{
			wasRunning = 0;
		}
		else
		{
			wasRunning = 1;
		}
		axh(h);
		*(int*)((IntPtr)h + 156) = ReadTimeout;
		*(int*)((IntPtr)h + 160) = WriteTimeout;
		if ((byte)wasRunning != 0)
		{
			axg(h);
		}
	}

	/// <summary>
	/// For an open port it calls EscapeCommFunction with 6 and axq, then closes the port handle and
	/// marks it -1. The handles at offsets 108, 128 and 148 are closed whenever they are nonzero,
	/// but their fields keep the old values.
	/// </summary>
	internal static unsafe void PixSerialPortClose(CPixSerialPort* h)
	{
		uint port = (uint)(*(int*)((IntPtr)h + 40));
		int isOpen;
		if (port != uint.MaxValue)
		{
			isOpen = 1;
		}
		else
		{
			isOpen = 0;
		}
		if ((byte)isOpen != 0)
		{
			EscapeCommFunction(port, 6u);
			axq(h, true, true);
			CloseHandle((uint)(*(int*)((IntPtr)h + 40)));
			*(int*)((IntPtr)h + 40) = -1;
		}
		uint handleAt108 = (uint)(*(int*)((IntPtr)h + 108));
		if (handleAt108 != 0)
		{
			CloseHandle(handleAt108);
		}
		uint handleAt128 = (uint)(*(int*)((IntPtr)h + 128));
		if (handleAt128 != 0)
		{
			CloseHandle(handleAt128);
		}
		uint handleAt148 = (uint)(*(int*)((IntPtr)h + 148));
		if (handleAt148 != 0)
		{
			CloseHandle(handleAt148);
		}
	}

	/// <summary>
	/// SetupComm is called only when the port is open; on a closed port the call does nothing.
	/// </summary>
	internal static unsafe void PixSerialPortSetBufferSizes(CPixSerialPort* h, int Rx, int Tx)
	{
		uint port = (uint)(*(int*)((IntPtr)h + 40));
		int isOpen;
		if (port != uint.MaxValue)
		{
			isOpen = 1;
		}
		else
		{
			isOpen = 0;
		}
		if ((byte)isOpen != 0)
		{
			SetupComm(port, (uint)Rx, (uint)Tx);
		}
	}

	/// <summary>
	/// Mode 1 turns the flag at offset 180 on and any other value turns it off. Nothing happens
	/// when the flag already matches. Turning it on allocates a 4096-byte buffer at offset 184 if
	/// none exists. Turning it off frees that buffer and zeroes the size at offset 188. axh and axg
	/// bracket the change as in PixSerialPortSetTimeouts.
	/// </summary>
	internal static unsafe void PixSerialPortSetMode(CPixSerialPort* h, int Mode)
	{
		bool buffered = (byte)((Mode == 1) ? 1 : 0) != 0;
		if ((buffered ? 1 : 0) != *(byte*)((IntPtr)h + 180))
		{
			int wasRunning;
			if (*(int*)((IntPtr)h + 76) == 0)
			{
				wasRunning = 0;
			}
			else
			{
				wasRunning = 1;
			}
			axh(h);
			if (buffered)
			{
				if (*(int*)((IntPtr)h + 184) == 0)
				{
					*(int*)((IntPtr)h + 188) = 4096;
					*(int*)((IntPtr)h + 184) = (int)(nint)bty(4096u);
				}
			}
			else
			{
				uint buffer = (uint)(*(int*)((IntPtr)h + 184));
				if (buffer != 0)
				{
					delete((void*)buffer, 0u);
					*(int*)((IntPtr)h + 184) = 0;
				}
				*(int*)((IntPtr)h + 188) = 0;
			}
			*(sbyte*)((IntPtr)h + 180) = (sbyte)(buffered ? 1 : 0);
			if ((byte)wasRunning != 0)
			{
				axg(h);
			}
		}
	}

	internal static unsafe void aya(CPixSerialPort* h, sbyte* Data, int Size)
	{
	}

	/// <summary>
	/// Returns false only when the handle at offset 152 exists and a zero-length wait returns 258,
	/// that is, it is not signaled. A missing handle, a signaled one or a failed wait all give
	/// true.
	/// </summary>
	internal static unsafe bool ayc(CPixSerialPort* h)
	{
		int done;
		uint hObject = (uint)(*(int*)((IntPtr)h + 152));
		if (hObject != 0 && WaitForSingleObject(hObject, 0u) == 258)
		{
			done = 0;
		}
		else
		{
			done = 1;
		}
		return (byte)done != 0;
	}

	/// <summary>
	/// After aye succeeds, the event at offset 200 is reset before the request is posted. The
	/// caller's Buffer and Size go into the same fields at offsets 184 and 188 that
	/// PixSerialPortSetMode uses. Setting the event at offset 196 then signals the request.
	/// </summary>
	internal static unsafe bool PixSerialPortRead(CPixSerialPort* h, void* Buffer, int Size, bool Wait, int Timeout, int* SizeRead)
	{
		int isOpen;
		if (*(int*)((IntPtr)h + 40) == -1)
		{
			isOpen = 0;
		}
		else
		{
			isOpen = 1;
		}
		if ((byte)isOpen == 0)
		{
			return false;
		}
		if (SizeRead != null)
		{
			*SizeRead = 0;
		}
		if (!aye(h, Timeout, null))
		{
			return false;
		}
		ResetEvent(*(void**)((IntPtr)h + 200));
		*(int*)((IntPtr)h + 184) = (int)(nint)Buffer;
		*(int*)((IntPtr)h + 188) = Size;
		SetEvent(*(void**)((IntPtr)h + 196));
		// With Wait set, aye waits again and fills SizeRead. Without Wait, SizeRead gets the count
		// currently at offset 192.
		if (Wait)
		{
			return aye(h, Timeout, SizeRead);
		}
		if (SizeRead != null)
		{
			*SizeRead = *(int*)((IntPtr)h + 192);
		}
		return true;
	}

	internal static unsafe bool PixSerialPortWrite(CPixSerialPort* h, void* Buffer, int Size, bool Wait, int Timeout)
	{
		int isOpen;
		if (*(int*)((IntPtr)h + 40) == -1)
		{
			isOpen = 0;
		}
		else
		{
			isOpen = 1;
		}
		if ((byte)isOpen == 0)
		{
			return false;
		}
		// The result of ayg is ignored here. The method fails when the handle at offset 152 is
		// missing or signaled, by the same test as ayc.
		ayg(h, Timeout);
		int done;
		uint hObject = (uint)(*(int*)((IntPtr)h + 152));
		if (hObject != 0 && WaitForSingleObject(hObject, 0u) == 258)
		{
			done = 0;
		}
		else
		{
			done = 1;
		}
		if ((byte)done != 0)
		{
			return false;
		}
		// Resets the event at offset 176, stores the buffer and size at offsets 164 and 168, then
		// sets the event at offset 172 to post the write.
		ResetEvent(*(void**)((IntPtr)h + 176));
		*(int*)((IntPtr)h + 164) = (int)(nint)Buffer;
		*(int*)((IntPtr)h + 168) = Size;
		SetEvent(*(void**)((IntPtr)h + 172));
		if (Wait)
		{
			return ayg(h, Timeout);
		}
		return true;
	}

	/// <summary>
	/// Edits the caller's DCB when one is given, otherwise the one held at offset 8. It first
	/// clears a set of flag bits and the byte and 16-bit fields. Handshake 1 then sets flag bits,
	/// the byte fields to 17 and 19, and both 16-bit fields to 16. Handshake 2 sets other flag
	/// bits, and any other value leaves everything cleared.
	/// </summary>
	internal static unsafe void PixSerialPortSetHandshake(CPixSerialPort* h, int Handshake, _DCB* Dcb)
	{
		_DCB* dcb;
		if (Dcb != null)
		{
			dcb = Dcb;
		}
		else
		{
			dcb = (_DCB*)((IntPtr)h + 8);
		}
		*(int*)((IntPtr)dcb + 8) = (int)((uint)(*(int*)((IntPtr)dcb + 8) & -9005) | 0x1010u);
		*(sbyte*)((IntPtr)dcb + 21) = 0;
		*(sbyte*)((IntPtr)dcb + 22) = 0;
		*(short*)((IntPtr)dcb + 14) = 0;
		*(short*)((IntPtr)dcb + 16) = 0;
		*(sbyte*)((IntPtr)dcb + 23) = 0;
		*(sbyte*)((IntPtr)dcb + 24) = 0;
		*(sbyte*)((IntPtr)dcb + 25) = 0;
		switch (Handshake)
		{
		case 1:
			*(int*)((IntPtr)dcb + 8) = *(int*)((IntPtr)dcb + 8) | 0x300;
			*(sbyte*)((IntPtr)dcb + 21) = 17;
			*(sbyte*)((IntPtr)dcb + 22) = 19;
			*(short*)((IntPtr)dcb + 14) = 16;
			*(short*)((IntPtr)dcb + 16) = 16;
			break;
		case 2:
			*(int*)((IntPtr)dcb + 8) = (int)((uint)(*(int*)((IntPtr)dcb + 8) & -4129) | 0x201Cu);
			break;
		}
		int isOpen;
		if (*(int*)((IntPtr)h + 40) == -1)
		{
			isOpen = 0;
		}
		else
		{
			isOpen = 1;
		}
		// The new settings are applied with axr only for the stored DCB on an open port. A
		// caller-supplied DCB is only edited.
		if ((byte)isOpen != 0)
		{
			if ((IntPtr)Dcb == IntPtr.Zero)
			{
				axr(h);
			}
		}
	}

	internal static unsafe bool ays(std.eu* h)
	{
		// The list is empty when its first and last pointers are equal.
		return (byte)((*(int*)h == *(int*)((IntPtr)h + 4)) ? 1 : 0) != 0;
	}

	/// <summary>
	/// Destroys each 16-byte element with ayr and then sets last back to first. The storage is kept
	/// for reuse.
	/// </summary>
	internal static unsafe void ayt(std.eu* h)
	{
		CPixSerialPort.CEnum* current = *(CPixSerialPort.CEnum**)h;
		CPixSerialPort.CEnum* last = *(CPixSerialPort.CEnum**)((IntPtr)h + 4);
		if ((IntPtr)current != (IntPtr)last)
		{
			do
			{
				ayr(current);
				current = (CPixSerialPort.CEnum*)((IntPtr)current + 16);
			}
			while ((IntPtr)current != (IntPtr)last);
			*(int*)((IntPtr)h + 4) = *(int*)h;
		}
	}

	internal static unsafe void ayu(std.eu* h, CPixSerialPort.CEnum* _Val)
	{
		aza(h, _Val);
	}

	internal static unsafe bc* ayv(cx* h, uint _Pos)
	{
		// Returns the address of element _Pos, 4 bytes per element, without a bounds check.
		return (bc*)((IntPtr)h->_Myfirst + (int)(_Pos * 4u));
	}

	internal static unsafe uint ayw(cx* h)
	{
		// Element count is (last - first) / 4. For example, a 12-byte span holds 3 elements.
		return (uint)((int)h->_Mylast - (int)h->_Myfirst >> 2);
	}

	internal static unsafe ev* ayx(std.eu* h)
	{
		return (ev*)h;
	}

	internal static unsafe ev* ayy(ew* h)
	{
		return (ev*)h;
	}

	internal static unsafe void ayz(CPixSerialPort.CEnum* _First, CPixSerialPort.CEnum* _Last, ev* _Al)
	{
		while (_First != _Last)
		{
			ayr(_First);
			_First = (CPixSerialPort.CEnum*)((IntPtr)_First + 16);
		}
	}

	/// <summary>
	/// Same full-buffer test as atv, for 16-byte elements: azf grows the buffer when last equals
	/// end, and aze appends in place otherwise.
	/// </summary>
	internal static unsafe CPixSerialPort.CEnum* aza(std.eu* h, CPixSerialPort.CEnum* n)
	{
		uint mylast = (uint)(*(int*)((IntPtr)h + 4));
		if ((int)mylast == *(int*)((IntPtr)h + 8))
		{
			return azf(h, (int)mylast, n);
		}
		return aze(h, n);
	}

	internal static unsafe CPixSerialPort.CEnum* azb(CPixSerialPort.CEnum* _Ptr)
	{
		return _Ptr;
	}

	internal static unsafe void azc(ev* _Param0, CPixSerialPort.CEnum* _Ptr)
	{
		ayr(_Ptr);
	}

	internal static unsafe CPixSerialPort.CEnum* azd(CPixSerialPort.CEnum* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Builds a copy of n at the end with ayq, advances the end by 16 bytes and returns the new
	/// element's address.
	/// </summary>
	internal static unsafe CPixSerialPort.CEnum* aze(std.eu* h, CPixSerialPort.CEnum* n)
	{
		ayq(*(CPixSerialPort.CEnum**)((IntPtr)h + 4), n);
		CPixSerialPort.CEnum* mylast = *(CPixSerialPort.CEnum**)((IntPtr)h + 4);
		*(CPixSerialPort.CEnum**)((IntPtr)h + 4) = (CPixSerialPort.CEnum*)((IntPtr)mylast + 16);
		return mylast;
	}

	/// <summary>
	/// Destroys the element; when bit 0 of flags is set, it also frees its 16 bytes.
	/// </summary>
	internal static unsafe void* azg(CPixSerialPort.CEnum* h, uint flags)
	{
		ayr(h);
		if ((flags & 1u) != 0)
		{
			delete(h, 16u);
		}
		return h;
	}

	internal static unsafe void azh(std.eu* h, CPixSerialPort.CEnum* A_0, CPixSerialPort.CEnum* A_1)
	{
	}
}
