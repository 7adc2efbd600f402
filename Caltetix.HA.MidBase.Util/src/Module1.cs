/*
 * Holds the module-wide state and helpers that load and unload this module, which combines native
 * and managed code. Fields with fixed addresses record progress for each domain, the exit lists
 * and a shared lock, and P/Invoke declarations reach the C runtime plus the logutil and xmllib
 * native libraries. Initialize counts the module in and runs InitializeModule; if that throws, it
 * calls Cleanup and fails with the message last stored by SetRoot. Teardown goes through
 * DomainUnload or Cleanup, and only the instance that drops moduleCount to zero calls
 * UninitializeAfterLastModule. The lock is reference-counted, so InitLock and ReleaseLock calls
 * must pair up.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
	/// <summary>
	/// Progress markers for each initialization stage. FixedAddressValueType keeps each static at
	/// one fixed address, and the Reset methods below set them back to Unknown.
	/// </summary>
	[FixedAddressValueType]
    internal static Progress.State vtablesState;

	[FixedAddressValueType]
    internal static bool isNativeInitialized;

	[FixedAddressValueType]
    internal static Progress.State nativeState;

	[FixedAddressValueType]
    internal static Progress.State processState;

	/// <summary>
	/// DomainUnload sets this to 1 through Interlocked.Exchange so its body runs once, and
	/// ClearExitCallbackRan opens it again.
	/// </summary>
	[FixedAddressValueType]
    internal static int exitCallbackRan;

	/// <summary>
	/// DomainUnload does nothing while this is zero.
	/// </summary>
	[FixedAddressValueType]
    internal static int appDomainInitialized;

	[FixedAddressValueType]
    internal static Progress.State appDomainState;

	/// <summary>
	/// Capacity of the app-domain exit list, in entries; _initatexit_app_domain sets it to 32.
	/// </summary>
	[FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

	/// <summary>
	/// Start of the app-domain exit list, stored in the form returned by _encode_pointer; a start
	/// equal to the end means the list is empty.
	/// </summary>
	[FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Number of InitLock calls not yet matched by ReleaseLock or ReleaseLockRef; the lock handle
	/// is freed when the count returns to zero.
	/// </summary>
	[FixedAddressValueType]
    internal static int lockRefCount;

	/// <summary>
	/// Raw GCHandle value for the lock object, or null when no lock exists.
	/// </summary>
	[FixedAddressValueType]
    internal static unsafe void* lockHandle;

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _getFiberPtrId();

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_amsg_exit", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _amsg_exit(int errnum);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void __security_init_cookie();

	[DllImport("kernel32", CallingConvention = CallingConvention.Cdecl, EntryPoint = "Sleep", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void Sleep(uint dwMilliseconds);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ThrowModuleLoadException", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowModuleLoadException(string message, Exception innerException);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ThrowModuleLoadException", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowModuleLoadException(string message);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ThrowModuleLoadError", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowModuleLoadError();

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ThrowNestedModuleLoadException", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "RegisterModuleUninitializer", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void RegisterModuleUninitializer(EventHandler handler);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_cexit", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _cexit();

	/// <summary>
	/// _encode_pointer and _decode_pointer are inverses, and the exit list starts are stored
	/// encoded, so a reader must decode them before use.
	/// </summary>
	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_encode_pointer", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _encode_pointer(void* Ptr);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_decode_pointer", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _decode_pointer(void* Value);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_encoded_null", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _encoded_null();

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__FrameUnwindFilter", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, EntryPoint = "memset", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* memset(void* _Dst, int _Val, ulong _Size);

	[DllImport("xmllib", CallingConvention = CallingConvention.Cdecl, EntryPoint = "xmllib_unload_policy", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int xmllib_unload_policy(sbyte* iPolicyName);

	/// <summary>
	/// Releases a handle set up by log_init; LogUtilCLP.Term calls it for logHandle and for
	/// exLogHandle and then sets each to null, so neither is released twice.
	/// </summary>
	[DllImport("logutil", CallingConvention = CallingConvention.Cdecl, EntryPoint = "log_term", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int log_term(void* pLrph);

	/// <summary>
	/// ioAttributeSize is passed as a pointer, so the native call can write a size back into the
	/// caller's variable.
	/// </summary>
	[DllImport("xmllib", CallingConvention = CallingConvention.Cdecl, EntryPoint = "xmllib_get_value", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int xmllib_get_value(sbyte* iSectionName, int iAttributeNameSize, void* ioAttributeName, int* ioAttributeSize);

	/// <summary>
	/// oLrph receives the new handle, which is later passed to log_term.
	/// </summary>
	[DllImport("logutil", CallingConvention = CallingConvention.Cdecl, EntryPoint = "log_init", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int log_init(sbyte* iEventLog, void** oLrph, int iMaxSize, int iOption, sbyte* iAppStr, sbyte* iSubAppStr);

	[DllImport("xmllib", CallingConvention = CallingConvention.Cdecl, EntryPoint = "xmllib_load_policy", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int xmllib_load_policy(sbyte* iPolicyName);

	[DllImport("xmllib", CallingConvention = CallingConvention.Cdecl, EntryPoint = "xmllib_term", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int xmllib_term();

	[DllImport("xmllib", CallingConvention = CallingConvention.Cdecl, EntryPoint = "xmllib_init", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int xmllib_init(sbyte* iPolicyName);

	/// <summary>
	/// __native_dllmain_reason holds uint.MaxValue outside DllMain, so any other value means a
	/// DllMain call is in progress; the two checks below treat 1 as process attach and 0 as process
	/// detach.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsInDllMain()
	{
		return __native_dllmain_reason != uint.MaxValue;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsInProcessAttach()
	{
		return __native_dllmain_reason == 1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsInProcessDetach()
	{
		return __native_dllmain_reason == 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsInVcclrit()
	{
		return __native_vcclrit_reason != uint.MaxValue;
	}

	/// <summary>
	/// Managed code is refused only during process attach or detach in DllMain, and only when no
	/// vcclrit reason is set. For example, reason 2 returns true, while reason 1 with no vcclrit
	/// reason returns false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSafeForManagedCode()
	{
		if (__native_dllmain_reason == uint.MaxValue)
		{
			return true;
		}
		if (__native_vcclrit_reason != uint.MaxValue)
		{
			return true;
		}
		return __native_dllmain_reason != 1 && __native_dllmain_reason != 0;
	}

	internal unsafe static int KeepAliveCookie(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// True when the default domain still needs its managed setup, or when the native part exists,
	/// has not been set up for the default domain, and the native startup state is still
	/// uninitialized.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsInitialization()
	{
		return (IsDefaultDomain() && !defaultDomainInitialized) || (HasNative() && !defaultDomainNativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsUninitialization()
	{
		return needsUninitialization;
	}

	internal static void ClearAppDomainInitialized()
	{
		appDomainInitialized = 0;
	}

	internal static void ClearExitCallbackRan()
	{
		exitCallbackRan = 0;
	}

	internal static void ClearNativeInitialized()
	{
		isNativeInitialized = false;
	}

	internal static void ResetVtablesState()
	{
		vtablesState = Progress.State.Unknown;
	}

	internal static void ResetProcessState()
	{
		processState = Progress.State.Unknown;
	}

	internal static void ResetAppDomainState()
	{
		appDomainState = Progress.State.Unknown;
	}

	internal static void ResetNativeState()
	{
		nativeState = Progress.State.Unknown;
	}

	internal unsafe static void InitializeDefaultAppDomain(LanguageSupport* support)
	{
		// Stores the text that GetRoot reports if loading fails after this point.
		SetRoot((StringRoot*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		SetDefaultDomainInitialized();
	}

	[DebuggerStepThrough]
	internal unsafe static void InitializeUninitializer(LanguageSupport* support)
	{
		SetRoot((StringRoot*)support, "The C++ module failed to load during registration for the unload events.\n");
		// Registers DomainUnload as the handler for the unload events.
		RegisterModuleUninitializer(DomainUnload);
	}

	internal static void AppExit()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs the exit callbacks, then clears the flags that NeedsInitialization checks, so the
	/// default domain can be set up again. _cexit runs and the native startup state is reset only
	/// when startedCRuntime is set.
	/// </summary>
	internal unsafe static int UninitializeDefaultDomain(void* cookie)
	{
		_exit_callback();
		defaultDomainInitialized = false;
		if (startedCRuntime)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			startedCRuntime = false;
		}
		defaultDomainNativeInitialized = false;
		return 0;
	}

	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void DomainUnload(object source, EventArgs arguments)
	{
		// Runs only if the domain was initialized, and Interlocked.Exchange lets only the first
		// caller in until ClearExitCallbackRan resets the flag.
		if (appDomainInitialized != 0 && System.Threading.Interlocked.Exchange(ref exitCallbackRan, 1) == 0)
		{
			// The count is taken before the callbacks run; only the instance that brings it to
			// zero calls UninitializeAfterLastModule.
			bool isLastModule = System.Threading.Interlocked.Decrement(ref moduleCount) == 0;
			_app_exit_callback();
			if (isLastModule)
			{
				UninitializeAfterLastModule();
			}
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void Cleanup(LanguageSupport* support, Exception innerException)
	{
		try
		{
			// Undoes the increment made in Initialize; the last instance to leave calls
			// UninitializeAfterLastModule.
			bool isLastModule = System.Threading.Interlocked.Decrement(ref moduleCount) == 0;
			AppExit();
			if (isLastModule)
			{
				UninitializeAfterLastModule();
			}
		}
		catch (Exception e) 
		{
			// A failure during cleanup is wrapped together with the original load failure, so
			// neither exception is lost.
			ThrowNestedModuleLoadException(innerException, e);
		}
		catch
		{
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void Initialize(LanguageSupport* support)
	{
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetRoot((StringRoot*)support, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			// The increment sits in the finally of an empty try inside a constrained region, so
			// the increment and flag = true cannot be split by an asynchronous abort; flag then
			// tells the handlers whether Cleanup must undo the count.
			try
			{
			}
			finally
			{
				System.Threading.Interlocked.Increment(ref moduleCount);
				flag = true;
			}
			InitializeModule(support);
		}
		catch (Exception ex) 
		{
			// Cleanup runs only if moduleCount was incremented. The load then fails with whatever
			// message SetRoot stored last, and because each stage stores its own text, that
			// message points to the stage that failed.
			if (flag)
			{
				Cleanup(support, ex);
			}
			ThrowModuleLoadException(GetRoot((StringRoot*)support), ex);
		}
		catch
		{
			if (flag)
			{
				Cleanup(support, null);
			}
			ThrowModuleLoadException(GetRoot((StringRoot*)support), null);
		}
	}

	internal unsafe static LanguageSupport* ConstructLanguageSupport(LanguageSupport* support)
	{
		// The same pointer is used as a StringRoot, and AllocRoot keeps a GCHandle in its first 8
		// bytes.
		AllocRoot((StringRoot*)support);
		return support;
	}

	internal unsafe static void DestructLanguageSupport(LanguageSupport* support)
	{
		FreeRoot((StringRoot*)support);
	}

	[DebuggerStepThrough]
	internal unsafe static StringRoot* AllocRoot(StringRoot* root)
	{
		// Stores a GCHandle with no target as a 64-bit value at root; SetRoot later points it at a
		// string, and FreeRoot must be called to release it.
		IntPtr handle = (IntPtr)GCHandle.Alloc(null);
		*(long*)root = (long)handle;
		return root;
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeRoot(StringRoot* root)
	{
		// Rebuilds the GCHandle from the stored 64-bit value, frees it, and zeroes the slot.
		GCHandle handle = (GCHandle)new IntPtr(*(long*)root);
		handle.Free();
		*(long*)root = 0L;
	}

	[DebuggerStepThrough]
	internal unsafe static StringRoot* SetRoot(StringRoot* root, string value)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)root);
		handle.Target = value;
		return root;
	}

	internal unsafe static string GetRoot(StringRoot* root)
	{
		return (string)((GCHandle)new IntPtr(*(long*)root)).Target;
	}

	[DebuggerStepThrough]
	internal unsafe static ValueType GetLockHandle()
	{
		// Returns the lock handle boxed as a GCHandle, or null when none has been allocated.
		if (lockHandle != null)
		{
			return GCHandle.FromIntPtr(new IntPtr(lockHandle));
		}
		return null;
	}

	[DebuggerStepThrough]
	internal unsafe static void SetLockObject(object value)
	{
		lockHandle = null;
		AllocLockHandle(value);
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockInitialized()
	{
		return GetLockObject() != null;
	}

	[DebuggerStepThrough]
	internal unsafe static void InitLock()
	{
		// The first call creates the lock object and resets the count to 0, and every call, the
		// first included, then adds one, so n calls need n releases. For example, two InitLock
		// calls give a count of 2, and the handle is freed on the second ReleaseLock.
		if (!IsLockInitialized())
		{
			object lockObject = new object();
			lockHandle = null;
			AllocLockHandle(lockObject);
			lockRefCount = 0;
		}
		lockRefCount++;
	}

	[DebuggerStepThrough]
	internal static void ReleaseLock()
	{
		lockRefCount--;
		if (lockRefCount == 0)
		{
			FreeLockHandle();
		}
	}

	[DebuggerStepThrough]
	internal static void EnterLock()
	{
		// Needs the lock to exist; TryEnterLock and TryExitLock instead skip the Monitor call and
		// return false when it does not.
		System.Threading.Monitor.Enter(GetLockObject());
	}

	[DebuggerStepThrough]
	internal static void ExitLock()
	{
		System.Threading.Monitor.Exit(GetLockObject());
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterLock()
	{
		bool entered = false;
		if (IsLockInitialized())
		{
			System.Threading.Monitor.Enter(GetLockObject());
			entered = true;
		}
		return entered;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitLock()
	{
		bool exited = false;
		if (IsLockInitialized())
		{
			System.Threading.Monitor.Exit(GetLockObject());
			exited = true;
		}
		return exited;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InitLockAndCheck()
	{
		// Adds a lock reference and reports whether the lock object is now available.
		InitLock();
		return IsLockInitialized();
	}

	[DebuggerStepThrough]
	internal static void ReleaseLockRef()
	{
		lockRefCount--;
		if (lockRefCount == 0)
		{
			FreeLockHandle();
		}
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (InitLockAndCheck())
		{
			// The 256 bytes hold 32 function pointers of 8 bytes each, which matches the size of
			// 32 set below; the end is set equal to the start, so the list starts empty.
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			__onexitbegin_m = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
			__onexitend_m = __onexitbegin_m;
			__exit_list_size_m = 32uL;
			result = 1;
		}
		return result;
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		// Unlike _initatexit_m, this returns 1 even when the lock check fails and no list is
		// allocated.
		if (InitLockAndCheck())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			__onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32uL;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveFunction(delegate*<void*> methodToken)
	{
		// The pointer value is taken as a metadata token, truncated to int and resolved to a
		// method in this module, and that method's native entry point is returned.
		IntPtr functionPointer = GetThisModuleHandle().ResolveMethodHandle((int)(nint)methodToken).GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
