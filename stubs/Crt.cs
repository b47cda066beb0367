// Stand-in for the C++/CLI start-up code that Module1 names: its types, flags and exit lists.
// AddressBook's calls don't reach it.
using System;
using System.Runtime.InteropServices;
using CrtImplementationDetails;

namespace CrtImplementationDetails
{
	internal struct LanguageSupport
	{
	}

	internal class ThisModule
	{
	}

	internal class Progress
	{
		internal enum State
		{
			Uninitialized
		}
	}
}

internal enum __enative_startup_state
{
	__uninitialized
}

internal partial class Module1
{
	// uint.MaxValue: no DllMain call is in progress.
	internal static uint __native_dllmain_reason = uint.MaxValue;

	internal static uint __native_vcclrit_reason = uint.MaxValue;

	internal static __enative_startup_state __native_startup_state;

	// Counted initializations; the last one released uninitializes the default domain.
	internal static int initializedCount;

	// The default domain is initialized, needs uninitializing, native start-up ran, and the C
	// runtime was started on this path.
	internal static bool defaultDomainInitialized;

	internal static bool needsUninitialization;

	internal static bool nativeInitialized;

	internal static bool crtStarted;

	// The process exit list: begin, end and capacity.
	internal static unsafe delegate*<void>* __onexitbegin_m;

	internal static unsafe delegate*<void>* __onexitend_m;

	internal static uint __exit_list_size;

	internal static bool IsDefaultDomain()
	{
		return AppDomain.CurrentDomain.IsDefaultAppDomain();
	}

	// A mixed module always has native code to start.
	internal static bool HasNativeCode()
	{
		return true;
	}

	internal static bool IsInitialized()
	{
		return Module1.initialized;
	}

	internal static void SetInitialized()
	{
		Module1.initialized = true;
	}

	internal unsafe static void InitializeModule(LanguageSupport* h)
	{
		Module1.InitializeDefaultAppDomain(h);
		Module1.RegisterUnloadHandler(h);
		Module1.moduleInitialized = 1;
		Module1.needsUninitialization = true;
	}

	internal static void InitializeDefaultDomain()
	{
		Module1._initatexit_m();
		Module1._initatexit_app_domain();
		Module1.defaultDomainInitialized = true;
	}

	internal unsafe static void Uninitialize()
	{
		Module1.UninitializeDefaultDomain(null);
	}

	internal static void ProcessExitCallback()
	{
		Module1._exit_callback();
	}

	internal unsafe static void SetValueHandle(GCHandle* h, object value)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(value);
		*(int*)h = (int)intPtr;
	}

	/// <summary>
	/// Appends func to an exit list; -1 when the list is full or was never allocated.
	/// </summary>
	internal unsafe static int AppendExit(delegate*<void>* begin, ref delegate*<void>* end, uint size, delegate*<void> func)
	{
		if (begin == null || end - begin >= size)
		{
			return -1;
		}
		*end = func;
		end++;
		return 0;
	}

	/// <summary>
	/// Runs an exit list in reverse order of registration and empties it.
	/// </summary>
	internal unsafe static void RunExit(delegate*<void>* begin, ref delegate*<void>* end)
	{
		while (end > begin)
		{
			end--;
			(*end)();
		}
	}

	internal unsafe static int _atexit_m(delegate*<void> func)
	{
		return Module1.AppendExit(Module1.__onexitbegin_m, ref Module1.__onexitend_m, Module1.__exit_list_size, func);
	}

	internal unsafe static int _atexit_m_appdomain(delegate*<void> func)
	{
		return Module1.AppendExit(Module1.__onexitbegin_app_domain, ref Module1.__onexitend_app_domain, Module1.__exit_list_size_app_domain, func);
	}

	internal unsafe static void _exit_callback()
	{
		Module1.RunExit(Module1.__onexitbegin_m, ref Module1.__onexitend_m);
	}

	internal unsafe static void _app_exit_callback()
	{
		Module1.RunExit(Module1.__onexitbegin_app_domain, ref Module1.__onexitend_app_domain);
	}
}
