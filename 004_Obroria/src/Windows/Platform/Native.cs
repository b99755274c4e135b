/*
 * Declares user32 and gdi32 entry points, together with the WINDOWPOS struct, the enumeration
 * callback and the flag type they marshal. Two public wrappers turn a System.Drawing Color into a
 * Win32 colour value and call private GDI imports of the same name.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace Obroria.Windows.Platform
{
	/// <summary>
	/// The user32 and gdi32 calls the common dialog wrappers make on the native dialog windows.
	/// </summary>
	public static class Native
	{
		/// <summary>
		/// Same value as SetWindowPosFlags.IgnoreResize, kept as a plain int constant.
		/// </summary>
		public const int SWP_NOSIZE = 0x0001;

		/// <summary>
		/// Called once for each child window by EnumChildWindows; returning false ends the
		/// enumeration, and lParam is the value passed to EnumChildWindows.
		/// </summary>
		public delegate bool EnumWindowsProc(IntPtr hwnd, int lParam);

		/// <summary>
		/// Sequential layout keeps the fields in native WINDOWPOS order, so a pointer to one can be
		/// marshalled into this struct.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct WINDOWPOS
		{
			public IntPtr hwnd;
			public IntPtr hwndInsertAfter;
			public int x;
			public int y;
			public int cx;
			public int cy;
			public int flags;
		}

		/// <summary>
		/// SetLastError lets a caller read the failure code with Marshal.GetLastWin32Error after a
		/// false return.
		/// </summary>
		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, SetWindowPosFlags flags);

		[DllImport("user32.dll")]
		public static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc callback, int lParam);

		/// <summary>
		/// At most maxCount characters are written into className, counting the terminating null,
		/// so pass the builder's capacity.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

		[DllImport("user32.dll")]
		public static extern int GetDlgCtrlID(IntPtr hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

		[DllImport("user32.dll")]
		public static extern bool GetClientRect(IntPtr hWnd, ref RECT rect);

		[DllImport("user32.dll")]
		public static extern bool GetWindowRect(IntPtr hWnd, ref RECT rect);

		[DllImport("user32.dll")]
		public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

		[DllImport("user32.dll")]
		public static extern IntPtr GetParent(IntPtr hWnd);

		/// <summary>
		/// With points 2 the RECT is mapped as two points, top-left and bottom-right; a zero
		/// hWndFrom means screen coordinates.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int MapWindowPoints(IntPtr hWndFrom, IntPtr hWndTo, ref RECT rect, int points);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int GetWindowTextLength(IntPtr hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);

		[DllImport("user32.dll")]
		public static extern IntPtr SetFocus(IntPtr hWnd);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);

		/// <summary>
		/// The private imports take the colour as an int; EntryPoint lets the public overloads
		/// below reuse the native names.
		/// </summary>
		[DllImport("gdi32.dll", EntryPoint = "CreateSolidBrush")]
		private static extern IntPtr CreateSolidBrush(int colorRef);

		[DllImport("gdi32.dll", EntryPoint = "SetBkColor")]
		private static extern int SetBkColor(IntPtr hdc, int colorRef);

		/// <summary>
		/// A GDI brush of the colour; the caller frees it with DeleteObject.
		/// </summary>
		public static IntPtr CreateSolidBrush(Color color)
		{
			// ToWin32 packs red in the low byte and drops alpha, e.g. Color.Red gives 0x0000FF.
			return CreateSolidBrush(ColorTranslator.ToWin32(color));
		}

		public static void SetBkColor(IntPtr hdc, Color color)
		{
			// The previous background colour returned by the native call is discarded.
			SetBkColor(hdc, ColorTranslator.ToWin32(color));
		}
	}
}
