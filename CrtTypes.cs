using System.Runtime.InteropServices;

// The C runtime's own types, under the names that Module1 gives them.
namespace b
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
	internal struct i { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct LanguageSupport { }

	internal class ThisModule { }
}

namespace a
{
	// wchar_t[260]
	[StructLayout(LayoutKind.Sequential, Size = 520)]
	public struct q { }

	// char[9]
	[StructLayout(LayoutKind.Sequential, Size = 9)]
	public struct af { }
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct e { }

internal enum __enative_startup_state
{
	__uninitialized,
	__initializing,
	__initialized
}
