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

	internal static bool PerProcessDone;

	internal static bool NativeDone;

	internal static bool UninitializationNeeded;

	internal static bool StartedNativeRuntime;	// this module started the native runtime

	internal static int DomainCount;		// count of started domains

	internal static int g_bUIClose;

	internal unsafe static HWND__* g_hWnd;

	internal unsafe static HWND__* g_hWPFUI;

	internal unsafe static void* g_filemapping;

	internal unsafe static _FMAPPING* g_lpMapping;

	/// <summary>
	/// Resets every flag, then starts with a temporary handle. The finally frees that handle
	/// whether Initialize throws or not.
	/// </summary>
	unsafe static Module1()
	{
		InitializeInitialized();
		InitializeUninitialized();
		InitializeIsDefaultDomain();
		InitializeInitializedVtables();
		InitializeInitializedNative();
		InitializeInitializedPerProcess();
		InitializeInitializedPerAppDomain();
		Crt.LanguageSupport languageSupport;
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
	internal static bool HasPerProcess()
	{
		// Reflects on Module1's own field. InitializedPerProcess carries the attribute, so this
		// returns true.
		return typeof(Module1).GetField("InitializedPerProcess", BindingFlags.Static | BindingFlags.NonPublic).IsDefined(typeof(FixedAddressValueTypeAttribute), false);
	}

	// The module has a native part: the functions of the native image that it calls.
	internal static bool HasNative()
	{
		// True when any public static method is a P/Invoke, as the DllImport externs in Module1
		// are.
		return Array.Exists(typeof(Module1).GetMethods(BindingFlags.Static | BindingFlags.Public), m => (m.Attributes & MethodAttributes.PinvokeImpl) != 0);
	}

	/// <summary>
	/// Initialized is set only after both steps, so DomainUnload does nothing for a module whose
	/// start threw.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void InitializeModule(Crt.LanguageSupport* t)
	{
		IsDefaultDomain = AppDomain.CurrentDomain.IsDefaultAppDomain();
		InitializedVtables = Crt.Progress.State.Completed;	// no native vtables to fix up
		InvokeFirstIfAllowed();
		InvokeSecondIfAllowed();
		Initialized = 1;
		InitializeUninitializer(t);
	}

	internal static void InitializeNativeAndPerProcess()
	{
		if (NeedsInitialization())
		{
			NativeDone = HasNative();
			// The native runtime is marked started once per process. StartedNativeRuntime records
			// that this module did it, so only this module calls _cexit.
			if (NativeDone && __native_startup_state == __enative_startup_state.__uninitialized)
			{
				__native_startup_state = __enative_startup_state.__initialized;
				StartedNativeRuntime = true;
			}
			PerProcessDone = HasPerProcess();
			UninitializationNeeded = true;
		}
		InitializedNative = Crt.Progress.State.Completed;
		InitializedPerProcess = Crt.Progress.State.Completed;
	}

	internal static void InitializePerAppDomain()
	{
		InitializedPerAppDomain = Crt.Progress.State.Completed;
	}

	/// <summary>
	/// The flag is cleared after the teardown, so it runs at most once per start.
	/// </summary>
	internal unsafe static void UninitializeDefaultDomain()
	{
		if (NeedsUninitialization())
		{
			UninitializeDefaultDomainCallback(null);
			UninitializationNeeded = false;
		}
	}

	/// <summary>
	/// Stores a normal GCHandle as a 64-bit value. The slot holds it until it is freed.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void AllocateRoot(Crt.ObjectRoot* t, object value)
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
		// Emptied so that a second call runs nothing.
		__onexitend_app_domain = __onexitbegin_app_domain;
	}

	// The module's file name, without folder or extension.
	internal static void GetModuleName(ref string name)
	{
		name = Path.GetFileNameWithoutExtension(typeof(Module1).Assembly.Location);
	}

	// The module's folder, ending in a separator.
	internal static void GetModuleFolder(ref string path)
	{
		path = Path.GetDirectoryName(typeof(Module1).Assembly.Location) + Path.DirectorySeparatorChar;
	}

	// The UI thread: the page over g_hWnd's area, and its message loop until the page closes.
	internal unsafe static void UIThreadMain()
	{
		tagRECT rect;
		tagMSG msg;
		GetWindowRect(g_hWnd, &rect);
		// The page takes g_hWnd's size and sits at 0, 0 of that window.
		g_hWPFUI = CreatePageWindow(g_hWnd, 0, 0, rect.right - rect.left, rect.bottom - rect.top);
		// g_bUIClose is checked only between messages, because GetMessage blocks. A result of 0 or
		// -1 also ends the loop.
		while (g_bUIClose == 0 && GetMessage(&msg, null, 0u, 0u) > 0)
		{
			TranslateMessage(&msg);
			DispatchMessage(&msg);
		}
	}
}
