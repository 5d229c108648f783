/*
 * Converts page lengths between tenths of a millimetre and hundredths of an inch, routing pixel
 * values through the inch conversions. The constructor builds the path of the UX.DAT data file.
 */
using System;
using SFXUUX;

namespace ManagedCode {
	public partial class CXPS_SCDM
	{
		private static unsafe _SCDM	* m_pscdm;

		private short ConvertMMToInch(short mm)
		{
			double	inch;

			// Fixed pairs keep the two directions exact inverses for 2970/1169, 2100/827 and
			// 984/387.
			if (mm == 2970) {	inch = 1169;}
			else if (mm == 2100) {inch = 827;}
			else if (mm == 984) {inch = 387;}
			else {inch = (short)System.Math.Floor((double)mm * 100 / 254 + 0.5);}

			return (short)inch;
		}

		private short ConvertInchToMM (short inch)
		{
			double	mm;

			// Without these pairs, 1169 would floor 2969.26 to 2969, not 2970.
			if (inch == 1169) { mm = 2970;}
			else if (inch == 827) {mm = 2100;}
			else if (inch == 387) {mm = 984;}
			else {
				double	dtmp1;
				// Floors instead of rounding: 100 gives 254.
				dtmp1 = (double)inch * 25.4;
				dtmp1 = dtmp1 / 10;
				mm = System.Math.Floor(dtmp1);
			}

			return (short)mm;
		}

		private short ConvertPixelToMM(uint pixel)
		{
			double	mm;
			short inch;

			inch = ConvertPixelToInch(pixel);
			if (inch == 1169) { mm = 2970;}
			else if (inch == 827) {mm = 2100;}
			else if (inch == 387) {mm = 984;}
			else {
				double	dtmp1;
				dtmp1 = (double)inch * 25.4;
				dtmp1 = dtmp1 / 10;
				mm = System.Math.Floor(dtmp1);
			}

			return (short)mm;
		}

		private short ConvertMMToPixel(short mm)
		{
			short	inch;
			short	pixel;

			inch = ConvertMMToInch (mm);
			pixel = ConvertInchToPixel(inch);

			return pixel;
		}

		public CXPS_SCDM()
		{
			string strModuleFileName = null;
			string strDatFilePath = null;
			Module1.GetModuleName(ref strModuleFileName);
			Module1.GetModuleFolder(ref strDatFilePath);
			// No separator is inserted, so the folder string must end with one.
			m_strDatFilePath = strDatFilePath + strModuleFileName;
			m_strDatFilePath += "UX.DAT";
		}

		//SCDM interface
		private static XPS_SCDM_DEVICEINFO m_DeviceInfo = new XPS_SCDM_DEVICEINFO();
		private static byte[] m_szPrinterName;
		private string m_strDatFilePath;
	};
};
