using System.Runtime.InteropServices;

namespace SFXUUX
{
	// Handles and the native structs that the module only passes on.
	public struct HWND__ { }
	public struct HINSTANCE__ { }
	public struct _SECURITY_ATTRIBUTES { }
	public struct _OVERLAPPED { }
	public struct _PRINTER_DEFAULTSW { }
	public struct _EXCEPTION_POINTERS { }

	/// <summary>
	/// Fields are not declared, so the size alone must match the native struct for pointers, arrays
	/// and marshalling to line up.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	public struct tagPOINT { }

	[StructLayout(LayoutKind.Sequential, Size = 48)]
	public struct tagMSG { }

	/// <summary>
	/// Passed to native code, so the field order must stay left, top, right, bottom.
	/// </summary>
	public struct tagRECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}

	// The block that the host and the UI share through the named file mapping.
	[StructLayout(LayoutKind.Sequential, Size = 1062)]
	public struct _FMAPPING { }

	// The native form of XPS_SCDM_WM.
	public unsafe struct _ScXpsWatermarkData
	{
		public uint colorRef;
		public int dwPosX;
		public int dwPosY;
		public short nSize;
		public short nAngle;
		public int bFirstPageOnly;
		public int lfWeight;
		public short lfItalic;
		public fixed char lfFaceName[33];
		public fixed char szMainWM[101];
	}

	// The driver's own settings, the private part of the devmode.
	public unsafe struct _SCDM
	{
		public fixed char szDriverName[260];
		public fixed char szModelName[260];
		public int bMFPColor;
		public int bPunchHole;
		public short nSeriesID;
		public short nOutputTray;
		public short nInputTray;
		public short nNup;
		public int bBorder;
		public short nOrder;
		public short nZoomFTP;
		public short nZoomPaper;
		public short nZoomParcent;
		public short nOrientation;
		public int bRot180;
		public short nDuplex;
		public short nCopies;
		public int bCollate;
		public short nColor;
		public short nPaperSize;
		public short nCusUnits;		// 0: mm, 1: inch
		public uint nCusLength;		// device pixels at 600 dpi
		public uint nCusWidth;		// device pixels at 600 dpi
		public short nPaperSource;
		public short nPaperType;
		public short nOutput;
		public short nBindingEdge;
		public short nMargin;
		public short nMarginUnit;
		public short nStaple;
		public int bPunch;
		public short nPunchHole;
		public short nPrnMode;
		public short nImageType;
		public short nRetention;
		public int bPIN;
		public FixedBuffers.ShortString szPIN;
		public short nDocumentFiling;
		public int bLoginName;
		public fixed char szLoginName[256];
		public int bLoginPassword;
		public fixed char szLoginPassword[33];
		public int bAccountNum;
		public FixedBuffers.ShortString szAccountNum;
		public short nWatermark;
		/// <summary>
		/// Kept as nine consecutive fields so the layout matches nine native records laid end to
		/// end.
		/// </summary>
		public _ScXpsWatermarkData Watermark, Watermark1, Watermark2, Watermark3, Watermark4, Watermark5, Watermark6, Watermark7, Watermark8;	// the nine watermarks, in a row
	}
}
