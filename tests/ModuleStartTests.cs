/*
 * Checks the module's start and stop. The first call into Module1 runs its static constructor,
 * which leaves every stage Completed. One domain unload undoes the start, and a second unload
 * leaves DomainCount unchanged.
 */
using Xunit;

public class ModuleStartTests
{
	[Fact]
	public void FirstUseStartsTheModuleAndDomainUnloadUndoesItOnce()
	{
		// Calling any member first runs the static constructor.
		Module1.GetLastError();

		Assert.Equal(1, Module1.Initialized);
		Assert.Equal(Crt.Progress.State.Completed, Module1.InitializedVtables);
		Assert.Equal(Crt.Progress.State.Completed, Module1.InitializedNative);
		Assert.Equal(Crt.Progress.State.Completed, Module1.InitializedPerProcess);
		Assert.Equal(Crt.Progress.State.Completed, Module1.InitializedPerAppDomain);
		Assert.Equal(__enative_startup_state.__initialized, Module1.__native_startup_state);
		Assert.True(Module1.NeedsUninitialization());
		int domains = Module1.DomainCount;

		Module1.DomainUnload(null, null);
		Assert.Equal(1, Module1.Uninitialized);
		Assert.Equal(domains - 1, Module1.DomainCount);
		Assert.False(Module1.NeedsUninitialization());
		Assert.Equal(__enative_startup_state.__uninitialized, Module1.__native_startup_state);
		Assert.True(Module1.NeedsInitialization());

		// A second unload must not lower DomainCount again.
		Module1.DomainUnload(null, null);
		Assert.Equal(domains - 1, Module1.DomainCount);
	}
}
