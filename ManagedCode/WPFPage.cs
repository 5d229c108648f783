/*
 * Embeds a WPF XPSUI.MainProp control as a child window of a native page. GetHwnd creates the
 * HwndSource and the control, then returns the child handle. PSNApplyProc and PSNKillActiveProc
 * forward apply and leave-page checks to the control. The control receives a WPFPageHost, which
 * sends custom messages to the parent window. All WPFPage state is static, so every instance
 * shares one hosted page.
 */
using System;
using SFXUUX;
using System.Windows.Interop;
using System.Windows;

internal unsafe delegate void WPFUICreatedelegate(HWND__* hWnd);

namespace ManagedCode {
	public class WPFPageHost
	{
		public unsafe WPFPageHost(HWND__* hWnd)
		{
			m_hWnd = hWnd;
		}

		public unsafe WPFPageHost()
		{
			m_hWnd = (HWND__ *)0;
		}

		public unsafe void WPFPropSheet_Changed() {
			Module1.SendMessageW(m_hWnd, WM_PSN_PROPERTYSHEETMODIFIED, 0UL, 0L);
		}

		public unsafe void WPFTabKeyMove() {
			Module1.SendMessageW(m_hWnd, WM_PSN_APPLICATION_TABKEY, 0UL, 0L);
		}

		private unsafe HWND__*	m_hWnd;		// Window message message widow handle

		/// <summary>
		/// The codes are 0x8002 and 0x8003, and the parent's window procedure must use the same
		/// values.
		/// </summary>
		private const uint		WM_APP						= 0x8000;
		private const uint		WM_PSN_PROPERTYSHEETMODIFIED	= WM_APP + 0x0002;
		internal const uint		WM_PSN_APPLICATION_TABKEY		= WM_APP + 0x0003;
	};

	public class WPFPage
	{
		private static WPFPageHost m_wpfPH;
		private static HwndSource m_hHwndSource;
		private static Type m_type;
		private static object m_ojXPSMainProp;
		private static XPSUI.MainProp m_cXPSMainProp;

		public WPFPage()
		{
		}

		public int Initialize()
		{
			// Releases any earlier page before reuse and always reports success.
			Uninitialize();
			return 1;
		}

		public int Uninitialize()
		{
			if (m_wpfPH != null)
			{
				m_wpfPH = null;
			}
			if (m_hHwndSource != null)
			{
				// Disposing destroys the child window that GetHwnd created.
				m_hHwndSource.Dispose();
				m_hHwndSource = null;
			}
			if (m_type != null)
			{
				m_type = null;
			}
			if (m_ojXPSMainProp != null)
			{
				m_ojXPSMainProp = null;
			}

			return 1;
		}

		public unsafe HWND__* GetHwnd(HWND__* parent, int x, int y, int width, int height)
		{
			m_wpfPH = new WPFPageHost(parent);
			HwndSourceParameters parameters = new HwndSourceParameters("XPSUI", width, height);
			parameters.PositionX = x;
			parameters.PositionY = y;
			parameters.ParentWindow = (IntPtr)parent;
			// The parent handle together with WS_CHILD embeds the page inside the sheet instead of
			// opening a top-level window.
			parameters.WindowStyle = WS_CHILD | WS_VISIBLE;
			m_hHwndSource = new HwndSource(parameters);
			m_type = typeof(XPSUI.MainProp);
			// Selects the MainProp constructor that takes a WPFPageHost.
			m_ojXPSMainProp = Activator.CreateInstance(m_type, m_wpfPH);
			m_cXPSMainProp = (XPSUI.MainProp)m_ojXPSMainProp;
			m_hHwndSource.RootVisual = m_cXPSMainProp;
			return (HWND__*)m_hHwndSource.Handle;
		}

		public int PSNApplyProc()
		{
			m_cXPSMainProp.Apply();
			return 1;
		}

		private const int		WS_CHILD	= 0x40000000;
		private const int		WS_VISIBLE	= 0x10000000;

		public int PSNKillActiveProc()
		{
			// Returns 0 when CheckUIValue fails, and 1 when it passes.
			return m_cXPSMainProp.CheckUIValue() ? 1 : 0;
		}
	};
};
