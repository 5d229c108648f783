using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using ManagedCode;
using SFXUUX;

// The host's part, as the printer driver's native UI does it: it hands XPSUI the driver's
// settings and the printer's name, reads the settings back, and shares a file mapping and an
// event with it. The WPF page is not opened here.
internal static class Program
{
	private static unsafe void Main()
	{
		_SCDM scdm = new _SCDM();
		scdm.nCopies = 3;
		scdm.nDuplex = 2;				// DMDUP_VERTICAL: two-sided, long edge
		scdm.nPaperSize = 256;			// DMPAPER_USER
		scdm.nCusUnits = 0;				// mm
		scdm.nCusLength = 4800;			// 8 inches at 600 dpi
		scdm.nCusWidth = 3000;			// 5 inches at 600 dpi
		scdm.bPIN = 1;
		fixed (byte* pin = Encoding.ASCII.GetBytes("24680\0"))
		{
			Module1.CopyShortString(&scdm.szPIN, (sbyte*)pin);
		}
		scdm.nWatermark = 1;
		string text = "CONFIDENTIAL";
		for (int i = 0; i < text.Length; i++)
		{
			scdm.Watermark.szMainWM[i] = text[i];
		}
		fixed (byte* printer = Encoding.ASCII.GetBytes("Office MFP 4050\0"))
		{
			Module1.SetDevMode(&scdm, (sbyte*)printer);
		}

		XPS_SCDM settings;
		Module1.SetUISettings(&settings);
		Console.WriteLine("printer:     " + settings.szPrinterName);
		Console.WriteLine("copies:      " + settings.nCopies);
		Console.WriteLine("duplex:      " + settings.nDuplex);
		Console.WriteLine("custom size: " + settings.nCusLength + " x " + settings.nCusWidth + " (tenths of mm)");
		Console.WriteLine("PIN:         " + (settings.bPIN ? settings.szPIN : "off"));
		Console.WriteLine("watermark:   " + settings.Watermark[settings.nWatermark - 1].szMainWM);

		fixed (char* mappingName = "XPSUI_Mapping")
		{
			void* mapping = Module1.CreateFileMappingW((void*)-1, null, 4u, 0u, 1062u, mappingName);	// PAGE_READWRITE
			byte* hostView = (byte*)Module1.MapViewOfFile(mapping, 983071u, 0u, 0u, 1062uL);
			Marshal.Copy(Encoding.ASCII.GetBytes("job 17: 2 pages\0"), 0, (IntPtr)hostView, 16);
			byte* uiView = (byte*)Module1.FileMappingOpen(mappingName);
			Console.WriteLine("mapping:     the UI reads \"" + Marshal.PtrToStringAnsi((IntPtr)uiView) + "\" from the host");
			Marshal.Copy(Encoding.ASCII.GetBytes("done\0"), 0, (IntPtr)(uiView + 512), 5);
			Module1.FileMappingFlush();
			Module1.FileMappingRelease();
			Console.WriteLine("mapping:     the host reads \"" + Marshal.PtrToStringAnsi((IntPtr)(hostView + 512)) + "\" from the UI");
			Module1.UnmapViewOfFile(hostView);
			Module1.CloseHandle(mapping);
		}

		IntPtr eventName = Marshal.StringToHGlobalUni("XPSUI_Event");
		void* hEvent = Module1.EventCreate((char*)eventName);
		int waited = 0;
		Thread waiter = new Thread(() => waited = Module1.EventOpenWait((char*)eventName));
		waiter.Start();
		int set = Module1.EventOpenSet((char*)eventName);
		waiter.Join();
		Console.WriteLine("event:       EventOpenSet returned " + set + ", the waiting thread's EventOpenWait returned " + waited);
		Module1.EventEnd(hEvent);
		Marshal.FreeHGlobal(eventName);
	}
}
