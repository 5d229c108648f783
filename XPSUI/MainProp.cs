/*
 * Builds the driver's property page and edits a private XPS_SCDM copy of the settings. The
 * constructor fills m_scdm through CXPS_SCDM.SetUISettings, then adds one tab per group.
 * AddChoice, AddCheck and AddText make the controls, and each control's handler writes one field
 * of m_scdm and calls WPFPropSheet_Changed on the page host. Only the selected watermark's fields
 * are shown, and ShowWatermark rebuilds them. CheckUIValue tests the edited values and warns on
 * the first that fails. Apply writes m_scdm back through GetUISettings. Tab at either end of the
 * page hands focus back to the host.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ManagedCode;
using R = XPSUILang.Properties.Resources;

namespace XPSUI
{
	// The property page: one tab for each group of settings, a labelled control for each setting.
	public class MainProp : UserControl
	{
		/// <summary>
		/// The host is told of every edit through WPFPropSheet_Changed, and of Tab leaving the page
		/// through WPFTabKeyMove.
		/// </summary>
		private WPFPageHost m_wpfPH;
		/// <summary>
		/// This is the working copy of the settings. Because it is a field of a class, it is pinned
		/// with fixed whenever its address goes to CXPS_SCDM.
		/// </summary>
		private XPS_SCDM m_scdm;
		/// <summary>
		/// Holds the selected watermark's controls; ShowWatermark empties and refills it.
		/// </summary>
		private StackPanel m_spWatermark = new StackPanel();

		/// <summary>
		/// These are the stored values for choices whose item index differs from the setting, and
		/// AddChoice maps between the two. For example, the fifth N-up item stores 8.
		/// </summary>
		private static readonly int[] NupValues = { 1, 2, 4, 6, 8, 9, 16 };
		private static readonly int[] DuplexValues = { 1, 2, 3 };	// DMDUP_SIMPLEX, DMDUP_VERTICAL, DMDUP_HORIZONTAL
		/// <summary>
		/// Names also builds resource keys such as STR_PAPERSIZE_256 from these entries. 256 is the
		/// custom size that CheckUIValue range-checks.
		/// </summary>
		private static readonly int[] PaperSizes = { 1, 3, 5, 6, 7, 8, 9, 11, 12, 13, 14, 43, 256 };
		private static readonly int[] PaperSources = { 7, 257, 258, 259, 260, 261, 272, 284, 285, 288, 289 };
		private static readonly int[] PaperTypes = { 257, 258, 259, 260, 261, 262, 263, 264, 265, 266, 269, 276, 278, 279, 281 };
		/// <summary>
		/// The order matches the seven colour labels passed in ShowWatermark.
		/// </summary>
		private static readonly int[] Colors = { 0x000000, 0xFF0000, 0xFFFF00, 0x00FF00, 0xFF00FF, 0x0000FF, 0x00FFFF };	// COLORREF 0x00BBGGRR

		public unsafe MainProp(WPFPageHost wpfPH)
		{
			m_wpfPH = wpfPH;
			// CXPS_SCDM needs a pointer, and the fixed statement keeps m_scdm from moving while
			// SetUISettings fills it.
			fixed (XPS_SCDM* p = &m_scdm)
			{
				new CXPS_SCDM().SetUISettings(p);
			}

			TabControl tabs = new TabControl();
			StackPanel home = AddTab(tabs, R.TAB_HOME);
			// On bad text, TryParse stores 0 in the field. So a non-number typed for copies fails
			// CheckUIValue's 1 to 999 test instead of keeping the old value.
			AddText(home, R.GRP_COPIES, m_scdm.nCopies, s => short.TryParse(s, out m_scdm.nCopies));
			AddCheck(home, R.STR_COLLATE, m_scdm.bCollate, v => m_scdm.bCollate = v);
			// With null values the item index is the stored value, so the two items store 0 and 1.
			AddChoice(home, R.GRP_ORIENT, m_scdm.nOrientation, v => m_scdm.nOrientation = (short)v, null, R.BTN_ORI_PORTRAIT, R.BTN_ORI_LANDSCAPE);
			// The three items store 1, 2 and 3 through DuplexValues.
			AddChoice(home, R.GRP_DUPLEX, m_scdm.nDuplex, v => m_scdm.nDuplex = (short)v, DuplexValues, R.BTN_DOC_1SIDED, R.BTN_DOC_2SIDED_B, R.BTN_DOC_2SIDED_T);
			AddChoice(home, R.GRP_NUP, m_scdm.nNup, v => m_scdm.nNup = (short)v, NupValues, R.BTN_NUP_1UP, R.BTN_NUP_2UP, R.BTN_NUP_4UP, R.BTN_NUP_6UP, R.BTN_NUP_8UP, R.BTN_NUP_9UP, R.BTN_NUP_16UP);
			AddCheck(home, R.BTN_NUP_BORDER, m_scdm.bBorder, v => m_scdm.bBorder = v);
			AddChoice(home, R.STR_NUP_ORDER, m_scdm.nOrder, v => m_scdm.nOrder = (short)v, null, R.BTN_NUP_ORDER_LTOR, R.BTN_NUP_ORDER_RTOL, R.BTN_NUP_ORDER_LANDD, R.BTN_NUP_ORDER_RANDD, R.BTN_NUP_ORDER_DANDL, R.BTN_NUP_ORDER_DANDR);

			StackPanel paper = AddTab(tabs, R.TAB_PAPER);
			AddChoice(paper, R.GRP_PAPER, m_scdm.nPaperSize, v => m_scdm.nPaperSize = (short)v, PaperSizes, Names("STR_PAPERSIZE_", PaperSizes));
			AddChoice(paper, R.STR_PAPERSIZE_256, m_scdm.nCusUnits, v => m_scdm.nCusUnits = (short)v, null, R.BTN_UNIT_MM, R.BTN_UNIT_INCH);
			// These sizes are already in the unit chosen above, as converted by SetUISettings, so
			// the user types tenths of mm or hundredths of an inch. Changing the unit leaves the
			// typed numbers as they are.
			AddText(paper, R.STR_L_TITLE, m_scdm.nCusLength, s => short.TryParse(s, out m_scdm.nCusLength));
			AddText(paper, R.STR_W_TITLE, m_scdm.nCusWidth, s => short.TryParse(s, out m_scdm.nCusWidth));
			AddChoice(paper, R.GRP_PAPERSRC, m_scdm.nPaperSource, v => m_scdm.nPaperSource = (short)v, PaperSources, Names("STR_PAPERSRC_", PaperSources));
			AddChoice(paper, R.GRP_PAPERTYPE, m_scdm.nPaperType, v => m_scdm.nPaperType = (short)v, PaperTypes, Names("STR_PAPERTYPE_", PaperTypes));
			AddChoice(paper, R.GRP_ZOOM, m_scdm.nZoomFTP, v => m_scdm.nZoomFTP = (short)v, null, R.BTN_ZOOM_NORMAL, R.BTN_ZOOM_FTP, R.BTN_ZOOM_ZOOM);
			AddChoice(paper, R.STR_ZOOM_PAPER, m_scdm.nZoomPaper, v => m_scdm.nZoomPaper = (short)v, PaperSizes, Names("STR_PAPERSIZE_", PaperSizes));
			AddText(paper, R.BTN_ZOOM_ZOOM, m_scdm.nZoomParcent, s => short.TryParse(s, out m_scdm.nZoomParcent));

			StackPanel finishing = AddTab(tabs, R.TAB_FINISHING);
			AddChoice(finishing, R.GRP_OUTPUT, m_scdm.nOutput, v => m_scdm.nOutput = (short)v, null, R.STR_OUTPUT_AUTO, R.STR_OUTPUT_CENTER, R.STR_OUTPUT_LEFT, R.STR_OUTPUT_OFFSET, R.STR_OUTPUT_FIN_TOP, R.STR_OUTPUT_FIN_MIDDLE, R.STR_OUTPUT_FIN_LOW, R.STR_OUTPUT_STACKER1_TOP, R.STR_OUTPUT_STACKER1_OFFSET, R.STR_OUTPUT_STACKER2_TOP, R.STR_OUTPUT_STACKER2_OFFSET);
			AddChoice(finishing, R.GRP_BINEDGE, m_scdm.nBindingEdge, v => m_scdm.nBindingEdge = (short)v, null, R.BTN_BINEDGE_LEFT, R.BTN_BINEDGE_RIGHT, R.BTN_BINEDGE_TOP);
			AddText(finishing, R.STR_MARGIN, m_scdm.nMargin, s => short.TryParse(s, out m_scdm.nMargin));
			AddChoice(finishing, R.GRP_MARGIN, m_scdm.nMarginUnit, v => m_scdm.nMarginUnit = (short)v, null, R.BTN_UNIT_MM, R.BTN_UNIT_INCH);
			AddChoice(finishing, R.GRP_STAPLE, m_scdm.nStaple, v => m_scdm.nStaple = (short)v, null, R.BTN_STAPLE_NONE, R.BTN_STAPLE_1, R.BTN_STAPLE_1_ANGLE, R.BTN_STAPLE_2);
			AddCheck(finishing, R.GRP_PUNCH, m_scdm.bPunch, v => m_scdm.bPunch = v);
			AddChoice(finishing, R.GRP_PUNCH, m_scdm.nPunchHole, v => m_scdm.nPunchHole = (short)v, null, R.BTN_PUNCH_2HOLES, R.BTN_PUNCH_3HOLES, R.BTN_PUNCH_4HOLES, R.BTN_PUNCH_4HOLESW);

			StackPanel quality = AddTab(tabs, R.TAB_IMAGEQUALITY);
			AddChoice(quality, R.GRP_COLOR_MODE, m_scdm.nColor, v => m_scdm.nColor = (short)v, null, R.BTN_COLMODE_AUTO, R.BTN_COLMODE_COLOR, R.BTN_COLMODE_GRAY);
			AddChoice(quality, R.GRP_COL_OPT, m_scdm.nImageType, v => m_scdm.nImageType = (short)v, null, R.BTN_COL_OPT_0, R.BTN_COL_OPT_1, R.BTN_COL_OPT_2);
			AddChoice(quality, R.GRP_PRN_MODE, m_scdm.nPrnMode, v => m_scdm.nPrnMode = (short)v, null, R.BTN_PRNMODE_STD, R.BTN_PRNMODE_FINE, R.BTN_PRNMODE_HIGH);

			StackPanel job = AddTab(tabs, R.TAB_JOBHANDLING);
			AddChoice(job, R.GRP_RETENTION, m_scdm.nRetention, v => m_scdm.nRetention = (short)v, null, R.BTN_RET_NONE, R.BTN_RET_HOLD, R.BTN_RET_AFTER_PRN, R.BTN_RET_SAMPLE);
			AddChoice(job, R.STR_DOCFILE, m_scdm.nDocumentFiling, v => m_scdm.nDocumentFiling = (short)v, null, R.STR_RET_MAINFOLDER, R.STR_RET_QUICKFILE);
			AddCheck(job, R.STR_RET_PIN, m_scdm.bPIN, v => m_scdm.bPIN = v);
			// The PIN is kept as text. CheckUIValue requires 5 to 8 digits when the box above is
			// ticked.
			AddText(job, R.STR_RET_PIN, m_scdm.szPIN, s => m_scdm.szPIN = s);
			AddCheck(job, R.BTN_UA_LOGNAME, m_scdm.bLoginName, v => m_scdm.bLoginName = v);
			AddText(job, R.BTN_UA_LOGNAME, m_scdm.szLoginName, s => m_scdm.szLoginName = s);
			AddCheck(job, R.BTN_UA_PASS, m_scdm.bLoginPassword, v => m_scdm.bLoginPassword = v);
			// PasswordBox has no Text property, so it gets its own PasswordChanged handler, which
			// does what AddText's handler does. It has no label.
			PasswordBox password = new PasswordBox { Password = m_scdm.szLoginPassword };
			password.PasswordChanged += (s, e) => { m_scdm.szLoginPassword = password.Password; m_wpfPH.WPFPropSheet_Changed(); };
			job.Children.Add(password);
			AddCheck(job, R.BTN_UA_ACNUM, m_scdm.bAccountNum, v => m_scdm.bAccountNum = v);
			AddText(job, R.GRP_ACNUM, m_scdm.szAccountNum, s => m_scdm.szAccountNum = s);

			StackPanel watermark = AddTab(tabs, R.TAB_WM);
			// Item 0 is none and items 1 to 9 are the watermarks' texts, so the combo index equals
			// nWatermark without a values map.
			string[] watermarks = new string[10];
			watermarks[0] = R.STR_NONE;
			for (int i = 0; i < 9; i++)
			{
				watermarks[i + 1] = m_scdm.Watermark[i].szMainWM;
			}
			// Choosing a watermark rebuilds its field panel straight away.
			AddChoice(watermark, R.WM_WM, m_scdm.nWatermark, v => { m_scdm.nWatermark = (short)v; ShowWatermark(); }, null, watermarks);
			watermark.Children.Add(m_spWatermark);
			// Fills the panel for the watermark that was selected when the page opened.
			ShowWatermark();

			Content = tabs;
			PreviewKeyDown += OnPreviewKeyDown;
		}

		// The fields of the selected watermark (nWatermark 1 to 9; 0 is none).
		private void ShowWatermark()
		{
			// Clearing first removes the previous watermark's controls, so they can no longer be
			// edited.
			m_spWatermark.Children.Clear();
			if (m_scdm.nWatermark < 1)
			{
				return;
			}
			// i is a new local on each call and is captured by the setters below, so a rebuilt
			// panel edits only the watermark it shows. For example, nWatermark 3 edits
			// Watermark[2].
			int i = m_scdm.nWatermark - 1;
			AddText(m_spWatermark, R.WM_TEXT, m_scdm.Watermark[i].szMainWM, s => m_scdm.Watermark[i].szMainWM = s);
			AddText(m_spWatermark, R.WM_X, m_scdm.Watermark[i].dwPosX, s => int.TryParse(s, out m_scdm.Watermark[i].dwPosX));
			AddText(m_spWatermark, R.WM_Y, m_scdm.Watermark[i].dwPosY, s => int.TryParse(s, out m_scdm.Watermark[i].dwPosY));
			AddText(m_spWatermark, R.WM_SIZE, m_scdm.Watermark[i].nSize, s => short.TryParse(s, out m_scdm.Watermark[i].nSize));
			AddText(m_spWatermark, R.WM_ANGLE, m_scdm.Watermark[i].nAngle, s => short.TryParse(s, out m_scdm.Watermark[i].nAngle));
			AddCheck(m_spWatermark, R.WM_BTN_1STPAGE, m_scdm.Watermark[i].bFirstPageOnly, v => m_scdm.Watermark[i].bFirstPageOnly = v);
			AddText(m_spWatermark, R.WME_FONTNAME, m_scdm.Watermark[i].lfFaceName, s => m_scdm.Watermark[i].lfFaceName = s);
			// The stored COLORREF is looked up in Colors; a colour missing from the list leaves
			// nothing selected.
			AddChoice(m_spWatermark, R.WME_FONTCOLOR, (int)m_scdm.Watermark[i].colorRef, v => m_scdm.Watermark[i].colorRef = (uint)v, Colors, R.STR_WMCOLOR_BLACK, R.STR_WMCOLOR_BLUE, R.STR_WMCOLOR_CYAN, R.STR_WMCOLOR_GREEN, R.STR_WMCOLOR_MAGENTA, R.STR_WMCOLOR_RED, R.STR_WMCOLOR_YELLOW);
		}

		private static StackPanel AddTab(TabControl tabs, string header)
		{
			// The panel is wrapped in a ScrollViewer so a long tab scrolls. The inner panel is
			// returned for the Add helpers to fill.
			StackPanel panel = new StackPanel();
			tabs.Items.Add(new TabItem { Header = header, Content = new ScrollViewer { Content = panel } });
			return panel;
		}

		private static string[] Names(string prefix, int[] numbers)
		{
			// Looks up each key in R.Culture. A missing key makes GetString return null, which
			// shows as an empty item.
			return Array.ConvertAll(numbers, n => R.ResourceManager.GetString(prefix + n, R.Culture));
		}

		// A choice of items; its value is the item's index, or its entry in values.
		private void AddChoice(Panel panel, string label, int value, Action<int> set, int[] values, params string[] items)
		{
			panel.Children.Add(new Label { Content = label });
			ComboBox combo = new ComboBox { ItemsSource = items };
			// The selection is set before SelectionChanged is wired, so building the page neither
			// calls set nor marks the sheet changed. A value absent from values makes IndexOf
			// return -1, so nothing is selected. For example, nPaperSize 9 selects index 6.
			combo.SelectedIndex = values == null ? value : Array.IndexOf(values, value);
			// values[SelectedIndex] turns the index back into the stored value; index 12 in
			// PaperSizes stores 256.
			combo.SelectionChanged += (s, e) => { set(values == null ? combo.SelectedIndex : values[combo.SelectedIndex]); m_wpfPH.WPFPropSheet_Changed(); };
			panel.Children.Add(combo);
		}

		private void AddCheck(Panel panel, string label, bool value, Action<bool> set)
		{
			// IsChecked is set before Click is wired, and Click fires on user toggles. Comparing
			// with true turns the null third state into false.
			CheckBox check = new CheckBox { Content = label, IsChecked = value };
			check.Click += (s, e) => { set(check.IsChecked == true); m_wpfPH.WPFPropSheet_Changed(); };
			panel.Children.Add(check);
		}

		private void AddText(Panel panel, string label, object value, Action<string> set)
		{
			panel.Children.Add(new Label { Content = label });
			TextBox text = new TextBox { Text = value.ToString() };
			// Text is set before TextChanged is wired. After that, every keystroke calls set, so
			// numeric fields are parsed again on each change.
			text.TextChanged += (s, e) => { set(text.Text); m_wpfPH.WPFPropSheet_Changed(); };
			panel.Children.Add(text);
		}

		// Tab past the last control, or Shift+Tab before the first, moves on in the property sheet.
		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			UIElement focused = Keyboard.FocusedElement as UIElement;
			if (e.Key != Key.Tab || focused == null)
			{
				return;
			}
			bool back = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
			if (!focused.MoveFocus(new TraversalRequest(back ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next)))
			{
				m_wpfPH.WPFTabKeyMove();
			}
			// The key is marked handled in both branches so that WPF's own Tab navigation does not
			// move focus a second time.
			e.Handled = true;
		}

		/// <summary>
		/// True only for 5 to 8 ASCII digits. For example, "24680" passes, while "1234" and "12a45"
		/// fail. Eight digits plus a NUL fill the 9-byte ShortString.
		/// </summary>
		private static bool IsDigits(string text)
		{
			if (text.Length < 5 || text.Length > 8)
			{
				return false;
			}
			foreach (char c in text)
			{
				if (c < '0' || c > '9')
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns false so that a check can report a problem and return in one statement.
		/// </summary>
		private static bool Fail(string message)
		{
			MessageBox.Show(message, R.STR_MESTITLE_1, MessageBoxButton.OK, MessageBoxImage.Warning);
			return false;
		}

		/// <summary>
		/// The tests run in order and stop at the first failure, so only one warning shows. The
		/// password is not checked.
		/// </summary>
		public bool CheckUIValue()
		{
			if (m_scdm.nCopies < 1 || m_scdm.nCopies > 999)
			{
				return Fail(R.STR_MESSAGE_1);
			}
			int min = m_scdm.nCusUnits == 0 ? 1000 : 394;	// 100.0 mm, 3.94 inch
			int max = m_scdm.nCusUnits == 0 ? 4318 : 1700;	// 431.8 mm, 17.00 inch
			// The size limits apply only to custom paper size 256. In inches, 800 passes, and 300
			// fails because it is below 394.
			if (m_scdm.nPaperSize == 256 && (m_scdm.nCusLength < min || m_scdm.nCusLength > max || m_scdm.nCusWidth < min || m_scdm.nCusWidth > max))
			{
				return Fail(R.STR_MESSAGE_2);
			}
			// PIN and account number share one message, and each is tested only when its box is
			// ticked.
			if ((m_scdm.bPIN && !IsDigits(m_scdm.szPIN)) || (m_scdm.bAccountNum && !IsDigits(m_scdm.szAccountNum)))
			{
				return Fail(R.STR_MESSAGE_100);
			}
			if (m_scdm.bLoginName && m_scdm.szLoginName.Length == 0)
			{
				return Fail(R.STR_MESSAGE_101);
			}
			return true;
		}

		/// <summary>
		/// Apply does not call CheckUIValue; whatever m_scdm holds is written back.
		/// </summary>
		public unsafe void Apply()
		{
			fixed (XPS_SCDM* p = &m_scdm)
			{
				new CXPS_SCDM().GetUISettings(p);
			}
		}
	}
}
