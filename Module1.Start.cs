using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SFXUUX;

internal partial class Module1
{
	internal static uint __native_dllmain_reason = uint.MaxValue;

	internal static uint __native_vcclrit_reason = uint.MaxValue;

	internal static __enative_startup_state __native_startup_state;

	internal static bool ec;	// the per-process part is done

	internal static bool ef;	// the native part is done

	internal static bool ee;	// uninitialization is needed

	internal static bool eo;	// this module started the native runtime

	internal static int eg;		// count of started domains

	internal static int g_bUIClose;

	internal unsafe static HWND__* g_hWnd;

	internal unsafe static HWND__* g_hWPFUI;

	internal unsafe static void* g_filemapping;

	internal unsafe static _FMAPPING* g_lpMapping;

	unsafe static Module1()
	{
		InitializeInitialized();
		InitializeUninitialized();
		InitializeIsDefaultDomain();
		InitializeInitializedVtables();
		InitializeInitializedNative();
		InitializeInitializedPerProcess();
		InitializeInitializedPerAppDomain();
		b.LanguageSupport languageSupport;
		CreateLanguageSupport(&languageSupport);
		try
		{
			Initialize(&languageSupport);
		}
		finally
		{
			DestroyLanguageSupport(&languageSupport);
		}
	}

	// The module has a per-process part: state kept per process ([FixedAddressValueType]), as its start's progress is.
	internal static bool rj()
	{
		return typeof(Module1).GetField("InitializedPerProcess", BindingFlags.Static | BindingFlags.NonPublic).IsDefined(typeof(FixedAddressValueTypeAttribute), false);
	}

	// The module has a native part: the functions of the native image that it calls.
	internal static bool rk()
	{
		return Array.Exists(typeof(Module1).GetMethods(BindingFlags.Static | BindingFlags.Public), m => (m.Attributes & MethodAttributes.PinvokeImpl) != 0);
	}

	[DebuggerStepThrough]
	internal unsafe static void sb(b.LanguageSupport* t)
	{
		IsDefaultDomain = AppDomain.CurrentDomain.IsDefaultAppDomain();
		InitializedVtables = b.Progress.State.Completed;	// no native vtables to fix up
		InvokeFirstIfAllowed();
		InvokeSecondIfAllowed();
		Initialized = 1;
		InitializeUninitializer(t);
	}

	internal static bool sp()
	{
		return IsSafeForManagedCode();
	}

	internal static void sq()
	{
		if (NeedsInitialization())
		{
			ef = rk();
			if (ef && __native_startup_state == __enative_startup_state.__uninitialized)
			{
				__native_startup_state = __enative_startup_state.__initialized;
				eo = true;
			}
			ec = rj();
			ee = true;
		}
		InitializedNative = b.Progress.State.Completed;
		InitializedPerProcess = b.Progress.State.Completed;
	}

	internal static void sr()
	{
		InitializedPerAppDomain = b.Progress.State.Completed;
	}

	internal unsafe static void se()
	{
		if (NeedsUninitialization())
		{
			UninitializeDefaultDomainCallback(null);
			ee = false;
		}
	}

	[DebuggerStepThrough]
	internal unsafe static void tc(b.i* t, object value)
	{
		*(long*)t = ((IntPtr)GCHandle.Alloc(value)).ToInt64();
	}

	// The exit list is there once a function is registered on it (its size is 0 until then).
	internal static void _app_exit_callback()
	{
		if (__exit_list_size_app_domain != 0)
		{
			CallExitList();
		}
	}

	internal static void _exit_callback()
	{
		_app_exit_callback();
	}

	// Calls the exit list, last first, and empties it. Kept apart from _app_exit_callback: Mono's JIT
	// cannot compile a method that reads these function-pointer fields, so it runs only when a list exists.
	internal unsafe static void CallExitList()
	{
		for (delegate*<void>* p = __onexitend_app_domain - 1; p >= __onexitbegin_app_domain; p--)
		{
			(*p)();
		}
		__onexitend_app_domain = __onexitbegin_app_domain;
	}

	// The module's file name, without folder or extension.
	internal static void tr(ref string name)
	{
		name = Path.GetFileNameWithoutExtension(typeof(Module1).Assembly.Location);
	}

	// The module's folder, ending in a separator.
	internal static void tq(ref string path)
	{
		path = Path.GetDirectoryName(typeof(Module1).Assembly.Location) + Path.DirectorySeparatorChar;
	}

	// The UI thread: the page over g_hWnd's area, and its message loop until the page closes.
	internal unsafe static void ti()
	{
		tagRECT rect;
		tagMSG msg;
		GetWindowRect(g_hWnd, &rect);
		g_hWPFUI = CreatePageWindow(g_hWnd, 0, 0, rect.right - rect.left, rect.bottom - rect.top);
		while (g_bUIClose == 0 && GetMessage(&msg, null, 0u, 0u) > 0)
		{
			TranslateMessage(&msg);
			DispatchMessage(&msg);
		}
	}
}
