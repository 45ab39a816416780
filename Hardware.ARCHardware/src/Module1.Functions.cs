/*
 * Runs the managed side of loading and unloading this mixed native module, plus a few helpers used
 * by the hardware code. Loading goes through LanguageSupportConstruct, LanguageSupportInitialize
 * and LanguageSupportDestruct, which share a GCHandle kept in the support block. Each stage writes
 * its failure message into that handle, so a load exception reports the stage that failed.
 * moduleRefCount is raised once per LanguageSupportInitialize and lowered by OnModuleUninitialize
 * or CleanupAfterLoadFailure, and only the decrement that reaches zero calls cg. Exit callbacks
 * live in growable, pointer-encoded arrays guarded by a reference-counted monitor lock; without a
 * lock from EnsureLock, _atexit_helper returns -1.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using Hardware.CommonHardware;

internal partial class Module1
{
    internal static unsafe void RegisterAtExit()
    {
        _atexit_m(&ba);
    }

    /// <summary>
    /// Picks the table entry whose attenuation, measured from the last entry, first exceeds the
    /// requested level, and rewrites *level to the amount that entry gives. attn must hold size
    /// floats with size at least 1, because the last entry is always read. Example, with a first
    /// entry above the mute threshold: attn = {-30, -20, -10, 0} and *level = 15 give target -15.
    /// Neither -30 nor -20 exceeds it, but -10 does, so the result is 2 and *level becomes 10.
    /// </summary>
    internal static unsafe int FindAttenuationIndex(float* attn, int size, double* level)
    {
        int index;
        float last;
        int start;
        int result;
        float value;
        float first;
        double target;
        double head = *attn;
        // A leading entry at or below the negated MUTE_DAMPING is treated as a mute setting and
        // skipped, so the search starts at index 1.
        if (head <= (float)(-BaseHardwareDevice.MUTE_DAMPING))
        {
            start = 1;
        }
        else
        {
            start = 0;
        }
        // Byte arithmetic reads attn[size - 1] here, and attn[start] and attn[index] below; every
        // value is taken relative to this last entry.
        last = *(float*)(size * 4 + (nint)attn - 4);
        target = -*level;
        first = *(float*)(start * 4 + (nint)attn);
        // Requests beyond the table's range clamp to the first usable entry: with attn = {-30,
        // ..., 0} and *level = 40, target -40 is below -30, so start is returned and *level
        // becomes 30.
        if (target < (double)first - (double)last)
        {
            *level = (double)last - (double)first;
            result = start;
        }
        else
        {
            // If no later entry exceeds the target, the last index is returned and *level is left
            // as passed.
            result = size - 1;
            index = start + 1;
            while (index < size)
            {
                value = *(float*)(index * 4 + (nint)attn);
                // The comparison is strict, so an entry exactly equal to the target is passed over
                // for the next one.
                if ((double)value - (double)last > target)
                {
                    result = index;
                    *level = (double)last - (double)value;
                    break;
                }
                index = index + 1;
            }
        }

        return result;
    }

    /// <summary>
    /// Forwards to the native unlock and drops its int result.
    /// </summary>
    internal static unsafe void ReleaseSingleLock(CSingleLock* singleLock)
    {
        SingleLockUnlock(singleLock);
    }

    /// <summary>
    /// Used by CleanupAfterLoadFailure, so the load error carries both the original exception and
    /// the one raised during cleanup.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
    {
        throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
    }

    internal static void AddUninitializeHandler(EventHandler handler)
    {
        CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    [SecuritySafeCritical]
    internal static unsafe Guid ToGuid(_GUID* guid)
    {
        // Reads the 16-byte Windows GUID layout field by field: a 4-byte value at offset 0, 2-byte
        // values at offsets 4 and 6, then eight single bytes from offset 8.
        return new Guid((uint)(*(int*)guid), *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6), *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        // Reason codes 0 and 1 are the DllMain process detach and attach notifications, during
        // which managed code is reported unsafe; every other value returns true.
        switch (__scrt_native_dllmain_reason)
        {
            case 0:
            case 1:
            {
                return false;
            }
        }
        return true;
    }
    #region Main Code

    [SecuritySafeCritical]
    internal static unsafe int KeepAliveCallback(void* cookie)
    {
        // Returns 0 for every cookie; the KeepAlive call holds only a boxed constant.
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsNativeInitialization()
    {
        int result;
        // Because && binds tighter than ||, this is true when bk() holds and z is false, or when
        // bl() holds, ag is false and the native startup state is still uninitialized.
        // NativeExitCallback clears z and ag, which can make it true again.
        if (bk() && !z || bl() && !ag && __scrt_current_native_startup_state == __scrt_native_startup_state.__scrt_native_startup_uninitialized)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return (byte)result != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetStartupFlag()
    {
        return x;
    }

    internal static void ResetInitialized()
    {
        // Each Reset method returns one flag to zero or NotStarted. OnModuleUninitialize acts only
        // while initialized is nonzero and uninitialized is still 0.
        initialized = 0;
    }

    internal static void ResetUninitialized()
    {
        uninitialized = 0;
    }

    internal static void ResetStartupFlag()
    {
        startupFlag = false;
    }

    internal static void ResetFourthProgress()
    {
        fourthProgress = CrtImplementationDetails.Progress.NotStarted;
    }

    internal static void ResetThirdProgress()
    {
        thirdProgress = CrtImplementationDetails.Progress.NotStarted;
    }

    internal static void ResetFirstProgress()
    {
        firstProgress = CrtImplementationDetails.Progress.NotStarted;
    }

    internal static void ResetSecondProgress()
    {
        secondProgress = CrtImplementationDetails.Progress.NotStarted;
    }

    [SecuritySafeCritical]
    internal static unsafe void InitializeDefaultDomain(CrtImplementationDetails.LanguageSupport* support)
    {
        // Stores this stage's message before calling bo, so GetRootString yields this text if the
        // step that follows fails.
        SetRootTarget((g*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        bo();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void RegisterUnloadEvents(CrtImplementationDetails.LanguageSupport* support)
    {
        // Records the stage message, then subscribes OnModuleUninitialize to the module
        // uninitializer.
        SetRootTarget((g*)support, "The C++ module failed to load during registration for the unload events.\n");
        AddUninitializeHandler(OnModuleUninitialize);
    }

    [SecurityCritical]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    [SecurityCritical]
    internal static unsafe int NativeExitCallback(void* cookie)
    {
        // Clears z and ag so NeedsNativeInitialization can report work again. When ad is set,
        // _cexit also runs and the startup state returns to uninitialized, and clearing ad keeps
        // that branch from repeating until it is set again. The result is always 0.
        _exit_callback();
        z = false;
        if (ad)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.__scrt_native_startup_uninitialized;
            ad = false;
        }
        ag = false;
        return 0;
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [PrePrepareMethod]
    internal static void OnModuleUninitialize(object sender, EventArgs e)
    {
        // The Exchange lets only the first caller through, so repeated uninitialize events run the
        // exit callback once. The count is decremented before the callback, so lastReference is
        // fixed before that callback runs.
        if (initialized != 0 && Interlocked.Exchange(ref uninitialized, 1) == 0)
        {
            bool lastReference = Interlocked.Decrement(ref moduleRefCount) == 0;
            RunAppExitCallback();
            if (lastReference)
            {
                cg();
            }
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void CleanupAfterLoadFailure(CrtImplementationDetails.LanguageSupport* support, Exception innerException)
    {
        // Undoes the count taken by LanguageSupportInitialize after a failed load. Any exception
        // raised here is rethrown as a nested load exception that keeps the original error, and
        // the untyped catch passes null as the nested exception.
        try
        {
            bool lastReference = Interlocked.Decrement(ref moduleRefCount) == 0;
            RunAppExitCallback();
            if (lastReference)
            {
                cg();
            }
        }
        catch (Exception nested)
        {
            ThrowNestedModuleLoadException(innerException, nested);
        }
        catch
        {
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    [SecurityCritical]
    internal static unsafe CrtImplementationDetails.LanguageSupport* LanguageSupportConstruct(CrtImplementationDetails.LanguageSupport* support)
    {
        // Must run before any SetRootTarget or GetRootString on this block, since those read the
        // handle that AllocRoot writes.
        AllocRoot((g*)support);
        return support;
    }

    [SecurityCritical]
    internal static unsafe void LanguageSupportDestruct(CrtImplementationDetails.LanguageSupport* support)
    {
        FreeRoot((g*)support);
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void LanguageSupportInitialize(CrtImplementationDetails.LanguageSupport* support)
    {
        // The increment sits in the finally of an empty try inside a constrained region, so an
        // asynchronous abort cannot split it from setting counted. The catch blocks read counted
        // to decide whether CleanupAfterLoadFailure must undo it.
        bool counted = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetRootTarget((g*)support, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref moduleRefCount);
                counted = true;
            }
            cd(support);
        }
        catch (Exception error)
        {
            // Both catch paths end by throwing ModuleLoadException with the message last stored in
            // the root handle, so the caller sees which stage failed.
            if (counted)
            {
                CleanupAfterLoadFailure(support, error);
            }
            ThrowModuleLoadException(GetRootString((g*)support), error);
        }
        catch
        {
            if (counted)
            {
                CleanupAfterLoadFailure(support, null);
            }
            ThrowModuleLoadException(GetRootString((g*)support), null);
        }
    }

    [SecuritySafeCritical]
    internal static unsafe string GetRootString(g* root)
    {
        // The first 4 bytes of the block hold a GCHandle stored as an int by AllocRoot. It is
        // valid only between AllocRoot and FreeRoot.
        nint handlePtr = new IntPtr(*(int*)root);
        GCHandle handle = (GCHandle)handlePtr;
        return (string)handle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe g* SetRootTarget(g* root, string value)
    {
        nint handlePtr = new IntPtr(*(int*)root);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Target = value;
        return root;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeRoot(g* root)
    {
        // Frees the handle, then zeroes the slot so the block no longer refers to it.
        nint handlePtr = new IntPtr(*(int*)root);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Free();
        *(int*)root = 0;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe g* AllocRoot(g* root)
    {
        // Allocates a normal handle with a null target and stores it as an int; SetRootTarget
        // later fills it with stage messages.
        IntPtr handlePtr = (IntPtr)GCHandle.Alloc(null);
        *(int*)root = (int)handlePtr;
        return root;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe ValueType GetLockHandle()
    {
        // Returns the boxed GCHandle stored in lockHandle, or null when none is set.
        if (lockHandle != null)
        {
            nint handlePtr = new IntPtr(lockHandle);
            return (ValueType)GCHandle.FromIntPtr(handlePtr);
        }
        return null;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void SetLockObject(object value)
    {
        // Clears lockHandle before handing the new object to cs.
        lockHandle = null;
        cs(value);
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasLock()
    {
        int result;
        // The lock counts as present exactly when ct() returns non-null.
        if (ct() != null)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return (byte)result != 0;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void AddLockRef()
    {
        // The first reference creates a fresh lock object and restarts the count, so after n calls
        // with no removal lockRefCount is n.
        if (!HasLock())
        {
            SetLockObject(new object());
            lockRefCount = 0;
        }
        lockRefCount = lockRefCount + 1;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void RemoveLockRef()
    {
        // Each call should pair with an earlier AddLockRef; the call that brings the count to 0
        // invokes cu.
        lockRefCount = lockRefCount - 1;
        if (lockRefCount == 0)
        {
            cu();
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterLock()
    {
        Monitor.Enter(ct());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ExitLock()
    {
        Monitor.Exit(ct());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        // Enters only when a lock exists and returns whether it did. TryExitLock mirrors this, so
        // the pair stays balanced as long as the lock is not created or removed between them.
        bool entered = false;
        if (HasLock())
        {
            EnterLock();
            entered = true;
        }
        return entered;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool exited = false;
        if (HasLock())
        {
            ExitLock();
            exited = true;
        }
        return exited;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool EnsureLock()
    {
        // Adds a reference, creating the lock if needed, and reports whether a lock now exists;
        // ReleaseLock drops that reference.
        AddLockRef();
        return HasLock();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ReleaseLock()
    {
        RemoveLockRef();
    }

    [SecurityCritical]
    internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
    {
        // Appends func to an exit list held as EncodePointer-encoded begin and end pointers plus a
        // capacity in entries, and grows the block when it is full. Returns 0 once func is stored,
        // and -1 for a null func, when no lock exists, or when every allocation fails.
        delegate*<void> added = null;
        if (func == null)
        {
            return -1;
        }
        if (TryEnterLock())
        {
            try
            {
                try
                {
                    delegate*<void>* begin = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
                    delegate*<void>* end = (delegate*<void>*)DecodePointer(*__ponexitend_e);
                    int used = (int)((nint)end - (nint)begin);
                    // The list is full when the used entry count (used bytes divided by 4) reaches
                    // the capacity; with capacity 32 this happens at 32 entries.
                    if (*__pexit_list_size - 1 < (uint)used >> 2)
                    {
                        try
                        {
                            // The block grows by the smaller of its size and 2048 bytes, and the
                            // capacity rises by the smaller of itself and 512 entries. For
                            // example, 32 entries (128 bytes) become 64 (256 bytes), and 600
                            // entries (2400 bytes) become 1112 (4448 bytes).
                            uint bytes = *__pexit_list_size * 4;
                            uint increment;
                            if (bytes >= 2048u)
                            {
                                increment = 2048u;
                            }
                            else
                            {
                                increment = bytes;
                            }
                            IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(bytes + increment)));
                            // end is rebuilt from its byte offset so it stays valid after the
                            // block moves.
                            end = (delegate*<void>*)((nint)grown.ToPointer() + used);
                            begin = (delegate*<void>*)grown.ToPointer();
                            uint count = *__pexit_list_size;
                            uint extra;
                            if (512u >= count)
                            {
                                extra = count;
                            }
                            else
                            {
                                extra = 512u;
                            }
                            *__pexit_list_size = count + extra;
                        }
                        catch (OutOfMemoryException)
                        {
                            // If the large growth fails, try a minimal one of 4 entries (16
                            // bytes), the 4 by which the capacity is raised.
                            IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr(*__pexit_list_size * 4 + 16));
                            // Same relocation, computed as end's offset from the old begin added
                            // to the new block address.
                            end = (delegate*<void>*)((nint)grown.ToPointer() - (nint)begin + (nint)end);
                            begin = (delegate*<void>*)grown.ToPointer();
                            *__pexit_list_size = *__pexit_list_size + 4;
                        }
                    }
                    *end = func;
                    end = end + 1;
                    // added marks success; the empty catch below leaves it null, so the method
                    // reports -1.
                    added = func;
                    *__ponexitbegin_e = (delegate*<void>*)EncodePointer(begin);
                    *__ponexitend_e = (delegate*<void>*)EncodePointer(end);
                }
                catch (OutOfMemoryException)
                {
                }
            }
            finally
            {
                // Releases the monitor even when an exception escapes the append.
                TryExitLock();
            }
        }
        if (added != null)
        {
            return 0;
        }
        return -1;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        // Only when EnsureLock finds a lock does this allocate 128 bytes (room for 32 four-byte
        // entries) and set begin and end to the same encoded pointer, which means an empty list.
        // It returns 1 in that case and 0 otherwise.
        bool expected = true;
        int result = 0;
        if (EnsureLock() == expected)
        {
            IntPtr block = Marshal.AllocHGlobal(128);
            unsafe
            {
                exitListBegin = (delegate*<void>*)EncodePointer(block.ToPointer());
                exitListEnd = exitListBegin;
            }
            exitListSize = 32u;
            result = 1;
        }
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_app_domain()
    {
        // Same setup for the app-domain list, except that it returns 1 even when no lock exists
        // and nothing is allocated.
        bool expected = true;
        if (EnsureLock() == expected)
        {
            IntPtr block = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(block.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetModuleHandle()
    {
        // Handle of the module that defines ThisModule, used by ResolveFunctionPointer to resolve
        // tokens.
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        // The pointer value passed in is treated as a metadata token in this module. It is
        // resolved to a method handle, and that handle's native entry point is returned.
        IntPtr functionPointer;
        RuntimeMethodHandle methodHandle;
        unsafe
        {
            ModuleHandle module = GetModuleHandle();
            methodHandle = module.ResolveMethodHandle((int)(void*)methodToken);
            functionPointer = methodHandle.GetFunctionPointer();
            return (delegate*<void*>)functionPointer.ToPointer();
        }
    }
    #endregion
}
