/*
 * Holds a null-initialized module handle and a static _ScXpsWatermarkData pointer array shared by
 * every instance.
 */
using SFXUUX;

public class CXPS_CALLUD
{
	public unsafe CXPS_CALLUD()
	{
		m_hModule = (HINSTANCE__*)0;
	}

	private static unsafe _ScXpsWatermarkData *[] m_pscXWMData;
	private unsafe HINSTANCE__* m_hModule;	// Module Handle
}
