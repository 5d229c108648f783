/*
 * Runs per-process and per-application-domain startup and shutdown for a module that mixes managed
 * and native code, and supplies native-callable helpers for a printing user interface. Initialize
 * counts the domain, stores a failure message in a handle-backed string root and runs module
 * setup. DomainUnload and Cleanup decrement the same DomainCount and tear down the default domain
 * only when that count reaches zero. Reason and progress fields shared across the class decide
 * whether managed code may run while the native loader is active. WPFMainPropPage starts a
 * background STA thread for the WPF interface, moves focus on tab keys and forwards apply and
 * deactivate requests to WPFPage, while thin wrappers manage named events and a shared file
 * mapping held in class-wide fields.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using SFXUUX;

internal partial class Module1
{
	/// <summary>
	/// FixedAddressValueType keeps each of these statics at one address for the life of the domain,
	/// so native code can hold a pointer to it across garbage collections.
	/// </summary>
	[FixedAddressValueType]
	internal static Crt.Progress.State InitializedVtables;

	[FixedAddressValueType]
	internal static bool IsDefaultDomain;

	[FixedAddressValueType]
	internal static Crt.Progress.State InitializedPerAppDomain;

	[FixedAddressValueType]
	internal static Crt.Progress.State InitializedNative;

	/// <summary>
	/// Must be nonzero before DomainUnload does anything, so a domain that never finished setup
	/// skips its teardown.
	/// </summary>
	[FixedAddressValueType]
	internal static int Initialized;

	/// <summary>
	/// Set to 1 by the first DomainUnload through Interlocked.Exchange, so later unload events for
	/// the same domain do nothing.
	/// </summary>
	[FixedAddressValueType]
	internal static int Uninitialized;

	[FixedAddressValueType]
	internal static Crt.Progress.State InitializedPerProcess;

	/// <summary>
	/// Entry count of the per-domain exit list that runs between __onexitbegin_app_domain and
	/// __onexitend_app_domain.
	/// </summary>
	[FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;

	/// <summary>
	/// Bounds of a list of function pointers (delegate*&lt;void&gt;) called at domain exit; both
	/// are pointers to pointers, so the list lives in native memory.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Holds a GCHandle value in its first 8 bytes, like the other root structures handled by
	/// InitializeRoot and GetRoot.
	/// </summary>
	[FixedAddressValueType]
	internal static Crt.ObjectRoot ModuleRoot;

	[DllImport("...", CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _getFiberPtrId();

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _amsg_exit(int p0);

	[DllImport("...", CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void __security_init_cookie();

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void Sleep(uint p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowModuleLoadException(string p0, Exception p1);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowModuleLoadException(string p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void tw();

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowNestedModuleLoadException(Exception p0, Exception p1);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void RegisterModuleUninitializer(EventHandler p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _cexit();

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _encode_pointer(void* p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _decode_pointer(void* p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _encoded_null();

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int wcscat_s(char* p0, ulong p1, char* p2);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern HINSTANCE__* LoadLibraryW(char* p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int FreeLibrary(HINSTANCE__* p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int OpenPrinterW(char* p0, void** p1, _PRINTER_DEFAULTSW* p2);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* @new(ulong p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int strcpy_s(sbyte* p0, ulong p1, sbyte* p2);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int ClosePrinter(void* p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int GetWindowRect(HWND__* p0, tagRECT* p1);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int GetMessageW(tagMSG* p0, HWND__* p1, uint p2, uint p3);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int PostMessageW(HWND__* p0, uint p1, ulong p2, long p3);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern short GetKeyState(int p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int SetForegroundWindow(HWND__* p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern HWND__* GetParent(HWND__* p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int TranslateMessage(tagMSG* p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int GetWindowLongW(HWND__* p0, int p1);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern HWND__* GetDlgItem(HWND__* p0, int p1);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int SetWindowLongW(HWND__* p0, int p1, int p2);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int SetWindowPos(HWND__* p0, HWND__* p1, int p2, int p3, int p4, int p5, uint p6);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int ShowWindow(HWND__* p0, int p1);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int MapWindowPoints(HWND__* p0, HWND__* p1, tagPOINT* p2, uint p3);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int UpdateWindow(HWND__* p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern long DefWindowProcW(HWND__* p0, uint p1, ulong p2, long p3);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern HWND__* GetWindow(HWND__* p0, uint p1);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern long DispatchMessageW(tagMSG* p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int __CxxQueryExceptionSize();

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __CxxDetectRethrow(void* p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern long SendMessageW(HWND__* p0, uint p1, ulong p2, long p3);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int CloseHandle(void* p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern double floor(double p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void delete(void* p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern uint GetLastError();

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* CreateFileW(char* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int vsprintf_s(sbyte* p0, ulong p1, sbyte* p2, sbyte* p3);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int GetPrinterW(void* p0, uint p1, byte* p2, uint p3, uint* p4);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int WriteFile(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint GetPrivateProfileStringW(char* p0, char* p1, char* p2, char* p3, uint p4, char* p5);
	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int _wtoi(char* p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* OpenEventW(uint p0, int p1, char* p2);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* CreateEventW(_SECURITY_ATTRIBUTES* p0, int p1, int p2, char* p3);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int SetEvent(void* p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint WaitForSingleObject(void* p0, uint p1);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* OpenFileMappingW(uint p0, int p1, char* p2);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* CreateFileMappingW(void* p0, _SECURITY_ATTRIBUTES* p1, uint p2, uint p3, uint p4, char* p5);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int FlushViewOfFile(void* p0, ulong p1);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int UnmapViewOfFile(void* p0);

	[DllImport("...", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* MapViewOfFile(void* p0, uint p1, uint p2, uint p3, ulong p4);

	/// <summary>
	/// Any reason value other than uint.MaxValue means a loader notification is in progress.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsInDllMain()
	{
		return __native_dllmain_reason != uint.MaxValue;
	}

	/// <summary>
	/// Reason 1 is the process-attach notification.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsInProcessAttach()
	{
		return __native_dllmain_reason == 1;
	}

	/// <summary>
	/// Reason 0 is the process-detach notification.
	/// </summary>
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
	/// Returns false only while process attach or detach runs outside vcclrit. For example reason
	/// uint.MaxValue returns true at the first test, and reason 2 with vcclrit idle passes both
	/// tests and returns true from the last line because it is neither 1 nor 0.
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

	/// <summary>
	/// Matches the int(void*) callback shape used by UninitializeDefaultDomainCallback, but has no
	/// effect and returns 0.
	/// </summary>
	internal unsafe static int DoNothing(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// True when per-process setup exists and is not done, or when native setup exists, is not done
	/// and the native startup state is still __uninitialized; a native runtime another party
	/// already started therefore does not count.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsInitialization()
	{
		return (HasPerProcess() && !PerProcessDone) || (HasNative() && !NativeDone && __native_startup_state == __enative_startup_state.__uninitialized);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsUninitialization()
	{
		return UninitializationNeeded;
	}

	/// <summary>
	/// These resetters give each progress field its starting value, 0 or NotStarted, before any
	/// setup step reads it.
	/// </summary>
	internal static void InitializeInitialized()
	{
		Initialized = 0;
	}

	internal static void InitializeUninitialized()
	{
		Uninitialized = 0;
	}

	internal static void InitializeIsDefaultDomain()
	{
		IsDefaultDomain = false;
	}

	internal static void InitializeInitializedVtables()
	{
		InitializedVtables = Crt.Progress.State.NotStarted;
	}

	internal static void InitializeInitializedNative()
	{
		InitializedNative = Crt.Progress.State.NotStarted;
	}

	internal static void InitializeInitializedPerProcess()
	{
		InitializedPerProcess = Crt.Progress.State.NotStarted;
	}

	internal static void InitializeInitializedPerAppDomain()
	{
		InitializedPerAppDomain = Crt.Progress.State.NotStarted;
	}

	/// <summary>
	/// The GCHandle value sits in the first 8 bytes of the LanguageSupport block; its target
	/// becomes the unload-registration message before DomainUnload is hooked to the unload events.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void InitializeUninitializer(Crt.LanguageSupport* t)
	{
		GCHandle handle = (GCHandle)(nint)(*(long*)t);
		handle.Target = "The C++ module failed to load during registration for the unload events.\n";
		RegisterModuleUninitializer(DomainUnload);
	}

	/// <summary>
	/// Runs the per-domain exit callbacks only; process-wide teardown is left to
	/// UninitializeDefaultDomain.
	/// </summary>
	internal static void UninitializeAppDomain()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs the process exit callbacks and clears PerProcessDone and NativeDone, so
	/// NeedsInitialization reports work again if the module is loaded anew.
	/// </summary>
	internal unsafe static int UninitializeDefaultDomainCallback(void* cookie)
	{
		_exit_callback();
		PerProcessDone = false;
		// _cexit runs only when this module started the native runtime itself; resetting the
		// startup state to __uninitialized lets a later load start it again.
		if (StartedNativeRuntime)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			StartedNativeRuntime = false;
		}
		NativeDone = false;
		return 0;
	}

	/// <summary>
	/// PrePrepareMethod and the reliability contract prepare this handler ahead of time, so it can
	/// run during domain unload without JIT work.
	/// </summary>
	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void DomainUnload(object source, EventArgs arguments)
	{
		// Interlocked.Exchange returns the old value, so only the first caller that sees 0
		// proceeds, even when the event fires on several threads.
		if (Initialized != 0 && Interlocked.Exchange(ref Uninitialized, 1) == 0)
		{
			// The decrement happens before the domain's exit callbacks run. With two domains
			// loaded the first unload takes DomainCount from 2 to 1 and only cleans its own
			// domain; the second takes it to 0 and also tears down the default domain.
			bool lastDomain = Interlocked.Decrement(ref DomainCount) == 0;
			_app_exit_callback();
			if (lastDomain)
			{
				UninitializeDefaultDomain();
			}
		}
	}

	/// <summary>
	/// Undoes the DomainCount increment of a failed Initialize with the same last-domain rule as
	/// DomainUnload.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void Cleanup(Crt.LanguageSupport* t, Exception innerException)
	{
		try
		{
			bool lastDomain = Interlocked.Decrement(ref DomainCount) == 0;
			UninitializeAppDomain();
			if (lastDomain)
			{
				UninitializeDefaultDomain();
			}
		}
		catch (Exception ex)
		{
			// An exception during cleanup is reported together with the original load exception,
			// so neither is lost.
			ThrowNestedModuleLoadException(innerException, ex);
		}
	}

	/// <summary>
	/// Order matters: the failure message is stored first so the catch block can read it, then
	/// DomainCount is incremented, then module setup runs.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void Initialize(Crt.LanguageSupport* t)
	{
		bool counted = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// GetStringRoot in the catch block reports whatever message the string root holds when
			// the exception is thrown.
			SetStringRoot((StringRoot*)t, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			// The increment sits in the finally block of an empty try inside a constrained region,
			// so it cannot be cut off between the increment and setting counted.
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref DomainCount);
				counted = true;
			}
			InitializeModule(t);
		}
		catch (Exception ex)
		{
			// Cleanup runs only when the increment happened, so DomainCount is never decremented
			// for a domain it never counted.
			if (counted)
			{
				Cleanup(t, ex);
			}
			ThrowModuleLoadException(GetStringRoot((StringRoot*)t), ex);
		}
	}

	/// <summary>
	/// Allocates a normal GCHandle with a null target and stores its IntPtr as a 64-bit integer in
	/// the first 8 bytes of the block; DestroyLanguageSupport must free it later.
	/// </summary>
	internal unsafe static Crt.LanguageSupport* CreateLanguageSupport(Crt.LanguageSupport* t)
	{
		*(long*)t = ((IntPtr)GCHandle.Alloc(null)).ToInt64();
		return t;
	}

	/// <summary>
	/// Frees the handle and writes 0 back, so the block no longer holds a value of a freed handle.
	/// </summary>
	internal unsafe static void DestroyLanguageSupport(Crt.LanguageSupport* t)
	{
		GCHandle handle = (GCHandle)(nint)(*(long*)t);
		handle.Free();
		*(long*)t = 0L;
	}

	/// <summary>
	/// Same layout as CreateLanguageSupport: the first 8 bytes hold a GCHandle whose target is the
	/// string; DestroyStringRoot must free it.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static StringRoot* CreateStringRoot(StringRoot* t)
	{
		*(long*)t = ((IntPtr)GCHandle.Alloc(null)).ToInt64();
		return t;
	}

	[DebuggerStepThrough]
	internal unsafe static void DestroyStringRoot(StringRoot* t)
	{
		GCHandle handle = (GCHandle)(nint)(*(long*)t);
		handle.Free();
		*(long*)t = 0L;
	}

	/// <summary>
	/// Replaces the handle's target without allocating a new handle, so the root keeps its address
	/// and handle value.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static StringRoot* SetStringRoot(StringRoot* t, string value)
	{
		GCHandle handle = (GCHandle)(nint)(*(long*)t);
		handle.Target = value;
		return t;
	}

	/// <summary>
	/// The cast to string throws if the target was set to a non-string object; a null target
	/// returns null.
	/// </summary>
	internal unsafe static string GetStringRoot(StringRoot* t)
	{
		GCHandle handle = (GCHandle)(nint)(*(long*)t);
		return (string)handle.Target;
	}

	/// <summary>
	/// Runs native and per-process setup only when IsSafeForManagedCode allows it, and reports
	/// whether it ran.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InvokeFirstIfAllowed()
	{
		bool result = false;
		if (IsSafeForManagedCode())
		{
			InitializeNativeAndPerProcess();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Same gate as InvokeFirstIfAllowed, for per-domain setup.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InvokeSecondIfAllowed()
	{
		bool result = false;
		if (IsSafeForManagedCode())
		{
			InitializePerAppDomain();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Zeroes the root first, so AllocateRoot starts from an empty handle value.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void InitializeRoot(Crt.ObjectRoot* t, object value)
	{
		*(long*)t = 0L;
		AllocateRoot(t, value);
	}

	/// <summary>
	/// Returns the GCHandle boxed as a ValueType, or null when the stored handle value is 0.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static ValueType GetRoot(Crt.ObjectRoot* t)
	{
		long handle = *(long*)t;
		if (handle != 0)
		{
			return GCHandle.FromIntPtr(new IntPtr(handle));
		}
		return null;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(Crt.ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// The pointer value is read as a metadata token and narrowed to int, resolved to a method in
	/// this module, and its native entry point is returned.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveMethod(delegate*<void*> methodToken)
	{
		ModuleHandle moduleHandle = typeof(Crt.ThisModule).Module.ModuleHandle;
		RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int)(long)methodToken);
		return (delegate*<void*>)methodHandle.GetFunctionPointer().ToPointer();
	}

	/// <summary>
	/// The destination is treated as 260 wide characters, counting the terminator.
	/// </summary>
	internal unsafe static int AppendPath(FixedBuffers.WidePath* _Dest, char* _Source)
	{
		return wcscat_s((char*)_Dest, 260uL, _Source);
	}

	/// <summary>
	/// The destination holds 9 bytes, so at most 8 characters plus the terminating zero; strcpy_s
	/// returns a nonzero error code for longer input.
	/// </summary>
	internal unsafe static int CopyShortString(FixedBuffers.ShortString* _Dest, sbyte* _Source)
	{
		return strcpy_s((sbyte*)_Dest, 9uL, _Source);
	}

	internal unsafe static int GetMessage(tagMSG* lpMsg, HWND__* hWnd, uint wMsgFilterMin, uint wMsgFilterMax)
	{
		return GetMessageW(lpMsg, hWnd, wMsgFilterMin, wMsgFilterMax);
	}

	internal unsafe static long DispatchMessage(tagMSG* lpMsg)
	{
		return DispatchMessageW(lpMsg);
	}

	/// <summary>
	/// Window procedure for the property page; the handled messages return 0, 32773 returns the
	/// result of PSNKillActiveProc, and every other message goes to DefWindowProcW.
	/// </summary>
	internal unsafe static long WPFMainPropPage(HWND__* hWnd, uint msg, ulong wp, long lp)
	{
		switch (msg)
		{
		// Message 2 is WM_DESTROY; the flag tells other code the page is closing.
		case 2u:
			g_bUIClose = 1;
			break;
		// Message 272 is WM_INITDIALOG: the window handle is saved, the parent is hidden with
		// ShowWindow 0, and message 32769 is posted so the UI thread starts after initialization
		// returns.
		case 272u:
		{
			g_hWnd = hWnd;
			g_bUIClose = 0;
			HWND__* parent = GetParent(hWnd);
			ShowWindow(parent, 0);
			PostMessageW(hWnd, 32769u, 0uL, 0L);
			break;
		}
		case 32769u:
			StartUIThread();
			break;
		// GetKeyState(16) reads the shift key and is negative while it is held. Without shift,
		// focus moves to the window after g_hWPFUI (GetWindow 2), or after hWnd if there is none.
		// With shift it steps back twice from g_hWPFUI (GetWindow 3), or takes the last sibling of
		// hWnd (GetWindow 1).
		case ManagedCode.WPFPageHost.WM_PSN_APPLICATION_TABKEY:
		{
			HWND__* next;
			if (GetKeyState(16) >= 0)
			{
				next = GetWindow(g_hWPFUI, 2u);
				if (next == null)
				{
					next = GetWindow(hWnd, 2u);
				}
			}
			else
			{
				next = GetWindow(g_hWPFUI, 3u);
				next = GetWindow(next, 3u);
				if (next == null)
				{
					next = GetWindow(hWnd, 1u);
				}
			}
			SetForegroundWindow(next);
			break;
		}
		// A new WPFPage is made for each request; its methods act through state outside the
		// instance.
		case 32772u:
			new ManagedCode.WPFPage().PSNApplyProc();
			break;
		case 32773u:
			return new ManagedCode.WPFPage().PSNKillActiveProc();
		default:
			return DefWindowProcW(hWnd, msg, wp, lp);
		}
		return 0L;
	}

	/// <summary>
	/// A background thread does not keep the process alive at exit, and the STA apartment is
	/// required by WPF.
	/// </summary>
	internal static void StartUIThread()
	{
		Thread thread = new Thread(UIThreadMain);
		thread.IsBackground = true;
		thread.SetApartmentState(ApartmentState.STA);
		thread.Start();
	}

	internal unsafe static long SendMessage(HWND__* hWnd, uint Msg, ulong wParam, long lParam)
	{
		return SendMessageW(hWnd, Msg, wParam, lParam);
	}

	/// <summary>
	/// Uninitialize runs on the new page before GetHwnd creates the child window at the given
	/// position and size inside parent.
	/// </summary>
	internal unsafe static HWND__* CreatePageWindow(HWND__* parent, int x, int y, int width, int height)
	{
		ManagedCode.WPFPage page = new ManagedCode.WPFPage();
		page.Uninitialize();
		return page.GetHwnd(parent, x, y, width, height);
	}

	internal unsafe static void ApplyPage()
	{
		new ManagedCode.WPFPage().PSNApplyProc();
	}

	internal unsafe static int KillActivePage()
	{
		return new ManagedCode.WPFPage().PSNKillActiveProc();
	}

	/// <summary>
	/// Both settings helpers forward to a new CXPS_SCDM instance and keep nothing here.
	/// </summary>
	internal unsafe static void SetDevMode(_SCDM* pscdm, sbyte* szPrinterName)
	{
		new ManagedCode.CXPS_SCDM().SetDevMode(pscdm, szPrinterName);
	}

	internal unsafe static void SetUISettings(ManagedCode.XPS_SCDM* dst)
	{
		new ManagedCode.CXPS_SCDM().SetUISettings(dst);
	}

	/// <summary>
	/// A null name returns null instead of creating an unnamed event; the event is auto-reset
	/// (manual-reset 0) and starts nonsignaled.
	/// </summary>
	internal unsafe static void* EventCreate(char* lpszEventName)
	{
		if (lpszEventName == null)
		{
			return null;
		}
		return CreateEventW(null, 0, 0, lpszEventName);
	}

	/// <summary>
	/// Returns 1 whenever the handle is non-null, without checking the result of SetEvent.
	/// </summary>
	internal unsafe static int EventSet(void* hEvent)
	{
		if (hEvent != null)
		{
			SetEvent(hEvent);
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Closes a non-null handle and returns 1 in every case, so a null handle is accepted.
	/// </summary>
	internal unsafe static int EventEnd(void* hEvent)
	{
		if (hEvent != null)
		{
			CloseHandle(hEvent);
		}
		return 1;
	}

	/// <summary>
	/// Opens the named event with all-access rights (2031619) and waits with no timeout
	/// (uint.MaxValue). Returns 0 only when the event does not exist, and closes the handle after
	/// the wait.
	/// </summary>
	internal unsafe static int EventOpenWait(char* lpszEventName)
	{
		void* hEvent = OpenEventW(2031619u, 0, lpszEventName);
		if (hEvent == null)
		{
			return 0;
		}
		WaitForSingleObject(hEvent, uint.MaxValue);
		CloseHandle(hEvent);
		return 1;
	}

	/// <summary>
	/// Same open as EventOpenWait, but signals the event once and closes it instead of waiting.
	/// </summary>
	internal unsafe static int EventOpenSet(char* lpszEventName)
	{
		void* hEvent = OpenEventW(2031619u, 0, lpszEventName);
		if (hEvent == null)
		{
			return 0;
		}
		SetEvent(hEvent);
		CloseHandle(hEvent);
		return 1;
	}

	/// <summary>
	/// Signals hEventStart, then blocks with no timeout until hEventEnd is signaled; returns 0
	/// without signaling if either handle is null.
	/// </summary>
	internal unsafe static int EventSetWait(void* hEventStart, void* hEventEnd)
	{
		if (hEventStart != null && hEventEnd != null)
		{
			SetEvent(hEventStart);
			WaitForSingleObject(hEventEnd, uint.MaxValue);
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Opens the named mapping with all-access rights (983071) and maps sizeof(_FMAPPING) bytes
	/// from offset 0. The handle and view are kept in g_filemapping and g_lpMapping, which
	/// FileMappingFlush and FileMappingRelease use, so only one mapping is held at a time.
	/// </summary>
	internal unsafe static void* FileMappingOpen(char* lpszFileMappingName)
	{
		g_filemapping = OpenFileMappingW(983071u, 0, lpszFileMappingName);
		GetLastError();
		if (g_filemapping != null)
		{
			g_lpMapping = (_FMAPPING*)MapViewOfFile(g_filemapping, 983071u, 0u, 0u, (ulong)sizeof(_FMAPPING));
			// If mapping fails, the handle is closed and the field reset to null, so a later
			// FileMappingRelease does not close it a second time.
			if (g_lpMapping == null)
			{
				if (g_filemapping != null)
				{
					CloseHandle(g_filemapping);
					g_filemapping = null;
				}
				return null;
			}
			return g_lpMapping;
		}
		return null;
	}

	/// <summary>
	/// Unmaps the view before closing the mapping handle and nulls each field, so calling it again
	/// does nothing.
	/// </summary>
	internal unsafe static void FileMappingRelease()
	{
		if (g_lpMapping != null)
		{
			UnmapViewOfFile(g_lpMapping);
			g_lpMapping = null;
		}
		if (g_filemapping != null)
		{
			CloseHandle(g_filemapping);
			g_filemapping = null;
		}
	}

	/// <summary>
	/// A length of 0 flushes the whole view starting at g_lpMapping; nothing happens unless both
	/// the handle and the view are held.
	/// </summary>
	internal unsafe static void FileMappingFlush()
	{
		if (g_filemapping != null && g_lpMapping != null)
		{
			FlushViewOfFile(g_lpMapping, 0uL);
		}
	}
}
