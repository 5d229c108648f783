/*
 * Describes one printer settings record shaped for passing to native code. The structs use C#'s
 * default sequential layout, copy strings inline into fixed-size character buffers, and embed
 * watermark entries as a fixed array. XPS_SCDM nests one XPS_SCDM_DEVICEINFO and nine XPS_SCDM_WM
 * values, so the whole record marshals as a single contiguous block.
 */
using System.Runtime.InteropServices;

namespace ManagedCode
{
    public struct XPS_SCDM
    {
        /// <summary>
        /// SizeConst counts the terminating null, so at most 259 characters fit; longer strings are
        /// truncated when marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szPrinterName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDriverName;
        public XPS_SCDM_DEVICEINFO DeviceInfo;
        public short nNup;
        /// <summary>
        /// Each bool field in these structs marshals as a 4-byte Win32 BOOL by default rather than
        /// one byte, which sets the native size and the offsets of later fields.
        /// </summary>
        public bool bBorder;
        public short nOrder;
        public short nZoomFTP;
        public short nZoomPaper;
        public short nZoomParcent;
        public short nOrientation;
        public bool bRot180;
        public short nDuplex;
        public short nCopies;
        public bool bCollate;
        public short nColor;
        public short nPaperSize;
        public short nCusUnits;
        public short nCusLength;
        public short nCusWidth;
        public short nPaperSource;
        public short nPaperType;
        public short nOutput;
        public short nBindingEdge;
        public short nMargin;
        public short nMarginUnit;
        public short nStaple;
        public bool bPunch;
        public short nPunchHole;
        public short nPrnMode;
        public short nImageType;
        public short nRetention;
        public bool bPIN;
        /// <summary>
        /// Nine-character buffer: eight characters plus the terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
        public string szPIN;
        public short nDocumentFiling;
        public bool bLoginName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szLoginName;
        public bool bLoginPassword;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string szLoginPassword;
        public bool bAccountNum;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
        public string szAccountNum;
        public short nWatermark;
        /// <summary>
        /// The native layout reserves exactly nine watermark entries inline, whatever value
        /// nWatermark holds.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public XPS_SCDM_WM[] Watermark;
    }

    public struct XPS_SCDM_DEVICEINFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szModelName;
        public bool bMFPColor;
        public bool bPunchHole;
        public short nSeriesID;
        public short nOutputTray;
        public short nInputTray;
    }

    public struct XPS_SCDM_WM
    { 
        public uint colorRef;
        public int dwPosX;
        public int dwPosY;
        public short nSize;
        public short nAngle;
        public bool bFirstPageOnly;
        public int lfWeight;
        public short lfItalic;
        /// <summary>
        /// Holds up to 32 characters plus the terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string lfFaceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 101)]
        public string szMainWM;
    }
}
