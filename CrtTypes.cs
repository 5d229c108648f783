/*
 * Declares value types that are only a fixed number of bytes, so pointers and native code can
 * treat them as raw memory. It also declares the two state enums that Module1 uses to track its
 * start.
 */
using System.Runtime.InteropServices;

// The C runtime's own types.
namespace Crt
{
	internal class Progress
	{
		internal enum State
		{
			NotStarted,
			Started,
			Completed
		}
	}

	// One GC handle each.
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct ObjectRoot { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct LanguageSupport { }

	internal class ThisModule { }
}

namespace FixedBuffers
{
	// wchar_t[260]
	[StructLayout(LayoutKind.Sequential, Size = 520)]
	public struct WidePath { }

	// char[9]
	[StructLayout(LayoutKind.Sequential, Size = 9)]
	public struct ShortString { }
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct StringRoot { }

/// <summary>
/// This tracks the native runtime's start. InitializeNativeAndPerProcess moves it from
/// __uninitialized straight to __initialized, and a domain unload sets it back.
/// </summary>
internal enum __enative_startup_state
{
	__uninitialized,
	__initializing,
	__initialized
}
