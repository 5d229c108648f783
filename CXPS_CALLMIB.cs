/*
 * Holds one module handle, which the constructor sets to null.
 */
using SFXUUX;

public class CXPS_CALLMIB
{
	public unsafe CXPS_CALLMIB()
	{
		m_hModule = (HINSTANCE__ *)0;
	}

	private unsafe HINSTANCE__*	m_hModule;	// Module Handle
};
