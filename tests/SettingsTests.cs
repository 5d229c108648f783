/*
 * Moves printer settings between the raw _SCDM block and the managed XPS_SCDM view, in both
 * directions. RoundTrip first passes the block and a printer name to Module1.SetDevMode, then
 * reads the managed copy back through Module1.SetUISettings. Applying goes through a new
 * CXPS_SCDM, whose GetUISettings writes into the same _SCDM that SetDevMode was given, so that
 * struct has to stay alive until then. Custom paper sizes are 600 dpi pixels in the raw block and
 * tenths of a millimetre or hundredths of an inch in the managed view.
 */
using System.Text;
using ManagedCode;
using SFXUUX;
using Xunit;

public unsafe class SettingsTests
{
	/// <summary>
	/// Copies the characters with no terminator, so the string ends only because new _SCDM() leaves
	/// the rest of the buffer zeroed.
	/// </summary>
	private static void Write(char* dst, string text)
	{
		for (int i = 0; i < text.Length; i++)
		{
			dst[i] = text[i];
		}
	}

	/// <summary>
	/// Writes one ASCII byte per character straight into the buffer's storage and also relies on
	/// the zeroed memory after it to end the string.
	/// </summary>
	private static void WriteShort(FixedBuffers.ShortString* dst, string text)
	{
		byte[] bytes = Encoding.ASCII.GetBytes(text);
		for (int i = 0; i < bytes.Length; i++)
		{
			((byte*)dst)[i] = bytes[i];
		}
	}

	private static XPS_SCDM RoundTrip(_SCDM* scdm, string printer)
	{
		// The added "\0" ends the name for the sbyte* read, and the array stays pinned only for
		// the SetDevMode call.
		fixed (byte* name = Encoding.ASCII.GetBytes(printer + "\0"))
		{
			Module1.SetDevMode(scdm, (sbyte*)name);
		}
		XPS_SCDM settings;
		Module1.SetUISettings(&settings);
		return settings;
	}

	[Fact]
	public void SettingsComeBackFieldForField()
	{
		_SCDM scdm = new _SCDM();
		Write(scdm.szDriverName, "XPS Driver");
		Write(scdm.szModelName, "MX-4050");
		scdm.bMFPColor = 1;
		scdm.bPunchHole = 1;
		scdm.nSeriesID = 11;
		scdm.nOutputTray = 12;
		scdm.nInputTray = 13;
		scdm.nNup = 4;
		scdm.bBorder = 1;
		scdm.nOrder = 2;
		scdm.nZoomFTP = 1;
		scdm.nZoomPaper = 9;
		scdm.nZoomParcent = 150;
		scdm.nOrientation = 1;
		scdm.bRot180 = 1;
		scdm.nDuplex = 3;
		scdm.nCopies = 7;
		scdm.bCollate = 1;
		scdm.nColor = 2;
		scdm.nPaperSize = 9;
		scdm.nPaperSource = 258;
		scdm.nPaperType = 264;
		scdm.nOutput = 5;
		scdm.nBindingEdge = 2;
		scdm.nMargin = 10;
		scdm.nMarginUnit = 1;
		scdm.nStaple = 3;
		scdm.bPunch = 1;
		scdm.nPunchHole = 2;
		scdm.nPrnMode = 1;
		scdm.nImageType = 4;
		scdm.nRetention = 2;
		scdm.bPIN = 1;
		WriteShort(&scdm.szPIN, "13579");
		scdm.nDocumentFiling = 1;
		scdm.bLoginName = 1;
		Write(scdm.szLoginName, "alice");
		scdm.bLoginPassword = 1;
		Write(scdm.szLoginPassword, "secret");
		scdm.bAccountNum = 1;
		WriteShort(&scdm.szAccountNum, "86420");
		scdm.nWatermark = 9;
		scdm.Watermark8.colorRef = 0x0000FF;
		scdm.Watermark8.dwPosX = -20;
		scdm.Watermark8.dwPosY = 30;
		scdm.Watermark8.nSize = 48;
		scdm.Watermark8.nAngle = 45;
		scdm.Watermark8.bFirstPageOnly = 1;
		scdm.Watermark8.lfWeight = 700;
		scdm.Watermark8.lfItalic = 1;
		Write(scdm.Watermark8.lfFaceName, "Arial");
		Write(scdm.Watermark8.szMainWM, "DRAFT");
		Write(scdm.Watermark.szMainWM, "TOP SECRET");

		// The nine watermark slots come back as an array, with Watermark at index 0 and Watermark8
		// at index 8.
		XPS_SCDM s = RoundTrip(&scdm, "Office MFP");

		Assert.Equal("Office MFP", s.szPrinterName);
		Assert.Equal("XPS Driver", s.szDriverName);
		Assert.Equal("MX-4050", s.DeviceInfo.szModelName);
		Assert.True(s.DeviceInfo.bMFPColor && s.DeviceInfo.bPunchHole);
		Assert.Equal(new short[] { 11, 12, 13 }, new[] { s.DeviceInfo.nSeriesID, s.DeviceInfo.nOutputTray, s.DeviceInfo.nInputTray });
		// The expected values follow the same order as the fields in the second array.
		Assert.Equal(new short[] { 4, 2, 1, 9, 150, 1, 3, 7, 2, 9, 258, 264, 5, 2, 10, 1, 3, 2, 1, 4, 2, 1, 9 },
			new[] { s.nNup, s.nOrder, s.nZoomFTP, s.nZoomPaper, s.nZoomParcent, s.nOrientation, s.nDuplex, s.nCopies, s.nColor, s.nPaperSize, s.nPaperSource, s.nPaperType,
				s.nOutput, s.nBindingEdge, s.nMargin, s.nMarginUnit, s.nStaple, s.nPunchHole, s.nPrnMode, s.nImageType, s.nRetention, s.nDocumentFiling, s.nWatermark });
		Assert.True(s.bBorder && s.bRot180 && s.bCollate && s.bPunch && s.bPIN && s.bLoginName && s.bLoginPassword && s.bAccountNum);
		Assert.Equal("13579", s.szPIN);
		Assert.Equal("alice", s.szLoginName);
		Assert.Equal("secret", s.szLoginPassword);
		Assert.Equal("86420", s.szAccountNum);
		Assert.Equal(9, s.Watermark.Length);
		Assert.Equal("TOP SECRET", s.Watermark[0].szMainWM);
		XPS_SCDM_WM wm = s.Watermark[8];
		Assert.Equal(0x0000FFu, wm.colorRef);
		Assert.Equal(new[] { -20, 30, 700 }, new[] { wm.dwPosX, wm.dwPosY, wm.lfWeight });
		Assert.Equal(new short[] { 48, 45, 1 }, new[] { wm.nSize, wm.nAngle, wm.lfItalic });
		Assert.True(wm.bFirstPageOnly);
		Assert.Equal("Arial", wm.lfFaceName);
		Assert.Equal("DRAFT", wm.szMainWM);
	}

