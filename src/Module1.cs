/*
 * Drives the startup and shutdown of a module that mixes managed and native code, and supplies
 * ATL-style helpers that work on native objects through raw pointers. Initialize, Cleanup and
 * OnDomainUnload share one reference count: each initialization adds to it, and Uninitialize runs
 * only when a release brings it to zero. The exitHandled flag makes sure only one unload path does
 * that work. A GCHandle kept inside a native LanguageSupport slot holds the error message for the
 * stage in progress, so a failure can be reported with context. The other methods read and write
 * native memory at fixed byte offsets: string buffers with a 16-byte header before the characters,
 * BSTR and VARIANT copies, handle and registry-key moves, checked memory copies that turn CRT
 * error codes into AtlThrow calls, and the fields of an unmWab block.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using ATL;
using CrtImplementationDetails;
using yvAddressBook_WAB;

internal partial class Module1
{
	/// <summary>
	/// Each static here is marked FixedAddressValueType, which keeps it at one address for the life
	/// of the app domain, so native code can hold a pointer to it. exitHandled is set to 1
	/// atomically by OnDomainUnload, so only the first unload notification does the release work;
	/// ResetExitHandled sets it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int exitHandled;

	[FixedAddressValueType]
	internal static Progress.State vtablesState;

	/// <summary>
	/// Cleared by ResetInitialized; EnsureReady checks readiness through IsInitialized and
	/// SetInitialized rather than reading this field directly.
	/// </summary>
	[FixedAddressValueType]
	internal static bool initialized;

	[FixedAddressValueType]
	internal static Progress.State nativeState;

	/// <summary>
	/// OnDomainUnload does nothing while this is 0, so an unload that comes before initialization
	/// finishes does not release the shared count.
	/// </summary>
	[FixedAddressValueType]
	internal static int moduleInitialized;

	[FixedAddressValueType]
	internal static Progress.State processState;

	[FixedAddressValueType]
	internal static Progress.State appDomainState;

	/// <summary>
	/// Capacity of the app-domain exit list, counted in entries. _initatexit_app_domain sets it to
	/// 32 to match its 128-byte buffer of 4-byte slots.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	[FixedAddressValueType]
	internal static GCHandle moduleHandle;

	/// <summary>
	/// Start and current end of the app-domain exit list. Both point to the start of the new buffer
	/// until entries are added.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// The imports below bind native CRT, kernel32, advapi32, oleaut32 and ATL entry points with
	/// exact calling conventions. Most use PreserveSig and SetLastError, so callers get raw return
	/// codes and can read the Win32 last error.
	/// </summary>
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _getFiberPtrId();

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _amsg_exit(int p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void __security_init_cookie();

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void Sleep(uint p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowModuleLoadException(string p0, Exception p1);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowModuleLoadException(string p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void NotifyModuleFailure();

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowNestedModuleLoadException(Exception p0, Exception p1);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void RegisterModuleUninitializer(EventHandler p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _cexit();

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);

	[DllImport("oleaut32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint SysStringByteLen(ushort* p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	[DllImport("oleaut32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe ushort* SysAllocStringByteLen(sbyte* p0, uint p1);

	[DllImport("oleaut32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int VariantCopy(tagVARIANT* p0, tagVARIANT* p1);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void GetSystemTime(_SYSTEMTIME* p0);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* LocalFree(void* p0);

	[DllImport("advapi32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int RegCloseKey(HKEY__* p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int wcscpy_s(ushort* p0, uint p1, ushort* p2);

	[DllImport("advapi32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int RegOpenKeyExW(HKEY__* p0, ushort* p1, uint p2, uint p3, HKEY__** p4);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* LockResource(void* p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int memcpy_s(void* p0, uint p1, void* p2, uint p3);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* LocalAlloc(uint p0, uint p1);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe HINSTANCE__* LoadLibraryA(sbyte* p0);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int wcstombs_s(uint* p0, sbyte* p1, uint p2, ushort* p3, uint p4);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int strcpy_s(sbyte* p0, uint p1, sbyte* p2);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int lstrlenW(ushort* p0);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, ushort* p4, int p5);

	[DllImport("advapi32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int RegOpenKeyExA(HKEY__* p0, sbyte* p1, uint p2, uint p3, HKEY__** p4);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe ushort* wcsstr(ushort* p0, ushort* p1);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int FileTimeToSystemTime(_FILETIME* p0, _SYSTEMTIME* p1);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint SizeofResource(HINSTANCE__* p0, HRSRC__* p1);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int vswprintf_s(ushort* p0, uint p1, ushort* p2, sbyte* p3);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe HINSTANCE__* LoadLibraryW(ushort* p0);

	[DllImport("advapi32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int RegQueryValueExW(HKEY__* p0, ushort* p1, uint* p2, uint* p3, byte* p4, uint* p5);

	[DllImport("oleaut32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int SystemTimeToVariantTime(_SYSTEMTIME* p0, double* p1);

	[DllImport("advapi32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int RegQueryValueExA(HKEY__* p0, sbyte* p1, uint* p2, uint* p3, byte* p4, uint* p5);

	[DllImport("oleaut32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int VariantTimeToSystemTime(double p0, _SYSTEMTIME* p1);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int InterlockedDecrement(int* p0);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int SystemTimeToFileTime(_SYSTEMTIME* p0, _FILETIME* p1);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int InterlockedIncrement(int* p0);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* LoadResource(HINSTANCE__* p0, HRSRC__* p1);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int FreeLibrary(HINSTANCE__* p0);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe HRSRC__* FindResourceW(HINSTANCE__* p0, ushort* p1, ushort* p2);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint wcstoul(ushort* p0, ushort** p1, int p2);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe HRSRC__* FindResourceExW(HINSTANCE__* p0, ushort* p1, ushort* p2, ushort p3);

	[DllImport("atl.dll", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe HINSTANCE__* GetResourceInstance(CAtlBaseModule* p0, int p1);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int _vscwprintf(ushort* p0, sbyte* p1);

	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int memmove_s(void* p0, uint p1, void* p2, uint p3);

	[DllImport("libc", CallingConvention = CallingConvention.Cdecl, EntryPoint = "malloc", SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* @new(uint p0);

	[DllImport("libc", CallingConvention = CallingConvention.Cdecl, EntryPoint = "free", SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void delete(void* p0);

	[DllImport("oleaut32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe ushort* SysAllocStringLen(ushort* p0, uint p1);

	/// <summary>
	/// __native_dllmain_reason holds uint.MaxValue when no DllMain call is in progress, so any
	/// other value means the loader is running DllMain.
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
	/// Managed code can run when no DllMain call is active, or when the vcclrit reason is set.
	/// Otherwise it can run only if the DllMain reason is neither 1 (process attach) nor 0 (process
	/// detach). For example, reason 2 gives true and reason 1 gives false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSafeForManagedCode()
	{
		int num;
		if (__native_dllmain_reason == uint.MaxValue)
		{
			num = 0;
		}
		else
		{
			num = 1;
		}
		// No DllMain call is active, so nothing in the loader can block managed code.
		if ((byte)num == 0)
		{
			return true;
		}
		int num2;
		if (__native_vcclrit_reason == uint.MaxValue)
		{
			num2 = 0;
		}
		else
		{
			num2 = 1;
		}
		if ((byte)num2 != 0)
		{
			return true;
		}
		int num3;
		// Both conditions are false only for a reason other than 1 or 0. That is the only case in
		// which a DllMain call still counts as safe.
		if ((byte)((__native_dllmain_reason == 1) ? 1u : 0u) == 0 && (byte)((__native_dllmain_reason == 0) ? 1u : 0u) == 0)
		{
			num3 = 1;
		}
		else
		{
			num3 = 0;
		}
		return (byte)num3 != 0;
	}

	/// <summary>
	/// Matches the callback shape, with a void cookie and an int result. It does no native work and
	/// returns 0.
	/// </summary>
	internal unsafe static int KeepAliveCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// Initialization is needed if the default domain is not yet set up. It is also needed if the
	/// module has native code that is not yet initialized and the native startup state is still
	/// uninitialized.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsInitialization()
	{
		return (Module1.IsDefaultDomain() && !defaultDomainInitialized) || (Module1.HasNativeCode() && !nativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsUninitialization()
	{
		return Module1.needsUninitialization;
	}

	internal static void ResetModuleInitialized()
	{
		Module1.moduleInitialized = 0;
	}

	internal static void ResetExitHandled()
	{
		Module1.exitHandled = 0;
	}

	internal static void ResetInitialized()
	{
		Module1.initialized = false;
	}

	internal static void ResetProcessState()
	{
		Module1.processState = Progress.State.Uninitialized;
	}

	internal static void ResetNativeState()
	{
		Module1.nativeState = Progress.State.Uninitialized;
	}

	internal static void ResetAppDomainState()
	{
		Module1.appDomainState = Progress.State.Uninitialized;
	}

	internal static void ResetVtablesState()
	{
		Module1.vtablesState = Progress.State.Uninitialized;
	}

	/// <summary>
	/// Each setup stage first writes its own message into the GCHandle slot of h. If a later step
	/// throws, Initialize reads the slot back and reports the stage that was running.
	/// </summary>
	internal unsafe static void InitializeDefaultAppDomain(LanguageSupport* h)
	{
		Module1.SetHandleTarget((GCHandle*)h, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		Module1.InitializeDefaultDomain();
	}

	/// <summary>
	/// Registers OnDomainUnload through the native registration call, which is what later runs the
	/// release in that method.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void RegisterUnloadHandler(LanguageSupport* h)
	{
		Module1.SetHandleTarget((GCHandle*)h, "The C++ module failed to load during registration for the unload events.\n");
		Module1.RegisterModuleUninitializer(new EventHandler(Module1.OnDomainUnload));
	}

	internal static void RunAppExitCallbacks()
	{
		Module1._app_exit_callback();
	}

	/// <summary>
	/// Runs the managed exit callbacks before shutting down the CRT, so those callbacks can still
	/// use it. Afterwards the domain and native flags are cleared, so NeedsInitialization reports
	/// true again.
	/// </summary>
	internal unsafe static int UninitializeDefaultDomain(void* cookie)
	{
		Module1._exit_callback();
		Module1.defaultDomainInitialized = false;
		// _cexit runs only if the CRT was started. The native startup state is then reset and
		// crtStarted is cleared, so a second call does not run _cexit again.
		if (Module1.crtStarted)
		{
			Module1._cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			Module1.crtStarted = false;
		}
		Module1.nativeInitialized = false;
		return 0;
	}

	/// <summary>
	/// Prepared ahead of time and given a reliability contract, so it can run during domain unload
	/// without needing to compile.
	/// </summary>
	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void OnDomainUnload(object source, EventArgs arguments)
	{
		// The atomic exchange sets exitHandled to 1 and returns its old value. Only the first call
		// that sees 0 goes on, even if several unload notifications arrive together.
		if (Module1.moduleInitialized != 0 && Interlocked.Exchange(ref Module1.exitHandled, 1) == 0)
		{
			// Release bookkeeping, identical to Cleanup. The app exit callbacks run every time
			// this block is entered, but Uninitialize runs only when the decrement takes
			// initializedCount from 1 to 0.
			bool lastRelease = Interlocked.Decrement(ref Module1.initializedCount) == 0;
			Module1._app_exit_callback();
			if (lastRelease)
			{
				Module1.Uninitialize();
			}
		}
	}

	/// <summary>
	/// Undoes one Initialize after a failure. It decrements the shared count, runs the exit
	/// callbacks, and uninitializes on the last release. Any exception raised here is combined with
	/// the original one, so neither is lost.
	/// </summary>
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void Cleanup(LanguageSupport* h, Exception innerException)
	{
		try
		{
			bool lastRelease = Interlocked.Decrement(ref Module1.initializedCount) == 0;
			Module1.RunAppExitCallbacks();
			if (lastRelease)
			{
				Module1.Uninitialize();
			}
		}
		catch (Exception ex)
		{
			// Reports both the original load failure and this cleanup failure together. The bare
			// catch below does the same for throws that are not Exception objects, passing null.
			Module1.ThrowNestedModuleLoadException(innerException, ex);
		}
		catch
		{
			Module1.ThrowNestedModuleLoadException(innerException, null);
		}
	}

	/// <summary>
	/// Counts this module as initialized, then runs InitializeModule. If anything throws, the count
	/// is rolled back through Cleanup and a module-load exception is thrown that carries the
	/// message for the stage that failed.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void Initialize(LanguageSupport* h)
	{
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// Sets the default failure message; later stages inside InitializeModule may replace
			// it with a more specific one.
			Module1.SetHandleTarget((GCHandle*)h, "The C++ module failed to load.\n");
			// The increment sits in the finally block of an empty try inside a constrained region,
			// so the increment and the setting of flag happen together. The catch blocks then call
			// Cleanup only when there really is a count to give back.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref Module1.initializedCount);
				flag = true;
			}
			// Everything from here on can fail after the count was raised; that is the case flag
			// marks for Cleanup.
			Module1.InitializeModule(h);
		}
		catch (Exception ex)
		{
			if (flag)
			{
				Module1.Cleanup(h, ex);
			}
			// GetHandleTarget returns whichever message the last stage wrote into the slot of h,
			// and ThrowModuleLoadException pairs it with the caught exception.
			Module1.ThrowModuleLoadException(Module1.GetHandleTarget((GCHandle*)h), ex);
		}
		catch
		{
			if (flag)
			{
				Module1.Cleanup(h, null);
			}
			Module1.ThrowModuleLoadException(Module1.GetHandleTarget((GCHandle*)h), null);
		}
	}

	internal unsafe static LanguageSupport* CreateLanguageSupport(LanguageSupport* h)
	{
		Module1.AllocHandle((GCHandle*)h);
		return h;
	}

	internal unsafe static void DestroyLanguageSupport(LanguageSupport* h)
	{
		Module1.FreeHandle((GCHandle*)h);
	}

	/// <summary>
	/// Allocates a GCHandle with no target and stores its value as a 32-bit integer in the first
	/// slot of the native struct. SetHandleTarget, GetHandleTarget and FreeHandle all rebuild the
	/// handle from that slot.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static GCHandle* AllocHandle(GCHandle* h)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)h = (int)intPtr;
		return h;
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeHandle(GCHandle* h)
	{
		// Rebuilds the handle from the stored integer, frees it, and zeroes the slot so the native
		// struct no longer refers to a freed handle.
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)h);
		gCHandle.Free();
		*(int*)h = 0;
	}

	/// <summary>
	/// Replaces the handle's target with the given string. The handle must have come from
	/// AllocHandle and must not have been freed.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static GCHandle* SetHandleTarget(GCHandle* h, string value)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)h);
		gCHandle.Target = value;
		return h;
	}

	/// <summary>
	/// The cast assumes the target is a string or null, as SetHandleTarget stores it.
	/// </summary>
	internal unsafe static string GetHandleTarget(GCHandle* h)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)h);
		return (string)gCHandle.Target;
	}

	/// <summary>
	/// Registers ProcessExitCallback on the app-domain exit list.
	/// </summary>
	internal unsafe static void RegisterAppDomainExit()
	{
		_atexit_m_appdomain((delegate*<void>)(&Module1.ProcessExitCallback));
	}

	/// <summary>
	/// Marks the module initialized on first use, then returns the flag as IsInitialized reports
	/// it, so callers can tell whether the marking took effect.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EnsureReady()
	{
		if (!Module1.IsInitialized())
		{
			Module1.SetInitialized();
		}
		return Module1.IsInitialized();
	}

	/// <summary>
	/// Creates the module exit list: 128 bytes of unmanaged memory, holding 32 function-pointer
	/// slots of 4 bytes each. The end pointer starts equal to the start pointer, meaning an empty
	/// list. It returns 1 only when EnsureReady succeeds and 0 otherwise.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (Module1.EnsureReady())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			Module1.__onexitbegin_m = (delegate*<void>*)(void*)intPtr;
			Module1.__onexitend_m = Module1.__onexitbegin_m;
			Module1.__exit_list_size = 32u;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Same layout as _initatexit_m, but for the app-domain list. It returns 1 even when
	/// EnsureReady fails and no list is created.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		if (Module1.EnsureReady())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			Module1.__onexitbegin_app_domain = (delegate*<void>*)(void*)intPtr;
			Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
			Module1.__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	/// <summary>
	/// Zeroes the handle slot first, so SetValueHandle starts from an empty slot rather than
	/// leftover memory.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void InitValueHandle(GCHandle* h, object value)
	{
		*(int*)h = 0;
		Module1.SetValueHandle(h, value);
	}

	/// <summary>
	/// A zero slot means no handle and gives null; otherwise the stored integer is turned back into
	/// a GCHandle, returned boxed as a ValueType.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static ValueType GetValueHandle(GCHandle* h)
	{
		uint num = (uint)(*(int*)h);
		if (num != 0)
		{
			IntPtr intPtr = new IntPtr(num);
			return GCHandle.FromIntPtr(intPtr);
		}
		return null;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// Treats the pointer value as a metadata method token, resolves it against this module, and
	/// returns the native entry point of that method.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
	{
		IntPtr functionPointer = Module1.GetModuleHandle().ResolveMethodHandle((int)(void*)methodToken).GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}

	/// <summary>
	/// The exception object's first 32-bit field holds the HRESULT.
	/// </summary>
	internal unsafe static CAtlException* InitAtlException(CAtlException* h, int hr)
	{
		*(int*)h = hr;
		return h;
	}

	internal unsafe static int TermCriticalSection(CComCriticalSection* h)
	{
		Module1.DeleteCriticalSection((_RTL_CRITICAL_SECTION*)h);
		return 0;
	}

	/// <summary>
	/// Copies a BSTR by its byte length, which keeps embedded zero characters and any odd trailing
	/// byte. A null source gives a null copy. A non-null source whose copy cannot be allocated
	/// raises AtlThrow, after the destination has already been set to null.
	/// </summary>
	[SpecialName]
	internal unsafe static CComBSTR* CopyBstr(CComBSTR* h, CComBSTR* src)
	{
		ushort* ptr;
		uint num = (uint)(*(int*)src);
		if (num == 0)
		{
			ptr = null;
		}
		else
		{
			ptr = Module1.SysAllocStringByteLen((sbyte*)(*(int*)src), Module1.SysStringByteLen((ushort*)num));
		}
		*(int*)h = (int)ptr;
		if (*(int*)src != 0 && ptr == null)
		{
			Module1.AtlThrow(-2147024882);
		}
		return h;
	}

	/// <summary>
	/// Same copy as CopyBstr, but it returns the new BSTR instead of storing it, and gives null
	/// both for a null source and for a failed allocation.
	/// </summary>
	internal unsafe static ushort* CopyBstrValue(CComBSTR* h)
	{
		uint num = (uint)(*(int*)h);
		if (num == 0)
		{
			return null;
		}
		return Module1.SysAllocStringByteLen((sbyte*)(*(int*)h), Module1.SysStringByteLen((ushort*)num));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsBstrNull(CComBSTR* h)
	{
		return *(int*)h == 0;
	}

	/// <summary>
	/// The destination's type field (its first 16 bits) is set to 0 first, so VariantCopy sees an
	/// empty destination and does not clear stale contents. On failure the destination becomes type
	/// 10 with the failure code stored at offset 8, and AtlThrow is raised.
	/// </summary>
	[SpecialName]
	internal unsafe static CComVariant* CopyVariant(CComVariant* h, CComVariant* varSrc)
	{
		*(short*)h = 0;
		int num = Module1.VariantCopy((tagVARIANT*)h, (tagVARIANT*)varSrc);
		if (num < 0)
		{
			*(short*)h = 10;
			*(int*)((nint)h + 8) = num;
			Module1.AtlThrow(num);
		}
		return h;
	}

	/// <summary>
	/// Returns the raw VariantCopy result without throwing and without first emptying the
	/// destination.
	/// </summary>
	internal unsafe static int CopyVariantFrom(CComVariant* h, tagVARIANT* pSrc)
	{
		return Module1.VariantCopy((tagVARIANT*)h, pSrc);
	}

	/// <summary>
	/// Like CopyVariant, but the destination is not emptied first; it must already hold a valid
	/// variant.
	/// </summary>
	internal unsafe static void InternalCopyVariant(CComVariant* h, tagVARIANT* pSrc)
	{
		int num = Module1.VariantCopy((tagVARIANT*)h, pSrc);
		if (num < 0)
		{
			*(short*)h = 10;
			*(int*)((nint)h + 8) = num;
			Module1.AtlThrow(num);
		}
	}

	/// <summary>
	/// Moves ownership of a handle: the source slot is read, then zeroed, and its value is written
	/// into s. Afterwards only s owns the handle.
	/// </summary>
	[SpecialName]
	internal unsafe static CHandle* MoveHandle(CHandle* s, CHandle* h)
	{
		void* ptr = (void*)(*(int*)h);
		*(int*)h = 0;
		*(int*)s = (int)ptr;
		return s;
	}

	internal unsafe static void AttachHandle(CHandle* s, void* h)
	{
		*(int*)s = (int)h;
	}

	/// <summary>
	/// Hands the stored handle back to the caller and zeroes the slot, so the CHandle no longer
	/// owns it.
	/// </summary>
	internal unsafe static void* DetachHandle(CHandle* h)
	{
		int num = *(int*)h;
		*(int*)h = 0;
		return (void*)num;
	}

	internal unsafe static CAtlReleaseManagedClassFactories* InitReleaseFactories(CAtlReleaseManagedClassFactories* h)
	{
		return h;
	}

	/// <summary>
	/// Puts ReleaseFactoriesExit on the module exit list built by _initatexit_m.
	/// </summary>
	internal unsafe static void RegisterReleaseFactories()
	{
		Module1._atexit_m((delegate*<void>)(&Module1.ReleaseFactoriesExit));
	}

	/// <summary>
	/// Same ownership move as MoveHandle, for a registry key: key is zeroed and h takes its value.
	/// </summary>
	[SpecialName]
	internal unsafe static CRegKey* MoveRegKey(CRegKey* h, CRegKey* key)
	{
		HKEY__* ptr = (HKEY__*)(*(int*)key);
		*(int*)key = 0;
		*(int*)h = (int)ptr;
		return h;
	}

	internal unsafe static HKEY__* DetachRegKey(CRegKey* h)
	{
		int num = *(int*)h;
		*(int*)h = 0;
		return (HKEY__*)num;
	}

	internal unsafe static void AttachRegKey(CRegKey* h, HKEY__* hKey)
	{
		*(int*)h = (int)hKey;
	}

	internal static void EmptyInit()
	{
	}

	/// <summary>
	/// Sizes are given in UTF-16 units and doubled into bytes, so copying 10 characters into a
	/// 16-character buffer passes 20 and 32 to memcpy_s.
	/// </summary>
	internal unsafe static int wmemcpy_s(ushort* _S1, uint _N1, ushort* _S2, uint _N)
	{
		return Module1.memcpy_s(_S1, _N1 << 1, _S2, _N << 1);
	}

	/// <summary>
	/// Only 0 and 80 are returned to the caller. Every other CRT code raises AtlThrow: 12 first, 22
	/// and 34 with one shared code, and any unlisted value with a general failure code.
	/// </summary>
	internal static int CheckCrtError(int nError)
	{
		switch (nError)
		{
		case 0:
		case 80:
			return nError;
		case 12:
			Module1.AtlThrow(-2147024882);
			Module1.AtlThrow(-2147024809);
			return nError;
		case 22:
		case 34:
			Module1.AtlThrow(-2147024809);
			return nError;
		default:
			Module1.AtlThrow(-2147467259);
			return 0;
		}
	}

	/// <summary>
	/// Same error mapping as CheckCrtError, but with nothing to return. A break from a case reaches
	/// the final AtlThrow, and only 0 or 80 return normally.
	/// </summary>
	internal unsafe static void CheckedMemcpy(void* _S1, uint _S1max, void* _S2, uint _N)
	{
		switch (Module1.memcpy_s(_S1, _S1max, _S2, _N))
		{
		case 0:
		case 80:
			return;
		case 12:
			Module1.AtlThrow(-2147024882);
			Module1.AtlThrow(-2147024809);
			break;
		case 22:
		case 34:
			Module1.AtlThrow(-2147024809);
			break;
		}
		Module1.AtlThrow(-2147467259);
	}

	/// <summary>
	/// Wide-character form of CheckedMemcpy: both counts are doubled into bytes, so 5 characters
	/// become 10 bytes.
	/// </summary>
	internal unsafe static void CheckedWmemcpy(ushort* _S1, uint _N1, ushort* _S2, uint _N)
	{
		switch (Module1.memcpy_s(_S1, _N1 << 1, _S2, _N << 1))
		{
		case 0:
		case 80:
			return;
		case 12:
			Module1.AtlThrow(-2147024882);
			Module1.AtlThrow(-2147024809);
			break;
		case 22:
		case 34:
			Module1.AtlThrow(-2147024809);
			break;
		}
		Module1.AtlThrow(-2147467259);
	}

	/// <summary>
	/// Same checks as CheckedMemcpy, but with memmove_s, so the source and destination may overlap.
	/// </summary>
	internal unsafe static void CheckedMemmove(void* _S1, uint _S1max, void* _S2, uint _N)
	{
		switch (Module1.memmove_s(_S1, _S1max, _S2, _N))
		{
		case 0:
		case 80:
			return;
		case 12:
			Module1.AtlThrow(-2147024882);
			Module1.AtlThrow(-2147024809);
			break;
		case 22:
		case 34:
			Module1.AtlThrow(-2147024809);
			break;
		}
		Module1.AtlThrow(-2147467259);
	}

	/// <summary>
	/// String resources are looked up by block: (id &gt;&gt; 4) + 1 gives the block, so ids 0 to 15
	/// map to block 1, and id 37 maps to block 3. The id itself is passed on so
	/// GetStringResourceImage can pick the entry within the block.
	/// </summary>
	internal unsafe static ATLSTRINGRESOURCEIMAGE* FindStringResourceImage(HINSTANCE__* hInstance, uint id)
	{
		HRSRC__* ptr = Module1.FindResourceW(hInstance, (ushort*)(ushort)((id >> 4) + 1u), (ushort*)6);
		if (ptr == null)
		{
			return null;
		}
		return Module1.GetStringResourceImage(hInstance, ptr, id);
	}

	/// <summary>
	/// Same block calculation as the other overload, but the search is limited to one language
	/// through FindResourceExW, which takes its type and name arguments in the opposite order.
	/// </summary>
	internal unsafe static ATLSTRINGRESOURCEIMAGE* FindStringResourceImage(HINSTANCE__* hInstance, uint id, ushort wLanguage)
	{
		HRSRC__* ptr = Module1.FindResourceExW(hInstance, (ushort*)6, (ushort*)(ushort)((id >> 4) + 1u), wLanguage);
		if (ptr == null)
		{
			return null;
		}
		return Module1.GetStringResourceImage(hInstance, ptr, id);
	}

	internal unsafe static void RegisterStringManagerExit()
	{
		Module1._atexit_m((delegate*<void>)(&Module1.StringManagerExit));
	}

	/// <summary>
	/// Characters start right after the 16-byte header. GetData and Attach use the same 16-byte
	/// offset to convert between the header and the character pointer.
	/// </summary>
	internal unsafe static void* GetStringData(CStringData* h)
	{
		return (void*)((nint)h + 16);
	}

	/// <summary>
	/// The field at offset 12 is the reference count, changed with an interlocked increment because
	/// several strings may share one buffer.
	/// </summary>
	internal unsafe static void AddRefStringData(CStringData* h)
	{
		Module1.InterlockedIncrement((int*)((nint)h + 12));
	}

	/// <summary>
	/// A negative reference count marks a locked buffer; a count above 1 means the buffer is
	/// shared, as the next method checks.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsStringDataLocked(CStringData* h)
	{
		return *(int*)((nint)h + 12) < 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsStringDataShared(CStringData* h)
	{
		return *(int*)((nint)h + 12) > 1;
	}

	internal unsafe static ushort* FindString(ushort* pszBlock, ushort* pszMatch)
	{
		return Module1.wcsstr(pszBlock, pszMatch);
	}

	internal unsafe static ushort* FindStringW(ushort* pszBlock, ushort* pszMatch)
	{
		return Module1.wcsstr(pszBlock, pszMatch);
	}

	internal unsafe static int GetFormattedLength(ushort* pszFormat, sbyte* args)
	{
		return Module1._vscwprintf(pszFormat, args);
	}

	internal unsafe static int FormatString(ushort* pszBuffer, uint nLength, ushort* pszFormat, sbyte* args)
	{
		return Module1.vswprintf_s(pszBuffer, nLength, pszFormat, args);
	}

	/// <summary>
	/// Walks 16-bit units up to the first zero, then halves the byte distance. For "abc", the
	/// pointer moves 6 bytes, giving 3. An empty string gives 0; a null pointer is not handled
	/// here.
	/// </summary>
	internal unsafe static int GetStringLength(ushort* pszSrc)
	{
		ushort* ptr = pszSrc;
		if (*(short*)pszSrc != 0)
		{
			do
			{
				ptr = (ushort*)((nint)ptr + 2);
			}
			while (*(short*)ptr != 0);
		}
		return (int)((long)((nint)ptr - (nint)pszSrc) >> 1);
	}

	/// <summary>
	/// The given length is returned as is, and the buffer is not read.
	/// </summary>
	internal unsafe static int GetStringLength(ushort* pszSrc, int nLength)
	{
		return nLength;
	}

	/// <summary>
	/// A source length of -1 means the string is measured here, counting the terminating zero, so
	/// "ab" copies 3 characters (6 bytes). The byte sizes then go through the same CRT error
	/// mapping as CheckedMemcpy.
	/// </summary>
	internal unsafe static void CopyChars(ushort* pszDest, int nDestLength, ushort* pszSrc, int nSrcLength)
	{
		if (nSrcLength == -1)
		{
			ushort* ptr = pszSrc;
			if (*(short*)pszSrc != 0)
			{
				do
				{
					ptr = (ushort*)((nint)ptr + 2);
				}
				while (*(short*)ptr != 0);
			}
			nSrcLength = (int)(((long)((nint)ptr - (nint)pszSrc) >> 1) + 1);
		}
		switch (Module1.memcpy_s(pszDest, (uint)(nDestLength << 1), pszSrc, (uint)(nSrcLength << 1)))
		{
		case 0:
		case 80:
			return;
		case 12:
			Module1.AtlThrow(-2147024882);
			Module1.AtlThrow(-2147024809);
			break;
		case 22:
		case 34:
			Module1.AtlThrow(-2147024809);
			break;
		}
		Module1.AtlThrow(-2147467259);
	}

	/// <summary>
	/// Unlike GetStringLength, a null pointer gives 0 instead of being read.
	/// </summary>
	internal unsafe static int SafeStringLength(ushort* psz)
	{
		if (psz != null)
		{
			ushort* ptr = psz;
			if (*(short*)psz != 0)
			{
				do
				{
					ptr = (ushort*)((nint)ptr + 2);
				}
				while (*(short*)ptr != 0);
			}
			return (int)((long)((nint)ptr - (nint)psz) >> 1);
		}
		return 0;
	}

	/// <summary>
	/// Looks up a property tag in the list kept in the unmWab block and returns its index, adding
	/// it at the end if it is missing. For example, with tags A and B stored, asking for B returns
	/// 1, and asking for C stores C in slot 2, raises the count to 3, and returns 2.
	/// </summary>
	internal unsafe static int GetOrAddPropTagIndex(unmWab* h, uint AbPropTag)
	{
		// The tag count is kept at offset 456, and the tags themselves start at offset 8, one
		// 32-bit value each.
		int num = *(int*)((nint)h + 456);
		int num2;
		int result;
		if (0 < num)
		{
			unmWab* ptr = (unmWab*)((nint)h + 8);
			int num3 = 0;
			do
			{
				// A match returns the current slot index at once. The index is never negative
				// here, so the break below is not reached.
				if (*(int*)ptr == (int)AbPropTag)
				{
					num2 = num3;
					if (num3 >= 0)
					{
						result = num2;
						return result;
					}
					break;
				}
				num3++;
				ptr = (unmWab*)((nint)ptr + 4);
			}
			while (num3 < *(int*)((nint)h + 456));
		}
		// Not found: the count is increased, and the tag is written at offset 4 + 4 × newCount,
		// which is slot oldCount of the array at offset 8. The new count is also copied to offset
		// 4.
		int num4 = num + 1;
		*(int*)((nint)h + 456) = num4;
		*(int*)((long)num4 * 4L + (nint)h + 4) = (int)AbPropTag;
		num = *(int*)((nint)h + 456);
		*(int*)((nint)h + 4) = num;
		// The count minus one is the slot that was just filled.
		result = num - 1;
		return result;
	}

	internal unsafe static int GetPropTagCount(unmWab* h)
	{
		return *(int*)((nint)h + 456);
	}

	internal unsafe static void GetText(unmWab* h, ushort* pVal)
	{
	}

	/// <summary>
	/// A null value is stored as an empty string. Changing the text stored at the start of the
	/// block reopens the address book through OpenWab, so every call to SetText triggers a reopen.
	/// </summary>
	internal unsafe static void SetText(unmWab* h, ushort* newVal)
	{
		ushort* ptr;
		int nLength;
		if (newVal == null)
		{
			nLength = 0;
		}
		else
		{
			ptr = newVal;
			if (*(short*)newVal != 0)
			{
				do
				{
					ptr = (ushort*)((nint)ptr + 2);
				}
				while (*(short*)ptr != 0);
			}
			nLength = (int)((long)((nint)ptr - (nint)newVal) >> 1);
		}
		Module1.SetString((CSimpleStringT*)h, newVal, nLength);
		Module1.OpenWab(h);
	}

	/// <summary>
	/// Reads the one-byte flag at offset 460 and the 32-bit result at offset 452; nothing in these
	/// methods writes them.
	/// </summary>
	internal unsafe static void GetFlag(unmWab* h, byte* pVal)
	{
		*pVal = *(byte*)((nint)h + 460);
	}

	internal unsafe static void GetResult(unmWab* h, int* pVal)
	{
		*pVal = *(int*)((nint)h + 452);
	}

	/// <summary>
	/// The end date is a SYSTEMTIME at offset 436, converted to an OLE date double; the start date
	/// at offset 420 works the same way.
	/// </summary>
	internal unsafe static void GetDateTo(unmWab* h, double* pVal)
	{
		Module1.SystemTimeToVariantTime((_SYSTEMTIME*)((nint)h + 436), pVal);
	}

	/// <summary>
	/// A value of 0.0 does not convert. Instead it zeroes the day field six bytes into the stored
	/// SYSTEMTIME, leaving the other fields as they were.
	/// </summary>
	internal unsafe static void SetDateTo(unmWab* h, double newVal)
	{
		if (newVal == 0.0)
		{
			*(short*)((nint)h + 442) = 0;
		}
		else
		{
			Module1.VariantTimeToSystemTime(newVal, (_SYSTEMTIME*)((nint)h + 436));
		}
	}

	internal unsafe static void GetDateFrom(unmWab* h, double* pVal)
	{
		Module1.SystemTimeToVariantTime((_SYSTEMTIME*)((nint)h + 420), pVal);
	}

	/// <summary>
	/// Same rule as SetDateTo: 0.0 zeroes the day field at offset 426 instead of converting.
	/// </summary>
	internal unsafe static void SetDateFrom(unmWab* h, double newVal)
	{
		if (newVal == 0.0)
		{
			*(short*)((nint)h + 426) = 0;
		}
		else
		{
			Module1.VariantTimeToSystemTime(newVal, (_SYSTEMTIME*)((nint)h + 420));
		}
	}

	/// <summary>
	/// Options and mode are plain 32-bit fields at offsets 416 and 412, read and written with no
	/// checks.
	/// </summary>
	internal unsafe static void GetOptions(unmWab* h, int* pVal)
	{
		*pVal = *(int*)((nint)h + 416);
	}

	internal unsafe static void SetOptions(unmWab* h, int newVal)
	{
		*(int*)((nint)h + 416) = newVal;
	}

	internal unsafe static void GetMode(unmWab* h, int* pVal)
	{
		*pVal = *(int*)((nint)h + 412);
	}

	internal unsafe static void SetMode(unmWab* h, int newVal)
	{
		*(int*)((nint)h + 412) = newVal;
	}

	/// <summary>
	/// Both overloads delegate to the simple-string routines and return h, so assignments can be
	/// chained.
	/// </summary>
	internal unsafe static CStringT* AssignString(CStringT* h, CStringT* strSrc)
	{
		Module1.AssignString((CSimpleStringT*)h, (CSimpleStringT*)strSrc);
		return h;
	}

	/// <summary>
	/// A null source assigns an empty string; otherwise the length is measured up to the first zero
	/// character.
	/// </summary>
	internal unsafe static CStringT* AssignString(CStringT* h, ushort* pszSrc)
	{
		ushort* ptr;
		int nLength;
		if (pszSrc == null)
		{
			nLength = 0;
		}
		else
		{
			ptr = pszSrc;
			if (*(short*)pszSrc != 0)
			{
				do
				{
					ptr = (ushort*)((nint)ptr + 2);
				}
				while (*(short*)ptr != 0);
			}
			nLength = (int)((long)((nint)ptr - (nint)pszSrc) >> 1);
		}
		Module1.SetString((CSimpleStringT*)h, pszSrc, nLength);
		return h;
	}

	/// <summary>
	/// Measures the source the same way as AssignString; a null source appends nothing.
	/// </summary>
	internal unsafe static CStringT* AppendString(CStringT* h, ushort* pszSrc)
	{
		ushort* ptr;
		int nLength;
		if (pszSrc == null)
		{
			nLength = 0;
		}
		else
		{
			ptr = pszSrc;
			if (*(short*)pszSrc != 0)
			{
				do
				{
					ptr = (ushort*)((nint)ptr + 2);
				}
				while (*(short*)ptr != 0);
			}
			nLength = (int)((long)((nint)ptr - (nint)pszSrc) >> 1);
		}
		Module1.Append((CSimpleStringT*)h, pszSrc, nLength);
		return h;
	}

	internal unsafe static ushort* GetStringPointer(CSimpleStringT* h)
	{
		return (ushort*)(*(int*)h);
	}

	/// <summary>
	/// The source holds a pointer to its characters, so subtracting 16 reaches its header.
	/// CloneData returns the header the new string will use, and h is pointed 16 bytes past it.
	/// </summary>
	[SpecialName]
	internal unsafe static CStringT* ConstructString(CStringT* h, CStringT* strSrc)
	{
		CStringData* ptr = Module1.CloneData((CStringData*)(*(int*)strSrc - 16));
		*(int*)h = (int)((nint)ptr + 16);
		return h;
	}

	internal unsafe static CStringT* ConstructString(CStringT* h, ushort* pch, int nLength, IAtlStringMgr* pStringMgr)
	{
		Module1.ConstructString((CSimpleStringT*)h, pch, nLength, pStringMgr);
		return h;
	}

	/// <summary>
	/// A non-null pointer with its upper 16 bits all zero counts as a resource id, not as text. For
	/// example, 0x0065 loads string 101. The method returns true in that case even if no module
	/// holds the string, and false for real pointers and null.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CheckImplicitLoad(CStringT* h, void* pv)
	{
		bool result = false;
		if (pv != null && ((nint)pv & -65536) == 0)
		{
			uint nID = (ushort)(nint)pv;
			HINSTANCE__* ptr = Module1.FindResourceInstance(nID, 0);
			if (ptr != null)
			{
				Module1.LoadStringResource(h, ptr, nID);
			}
			result = true;
		}
		return result;
	}

	internal unsafe static CSimpleStringT* AssignChars(CSimpleStringT* h, ushort* pszSrc)
	{
		ushort* ptr;
		int nLength;
		if (pszSrc == null)
		{
			nLength = 0;
		}
		else
		{
			ptr = pszSrc;
			if (*(short*)pszSrc != 0)
			{
				do
				{
					ptr = (ushort*)((nint)ptr + 2);
				}
				while (*(short*)ptr != 0);
			}
			nLength = (int)((long)((nint)ptr - (nint)pszSrc) >> 1);
		}
		Module1.SetString(h, pszSrc, nLength);
		return h;
	}

	internal unsafe static CSimpleStringT* AppendChars(CSimpleStringT* h, ushort* pszSrc)
	{
		ushort* ptr;
		int nLength;
		if (pszSrc == null)
		{
			nLength = 0;
		}
		else
		{
			ptr = pszSrc;
			if (*(short*)pszSrc != 0)
			{
				do
				{
					ptr = (ushort*)((nint)ptr + 2);
				}
				while (*(short*)ptr != 0);
			}
			nLength = (int)((long)((nint)ptr - (nint)pszSrc) >> 1);
		}
		Module1.Append(h, pszSrc, nLength);
		return h;
	}

	internal unsafe static ushort* GetChars(CSimpleStringT* h)
	{
		return (ushort*)(*(int*)h);
	}

	/// <summary>
	/// Returns a buffer that can hold at least the requested number of characters, growing or
	/// unsharing it first when needed.
	/// </summary>
	internal unsafe static ushort* GetBufferMin(CSimpleStringT* h, int nMinBufferLength)
	{
		CStringData* ptr = (CStringData*)(*(int*)h - 16);
		// The OR is negative when either part is: a reference count above 1 (shared buffer) or a
		// capacity at offset 8 smaller than the request. For example, count 1, capacity 10,
		// request 12 gives 0 | -2, so the buffer grows; count 2, capacity 100, request 5 gives -1
		// | 95, so the buffer is unshared.
		if ((1 - *(int*)((nint)ptr + 12) | *(int*)((nint)ptr + 8) - nMinBufferLength) < 0)
		{
			Module1.EnsureBuffer(h, nMinBufferLength);
		}
		return (ushort*)(*(int*)h);
	}

	internal unsafe static int StringLength(ushort* psz)
	{
		if (psz == null)
		{
			return 0;
		}
		ushort* ptr = psz;
		if (*(short*)psz != 0)
		{
			do
			{
				ptr = (ushort*)((nint)ptr + 2);
			}
			while (*(short*)ptr != 0);
		}
		return (int)((long)((nint)ptr - (nint)psz) >> 1);
	}

	/// <summary>
	/// Steps back over the 16-byte header to reach the data block that owns the characters.
	/// </summary>
	internal unsafe static CStringData* GetData(CSimpleStringT* h)
	{
		return (CStringData*)(*(int*)h - 16);
	}

	/// <summary>
	/// Returns 0 when no module holds the id; otherwise it returns the result of the overload that
	/// loads from that module.
	/// </summary>
	internal unsafe static int LoadStringResource(CStringT* h, uint nID)
	{
		HINSTANCE__* ptr = Module1.FindResourceInstance(nID, 0);
		if (ptr == null)
		{
			return 0;
		}
		return Module1.LoadStringResource(h, ptr, nID);
	}

	/// <summary>
	/// Same clone step as the CStringT copy constructor, applied to the simple string type.
	/// </summary>
	[SpecialName]
	internal unsafe static CSimpleStringT* CopyConstructString(CSimpleStringT* h, CSimpleStringT* strSrc)
	{
		CStringData* pData = (CStringData*)(*(int*)strSrc - 16);
		*(int*)h = (int)((nint)Module1.CloneData(pData) + 16);
		return h;
	}

	internal unsafe static void Append(CSimpleStringT* h, ushort* pszSrc)
	{
		ushort* ptr;
		int nLength;
		if (pszSrc == null)
		{
			nLength = 0;
		}
		else
		{
			ptr = pszSrc;
			if (*(short*)pszSrc != 0)
			{
				do
				{
					ptr = (ushort*)((nint)ptr + 2);
				}
				while (*(short*)ptr != 0);
			}
			nLength = (int)((long)((nint)ptr - (nint)pszSrc) >> 1);
		}
		Module1.Append(h, pszSrc, nLength);
	}

	internal unsafe static void SetString(CSimpleStringT* h, ushort* pszSrc)
	{
		ushort* ptr;
		int nLength;
		if (pszSrc == null)
		{
			nLength = 0;
		}
		else
		{
			ptr = pszSrc;
			if (*(short*)pszSrc != 0)
			{
				do
				{
					ptr = (ushort*)((nint)ptr + 2);
				}
				while (*(short*)ptr != 0);
			}
			nLength = (int)((long)((nint)ptr - (nint)pszSrc) >> 1);
		}
		Module1.SetString(h, pszSrc, nLength);
	}

	/// <summary>
	/// Counts are in characters and doubled into bytes. The memcpy_s result is not checked, unlike
	/// CheckedWmemcpy.
	/// </summary>
	internal unsafe static void CopyCharacters(ushort* pchDest, uint nDestLen, ushort* pchSrc, int nChars)
	{
		Module1.memcpy_s(pchDest, nDestLen << 1, pchSrc, (uint)(nChars << 1));
	}

	/// <summary>
	/// Points h at the characters of pData, 16 bytes past its header; no reference count is changed
	/// here.
	/// </summary>
	internal unsafe static void Attach(CSimpleStringT* h, CStringData* pData)
	{
		*(int*)h = (int)((nint)pData + 16);
	}

	/// <summary>
	/// Uses the same shared-or-too-small test as GetBufferMin, then returns the possibly moved
	/// character pointer.
	/// </summary>
	internal unsafe static ushort* PrepareBuffer(CSimpleStringT* h, int nLength)
	{
		CStringData* ptr = (CStringData*)(*(int*)h - 16);
		if ((1 - *(int*)((nint)ptr + 12) | *(int*)((nint)ptr + 8) - nLength) < 0)
		{
			Module1.EnsureBuffer(h, nLength);
		}
		return (ushort*)(*(int*)h);
	}

	internal unsafe static void MoveCharacters(ushort* pchDest, uint nDestLen, ushort* pchSrc, int nChars)
	{
		Module1.memmove_s(pchDest, nDestLen << 1, pchSrc, (uint)(nChars << 1));
	}

	internal static void ThrowMemoryException()
	{
		Module1.AtlThrow(-2147024882);
	}

	/// <summary>
	/// Makes sure h owns a buffer of at least nLength characters. A shared buffer is replaced
	/// through Fork; a buffer it owns alone is enlarged through Reallocate only when too small.
	/// </summary>
	internal unsafe static void EnsureBuffer(CSimpleStringT* h, int nLength)
	{
		CStringData* ptr = (CStringData*)(*(int*)h - 16);
		// The request is raised to at least the value at offset 4, so the new buffer is never
		// smaller than that.
		int num = *(int*)((nint)ptr + 4);
		if (num > nLength)
		{
			nLength = num;
		}
		// More than one reference means the buffer is shared, so it is forked to the new size
		// rather than changed in place.
		if (*(int*)((nint)ptr + 12) > 1)
		{
			Module1.Fork(h, nLength);
			return;
		}
		int num2 = *(int*)((nint)ptr + 8);
		if (num2 >= nLength)
		{
			return;
		}
		// Capacities up to 1024 double, and larger ones grow by 1024, with the requested length as
		// a minimum. For example, 100 → 200 for a request of 150, 2000 → 3024 for 2100, and 10 →
		// 50 for a request of 50 (doubling to 20 is not enough).
		int num3 = num2;
		if (num3 > 1024)
		{
			num3 += 1024;
		}
		else
		{
			num3 <<= 1;
		}
		if (num3 < nLength)
		{
			num3 = nLength;
		}
		Module1.Reallocate(h, num3);
	}

	internal unsafe static HINSTANCE__* FindResourceInstance(uint nID)
	{
		return Module1.FindResourceInstance(nID, 0);
	}

	/// <summary>
	/// The check subtracts before adding, so it never performs the overflowing addition. For
	/// example, 2147483640 + 10 fails because 2147483647 − 2147483640 = 7 &lt; 10.
	/// </summary>
	internal static int AddChecked(int tLeft, int tRight)
	{
		if (2147483647 - tLeft >= tRight)
		{
			return tLeft + tRight;
		}
		Module1.AtlThrow(-2147024809);
		return 0;
	}

	/// <summary>
	/// Same overflow test as AddChecked, but it returns a failure code instead of throwing, and
	/// leaves *ptResult unchanged on failure.
	/// </summary>
	internal unsafe static int TryAdd(int* ptResult, int tLeft, int tRight)
	{
		if (2147483647 - tLeft < tRight)
		{
			return -2147024809;
		}
		*ptResult = tLeft + tRight;
		return 0;
	}

	internal static void EmptyTerm()
	{
	}

	/// <summary>
	/// Adds CleanupExit to the module exit list, so the list must already exist from _initatexit_m.
	/// </summary>
	internal unsafe static void RegisterCleanup()
	{
		Module1._atexit_m((delegate*<void>)(&Module1.CleanupExit));
	}

	/// <summary>
	/// The length is a count of UTF-16 characters, not bytes.
	/// </summary>
	internal unsafe static ushort* AllocBstr(ushort* pchData, int nDataLength)
	{
		return Module1.SysAllocStringLen(pchData, (uint)nDataLength);
	}

	/// <summary>
	/// Always closes the address book first. The block's memory is freed only when bit 0 of s is
	/// set, so the same routine serves both plain destruction and deletion. The pointer is returned
	/// either way.
	/// </summary>
	internal unsafe static void* DestroyWab(unmWab* h, uint s)
	{
		Module1.CloseWab(h);
		if ((s & 1) != 0)
		{
			Module1.delete((void*)h);
		}
		return (void*)h;
	}
}
