/*
 * Exercises the native helpers through Module1. A thread waiting in EventOpenWait is released once
 * EventOpenSet fires, and missing events or null handles give 0. A host-made mapping is seen byte
 * for byte through FileMappingOpen. WPFPageHost's two notices reach the host window's procedure in
 * order.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using ManagedCode;
using SFXUUX;
using Xunit;

public unsafe class NativeTests
{
	private delegate long WndProc(HWND__* hWnd, uint msg, ulong wp, long lp);

	[DllImport("winapi")]
	private static extern IntPtr SetWindowLongPtrW(HWND__* hWnd, int nIndex, IntPtr dwNewLong);

	[Fact]
	public void EventOpenWaitIsReleasedByEventOpenSet()
	{
		IntPtr name = Marshal.StringToHGlobalUni("XPSUI_Test_Event");
		void* hEvent = Module1.EventCreate((char*)name);
		int waited = -1;
		Thread waiter = new Thread(() => waited = Module1.EventOpenWait((char*)name));
		waiter.Start();
		// Join failing after 200 ms shows the waiter is blocked before the set.
		Assert.False(waiter.Join(200));
		Assert.Equal(1, Module1.EventOpenSet((char*)name));
		Assert.True(waiter.Join(5000));
		Assert.Equal(1, waited);
		Module1.EventEnd(hEvent);
		Marshal.FreeHGlobal(name);
	}

	[Fact]
	public void EventsThatAreNotThereReturnZero()
	{
		fixed (char* name = "XPSUI_Test_NoEvent")
		{
			Assert.Equal(0, Module1.EventOpenWait(name));
			Assert.Equal(0, Module1.EventOpenSet(name));
		}
		Assert.Equal(0, Module1.EventSet(null));
		Assert.Equal(0, Module1.EventSetWait(null, null));
	}

	[Fact]
	public void FileMappingOpenSeesTheHostsBytes()
	{
		fixed (char* name = "XPSUI_Test_Mapping")
		{
			void* mapping = Module1.CreateFileMappingW((void*)-1, null, 4u, 0u, 1062u, name);
			byte* view = (byte*)Module1.MapViewOfFile(mapping, 983071u, 0u, 0u, 1062uL);
			view[0] = 0x5A;
			view[1061] = 0xA5;
			byte* opened = (byte*)Module1.FileMappingOpen(name);
			Assert.Equal(0x5A, opened[0]);
			Assert.Equal(0xA5, opened[1061]);
			Module1.FileMappingFlush();
			Module1.FileMappingRelease();
			Module1.UnmapViewOfFile(view);
			Module1.CloseHandle(mapping);
			// With the UI's view released too, the name makes a new mapping.
			mapping = Module1.CreateFileMappingW((void*)-1, null, 4u, 0u, 1062u, name);
			// GetLastError returning 0 shows that CreateFileMappingW made a new mapping, so no
			// view still held the old one.
			Assert.Equal(0u, Module1.GetLastError());
			Module1.CloseHandle(mapping);
		}
		fixed (char* name = "XPSUI_Test_NoMapping")
		{
			Assert.True(Module1.FileMappingOpen(name) == null);
			Assert.Equal(2u, Module1.GetLastError());
		}
	}

	[Fact]
	public void PageNoticesReachTheHostWindow()
	{
		HWND__* hWnd = (HWND__*)0x1234;
		ulong sent = 0;
		uint msgs = 0;
		// proc records the handle and shifts each new message into the low 16 bits. It goes 0,
		// then 0x8002, then 0x8002 × 0x10000 + 0x8003 = 0x80028003, so the assertion also checks
		// the order.
		WndProc proc = (h, msg, wp, lp) => { sent = (ulong)h; msgs = msgs * 0x10000 + msg; return 0; };
		SetWindowLongPtrW(hWnd, -4, Marshal.GetFunctionPointerForDelegate(proc));
		WPFPageHost host = new WPFPageHost(hWnd);
		host.WPFPropSheet_Changed();
		host.WPFTabKeyMove();
		// Keeps the delegate alive while native code holds its function pointer.
		GC.KeepAlive(proc);
		Assert.Equal(0x1234ul, sent);
		Assert.Equal(0x80028003u, msgs);
	}
}