	[Fact]
	public void CustomSizeComesBackInTheUnitItNames()
	{
		_SCDM scdm = new _SCDM();
		// nCusUnits is still zero here, so 4962 / 600 gives 8.27 inch, which is 210.0 mm and reads
		// back as 2100.
		scdm.nCusWidth = 4962;		// A4: 8.27 x 11.69 inch at 600 dpi
		scdm.nCusLength = 7014;
		XPS_SCDM mm = RoundTrip(&scdm, "P");
		Assert.Equal(new short[] { 2100, 2970 }, new[] { mm.nCusWidth, mm.nCusLength });

		// Unit 1 gives hundredths of an inch, so 4962 pixels come back as 827.
		scdm.nCusUnits = 1;
		XPS_SCDM inch = RoundTrip(&scdm, "P");
		Assert.Equal(new short[] { 827, 1169 }, new[] { inch.nCusWidth, inch.nCusLength });

		scdm.nCusUnits = 0;
		// 3000 / 600 is 5 inch, which is 127.0 mm and gives 1270. 4800 is 8 inch, which is 203.2
		// mm and gives 2032.
		scdm.nCusWidth = 3000;		// 5 x 8 inch
		scdm.nCusLength = 4800;
		XPS_SCDM computed = RoundTrip(&scdm, "P");
		Assert.Equal(new short[] { 1270, 2032 }, new[] { computed.nCusWidth, computed.nCusLength });
	}

	[Fact]
	public void ApplyPutsPixelsAndThePinBack()
	{
		_SCDM scdm = new _SCDM();
		XPS_SCDM s = RoundTrip(&scdm, "P");
		s.nCopies = 12;
		s.bPIN = true;
		s.szPIN = "24680";
		s.szLoginName = "bob";
		s.nCusWidth = 2100;
		s.nCusLength = 1500;
		s.Watermark[3].szMainWM = "COPY";
		// Writes the managed values into scdm and turns sizes back into pixels, so 2100 tenths of
		// a millimetre becomes 4962.
		new CXPS_SCDM().GetUISettings(&s);

		Assert.Equal(12, scdm.nCopies);
		Assert.Equal(1, scdm.bPIN);
		Assert.Equal("24680", new string((sbyte*)&scdm.szPIN));
		Assert.Equal("bob", new string(scdm.szLoginName));
		Assert.Equal(4962u, scdm.nCusWidth);
		Assert.Equal(3546u, scdm.nCusLength);		// 150.0 mm: 5.91 inch
		Assert.Equal("COPY", new string(scdm.Watermark3.szMainWM));

		// With unit 1, a length of 800 means 8.00 inch, which is 4800 pixels at 600 dpi.
		s.nCusUnits = 1;
		s.nCusLength = 800;
		new CXPS_SCDM().GetUISettings(&s);
		Assert.Equal(4800u, scdm.nCusLength);
	}

	[Fact]
	public void PinTooLongForItsBufferIsNotCopied()
	{
		_SCDM scdm = new _SCDM();
		WriteShort(&scdm.szPIN, "11111");
		XPS_SCDM s = RoundTrip(&scdm, "P");
		// Nine digits don't fit the PIN buffer, and the field ends up empty rather than keeping
		// "11111" or a shortened copy.
		s.szPIN = "123456789";
		new CXPS_SCDM().GetUISettings(&s);
		Assert.Equal("", new string((sbyte*)&scdm.szPIN));
	}
}
