/*
 * Moves print settings between the driver's native _SCDM block and the page's managed XPS_SCDM
 * struct. SetDevMode keeps the printer name and a pointer to the native block, and copies the
 * device facts. SetUISettings then reads that block into XPS_SCDM, turning int flags into bools,
 * fixed buffers into strings, and 600 dpi pixel sizes into the chosen unit. GetUISettings writes
 * the page's values back through the same pointer. SetDevMode must run first on an instance,
 * because the other two dereference the pointer it stores.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using SFXUUX;

namespace ManagedCode {
	public partial class CXPS_SCDM
	{
		/// <summary>
		/// Rounds half up to hundredths of an inch at 600 dpi. For example, 4800 pixels gives 4800
		/// × 100 / 600 = 800, which is 8.00 in, and 4803 gives 800.5, which the +0.5 and the floor
		/// turn into 801.
		/// </summary>
		private short ConvertPixelToInch(uint pixel)
		{
			return (short)System.Math.Floor((double)pixel * 100 / 600 + 0.5);
		}

		/// <summary>
		/// This is the inverse of ConvertPixelToInch: 800 becomes 4800, so whole hundredths
		/// round-trip exactly. A pixel count that is not a multiple of 6 comes back rounded, so
		/// 4803 returns as 4806.
		/// </summary>
		private short ConvertInchToPixel(short inch)
		{
			return (short)System.Math.Floor((double)inch * 600 / 100 + 0.5);
		}

		/// <summary>
		/// size counts the terminator, so at most size - 1 chars are copied and dst[length] is
		/// always written. With size 33, a 40-char text keeps its first 32 chars, and an empty
		/// string writes only dst[0]. size must not exceed the destination buffer's length.
		/// </summary>
		private static unsafe void CopyText(string text, char* dst, int size)
		{
			int length = System.Math.Min(text.Length, size - 1);
			for (int i = 0; i < length; i++) {
				dst[i] = text[i];
			}
			dst[length] = '\0';
		}

		private static unsafe void CopyShortText(string text, FixedBuffers.ShortString* dst)
		{
			// The NUL is appended before encoding so the byte string handed to
			// Module1.CopyShortString carries its own end. The fixed statement pins the array for
			// the length of that call.
			fixed (byte* src = Encoding.Default.GetBytes(text + "\0")) {
				Module1.CopyShortString(dst, (sbyte*)src);
			}
		}

		public unsafe void SetDevMode(_SCDM* pscdm, sbyte* szPrinterName)
		{
			// Counts bytes up to the NUL and stores them without the terminator; SetUISettings
			// decodes them with the same Encoding.Default.
			int length = 0;
			while (szPrinterName[length] != 0) {
				length++;
			}
			m_szPrinterName = new byte[length];
			Marshal.Copy((IntPtr)szPrinterName, m_szPrinterName, 0, length);
			// Only the pointer is kept, so the native block must stay valid for later
			// SetUISettings and GetUISettings calls, which read and write it directly.
			m_pscdm = pscdm;

			// Device facts are read only here. SetUISettings hands out this copy, and
			// GetUISettings writes none of them back, nor the printer or driver name.
			m_DeviceInfo.szModelName = new string(pscdm->szModelName);
			m_DeviceInfo.bMFPColor = pscdm->bMFPColor != 0;
			m_DeviceInfo.bPunchHole = pscdm->bPunchHole != 0;
			m_DeviceInfo.nSeriesID = pscdm->nSeriesID;
			m_DeviceInfo.nOutputTray = pscdm->nOutputTray;
			m_DeviceInfo.nInputTray = pscdm->nInputTray;
		}

		public unsafe void SetUISettings(XPS_SCDM* dst)
		{
			_SCDM* src = m_pscdm;

			dst->szPrinterName = Encoding.Default.GetString(m_szPrinterName);
			dst->szDriverName = new string(src->szDriverName);
			dst->DeviceInfo = m_DeviceInfo;
			dst->nNup = src->nNup;
			dst->bBorder = src->bBorder != 0;
			dst->nOrder = src->nOrder;
			dst->nZoomFTP = src->nZoomFTP;
			dst->nZoomPaper = src->nZoomPaper;
			dst->nZoomParcent = src->nZoomParcent;
			dst->nOrientation = src->nOrientation;
			dst->bRot180 = src->bRot180 != 0;
			dst->nDuplex = src->nDuplex;
			dst->nCopies = src->nCopies;
			dst->bCollate = src->bCollate != 0;
			dst->nColor = src->nColor;
			dst->nPaperSize = src->nPaperSize;
			dst->nCusUnits = src->nCusUnits;
			// nCusUnits 0 means millimetres and any other value means inches. GetUISettings makes
			// the same test to pick the inverse conversion, so the unit and the sizes must travel
			// together.
			if (src->nCusUnits == 0) {
				dst->nCusLength = ConvertPixelToMM(src->nCusLength);
				dst->nCusWidth = ConvertPixelToMM(src->nCusWidth);
			}
			else {
				dst->nCusLength = ConvertPixelToInch(src->nCusLength);
				dst->nCusWidth = ConvertPixelToInch(src->nCusWidth);
			}
			dst->nPaperSource = src->nPaperSource;
			dst->nPaperType = src->nPaperType;
			dst->nOutput = src->nOutput;
			dst->nBindingEdge = src->nBindingEdge;
			dst->nMargin = src->nMargin;
			dst->nMarginUnit = src->nMarginUnit;
			dst->nStaple = src->nStaple;
			dst->bPunch = src->bPunch != 0;
			dst->nPunchHole = src->nPunchHole;
			dst->nPrnMode = src->nPrnMode;
			dst->nImageType = src->nImageType;
			dst->nRetention = src->nRetention;
			dst->bPIN = src->bPIN != 0;
			// szPIN and szAccountNum are 9-byte ShortString buffers, so they are read through
			// sbyte* as 8-bit text. The other strings are UTF-16 fixed char arrays, and each is
			// read up to its first NUL.
			dst->szPIN = new string((sbyte*)&src->szPIN);
			dst->nDocumentFiling = src->nDocumentFiling;
			dst->bLoginName = src->bLoginName != 0;
			dst->szLoginName = new string(src->szLoginName);
			dst->bLoginPassword = src->bLoginPassword != 0;
			dst->szLoginPassword = new string(src->szLoginPassword);
			dst->bAccountNum = src->bAccountNum != 0;
			dst->szAccountNum = new string((sbyte*)&src->szAccountNum);
			dst->nWatermark = src->nWatermark;
			// Allocates a new nine-element array on each call, one element per native watermark,
			// whichever one nWatermark selects.
			dst->Watermark = new XPS_SCDM_WM[9];
			for (int i = 0; i < 9; i++) {
				// The nine watermark fields lie one after another in _SCDM, so stepping from
				// &Watermark by i reaches Watermark1 to Watermark8. i must stay below 9.
				_ScXpsWatermarkData* wm = &src->Watermark + i;
				dst->Watermark[i].colorRef = wm->colorRef;
				dst->Watermark[i].dwPosX = wm->dwPosX;
				dst->Watermark[i].dwPosY = wm->dwPosY;
				dst->Watermark[i].nSize = wm->nSize;
				dst->Watermark[i].nAngle = wm->nAngle;
				dst->Watermark[i].bFirstPageOnly = wm->bFirstPageOnly != 0;
				dst->Watermark[i].lfWeight = wm->lfWeight;
				dst->Watermark[i].lfItalic = wm->lfItalic;
				dst->Watermark[i].lfFaceName = new string(wm->lfFaceName);
				dst->Watermark[i].szMainWM = new string(wm->szMainWM);
			}
		}

		// The page's values back into the driver's settings.
		public unsafe void GetUISettings(XPS_SCDM* src)
		{
			_SCDM* dst = m_pscdm;

			dst->nNup = src->nNup;
			dst->bBorder = src->bBorder ? 1 : 0;
			dst->nOrder = src->nOrder;
			dst->nZoomFTP = src->nZoomFTP;
			dst->nZoomPaper = src->nZoomPaper;
			dst->nZoomParcent = src->nZoomParcent;
			dst->nOrientation = src->nOrientation;
			dst->bRot180 = src->bRot180 ? 1 : 0;
			dst->nDuplex = src->nDuplex;
			dst->nCopies = src->nCopies;
			dst->bCollate = src->bCollate ? 1 : 0;
			dst->nColor = src->nColor;
			dst->nPaperSize = src->nPaperSize;
			dst->nCusUnits = src->nCusUnits;
			if (src->nCusUnits == 0) {
				// This is the inverse of SetUISettings' conversion. In inches, 800 becomes 4800
				// pixels, so a value the page left untouched goes back unchanged.
				dst->nCusLength = (uint)ConvertMMToPixel(src->nCusLength);
				dst->nCusWidth = (uint)ConvertMMToPixel(src->nCusWidth);
			}
			else {
				dst->nCusLength = (uint)ConvertInchToPixel(src->nCusLength);
				dst->nCusWidth = (uint)ConvertInchToPixel(src->nCusWidth);
			}
			dst->nPaperSource = src->nPaperSource;
			dst->nPaperType = src->nPaperType;
			dst->nOutput = src->nOutput;
			dst->nBindingEdge = src->nBindingEdge;
			dst->nMargin = src->nMargin;
			dst->nMarginUnit = src->nMarginUnit;
			dst->nStaple = src->nStaple;
			dst->bPunch = src->bPunch ? 1 : 0;
			dst->nPunchHole = src->nPunchHole;
			dst->nPrnMode = src->nPrnMode;
			dst->nImageType = src->nImageType;
			dst->nRetention = src->nRetention;
			dst->bPIN = src->bPIN ? 1 : 0;
			// PIN and account number use the byte-string copy. The char buffers below use CopyText
			// with their declared lengths (256, 33, 33 and 101), so longer text is cut at length -
			// 1.
			CopyShortText(src->szPIN, &dst->szPIN);
			dst->nDocumentFiling = src->nDocumentFiling;
			dst->bLoginName = src->bLoginName ? 1 : 0;
			CopyText(src->szLoginName, dst->szLoginName, 256);
			dst->bLoginPassword = src->bLoginPassword ? 1 : 0;
			CopyText(src->szLoginPassword, dst->szLoginPassword, 33);
			dst->bAccountNum = src->bAccountNum ? 1 : 0;
			CopyShortText(src->szAccountNum, &dst->szAccountNum);
			dst->nWatermark = src->nWatermark;
			for (int i = 0; i < 9; i++) {
				_ScXpsWatermarkData* wm = &dst->Watermark + i;
				wm->colorRef = src->Watermark[i].colorRef;
				wm->dwPosX = src->Watermark[i].dwPosX;
				wm->dwPosY = src->Watermark[i].dwPosY;
				wm->nSize = src->Watermark[i].nSize;
				wm->nAngle = src->Watermark[i].nAngle;
				wm->bFirstPageOnly = src->Watermark[i].bFirstPageOnly ? 1 : 0;
				wm->lfWeight = src->Watermark[i].lfWeight;
				wm->lfItalic = src->Watermark[i].lfItalic;
				CopyText(src->Watermark[i].lfFaceName, wm->lfFaceName, 33);
				CopyText(src->Watermark[i].szMainWM, wm->szMainWM, 101);
			}
		}
	};
};
