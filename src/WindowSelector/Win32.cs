/*
 * Declares the user32 functions and constants that window picking relies on. They capture the
 * mouse, find the window under a screen point, and read that window's rectangle, title and class.
 * They also draw on its device context, force repaints, and place a window topmost. Rect matches
 * the native RECT layout, so GetWindowRect can fill it by reference.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace LiquidVideo
{
	/// The user32 calls and constants that the window picking uses
	public class Win32
	{
		/// <summary>
		/// SetWindowPos insert-after value that places a window above every non-topmost window; it
		/// is passed as an IntPtr.
		/// </summary>
		public const int HWND_TOPMOST = -1;
		/// <summary>
		/// Bit flags for SetWindowPos's uFlags; they combine with |.
		/// </summary>
		public const int SWP_NOSIZE = 0x0001;
		public const int SWP_NOMOVE = 0x0002;
		public const int SWP_SHOWWINDOW = 0x0040;
		/// <summary>
		/// Mouse message numbers, for matching in a message handler.
		/// </summary>
		public const int WM_MOUSEMOVE = 0x0200;
		public const int WM_LBUTTONUP = 0x0202;

		/// <summary>
		/// Fields must stay in the order left, top, right, bottom to match RECT.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Rect
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		[DllImport("user32.dll")]
		public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

		[DllImport("user32.dll")]
		public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

		[DllImport("user32.dll")]
		public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

		[DllImport("user32.dll")]
		public static extern IntPtr SetCapture(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern bool ReleaseCapture();

		[DllImport("user32.dll")]
		public static extern bool GetWindowRect(IntPtr hWnd, ref Rect lpRect);

		[DllImport("user32.dll")]
		public static extern IntPtr GetWindowDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		[DllImport("user32.dll")]
		public static extern bool InvalidateRect(IntPtr hWnd, IntPtr lpRect, int bErase);

		[DllImport("user32.dll")]
		public static extern bool UpdateWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, uint flags);

		[DllImport("user32.dll")]
		public static extern IntPtr WindowFromPoint(Point point);

		[DllImport("user32.dll")]
		public static extern IntPtr GetDesktopWindow();
	}
}
