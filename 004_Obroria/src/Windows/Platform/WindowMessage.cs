namespace Obroria.Windows.Platform
{
	/// <summary>
	/// The window messages the common dialog wrappers handle.
	/// </summary>
	public enum WindowMessage
	{
		WM_SHOWWINDOW = 0x0018,
		WM_WINDOWPOSCHANGING = 0x0046,
		WM_NCPAINT = 0x0085,
		WM_COMMAND = 0x0111,
		WM_CTLCOLORBTN = 0x0135,
		WM_CTLCOLORDLG = 0x0136,
		WM_CTLCOLORSCROLLBAR = 0x0137,
		WM_CTLCOLORSTATIC = 0x0138,
		WM_PARENTNOTIFY = 0x0210,
		WM_SIZING = 0x0214,
		WM_IME_NOTIFY = 0x0282,
	}
}
