/*
 * Declares the Win32 constants, structures and user32 functions a custom window frame uses. These
 * cover non-client messages and hit-test codes, system-menu commands and entries, mouse-leave
 * tracking for the frame, frame redraws, window placement and window device contexts.
 */
using System;
using System.Runtime.InteropServices;

namespace Nornenia.UI
{
	/// <summary>
	/// Window styles used when building CreateParams.
	/// </summary>
	internal enum WindowStyles
	{
		WS_CAPTION = 0x00C00000,
	}

	/// <summary>
	/// Window messages handled by the custom frame.
	/// </summary>
	internal enum WindowMessages
	{
		/// <summary>
		/// Handling this message decides how much of the window is client area and how much is
		/// frame.
		/// </summary>
		WM_NCCALCSIZE = 0x0083,
		WM_NCHITTEST = 0x0084,
		WM_NCPAINT = 0x0085,
		WM_NCMOUSEMOVE = 0x00A0,
		WM_NCLBUTTONDOWN = 0x00A1,
		WM_NCLBUTTONUP = 0x00A2,
		WM_NCLBUTTONDBLCLK = 0x00A3,
		WM_NCRBUTTONDOWN = 0x00A4,
		WM_SYSCOMMAND = 0x0112,
		WM_NCMOUSELEAVE = 0x02A2,
	}

	/// <summary>
	/// P/Invokes to user32.dll and the types they take.
	/// </summary>
	internal static class User32
	{
		/// <summary>
		/// IntPtr forms of the Win32 boolean values, for use where a window message result is set.
		/// </summary>
		public static readonly IntPtr FALSE = IntPtr.Zero;
		public static readonly IntPtr TRUE = new IntPtr(1);

		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		/// <summary>
		/// With wParam true on WM_NCCALCSIZE, rgrc0 holds the proposed window rectangle on input
		/// and the client rectangle on return.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct NCCALCSIZE_PARAMS
		{
			public RECT rgrc0;
			public RECT rgrc1;
			public RECT rgrc2;
			public IntPtr lppos;
		}

		public enum SysCommand
		{
			/// <summary>
			/// NorneniaForm's own Classic View entry in the system menu.
			/// </summary>
			SC_CLASSICVIEW = 32,
			SC_MOVE = 0xF010,
			SC_MINIMIZE = 0xF020,
			SC_MAXIMIZE = 0xF030,
			SC_CLOSE = 0xF060,
			SC_RESTORE = 0xF120,
		}

		/// <summary>
		/// WM_NCHITTEST returns these codes to say which part of the window is under the cursor:
		/// caption for dragging, or an edge or corner for resizing.
		/// </summary>
		public enum NCHITTEST
		{
			HTCLIENT = 1,
			HTCAPTION = 2,
			HTLEFT = 10,
			HTRIGHT = 11,
			HTTOP = 12,
			HTTOPLEFT = 13,
			HTTOPRIGHT = 14,
			HTBOTTOM = 15,
			HTBOTTOMLEFT = 16,
			HTBOTTOMRIGHT = 17,
		}

		[Flags]
		public enum TrackMouseEventFlags : uint
		{
			TME_HOVER = 0x00000001,
			TME_LEAVE = 0x00000002,
			/// <summary>
			/// Combined with TME_LEAVE, this asks for WM_NCMOUSELEAVE when the cursor leaves the
			/// frame.
			/// </summary>
			TME_NONCLIENT = 0x00000010,
		}

		/// <summary>
		/// A class rather than a struct, so the marshaller passes it by reference with [In, Out].
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class TRACKMOUSEEVENT
		{
			/// <summary>
			/// TrackMouseEvent requires cbSize to hold the structure's size, so it is filled in
			/// here.
			/// </summary>
			public int cbSize = Marshal.SizeOf(typeof(TRACKMOUSEEVENT));
			public uint dwFlags;
			public IntPtr hwndTrack;
			public uint dwHoverTime;

			public TRACKMOUSEEVENT(IntPtr hwnd, uint flags)
			{
				hwndTrack = hwnd;
				dwFlags = flags;
			}
		}

		[Flags]
		public enum RedrawWindowFlags : uint
		{
			RDW_INVALIDATE = 0x0001,
			RDW_UPDATENOW = 0x0100,
			/// <summary>
			/// Combined with RDW_INVALIDATE, this makes the frame repaint as well.
			/// </summary>
			RDW_FRAME = 0x0400,
		}

		[Flags]
		public enum MenuFlags
		{
			/// <summary>
			/// With this flag, InsertMenu treats uPosition as a zero-based index.
			/// </summary>
			MF_BYPOSITION = 0x00000400,
			MF_SEPARATOR = 0x00000800,
		}

		public enum ShowWindowCommand
		{
			SW_SHOW = 5,
		}

		public enum WindowsMessage
		{
			/// <summary>
			/// Sent to an edit control, this returns its number of lines.
			/// </summary>
			EM_GETLINECOUNT = 0x00BA,
		}

		[DllImport("user32.dll")]
		public static extern bool TrackMouseEvent([In, Out] TRACKMOUSEEVENT lpEventTrack);

		[DllImport("user32.dll")]
		public static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, RedrawWindowFlags flags);

		[DllImport("user32.dll")]
		public static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern bool InsertMenu(IntPtr hMenu, int uPosition, MenuFlags uFlags, int uIDNewItem, string lpNewItem);

		[DllImport("user32.dll")]
		public static extern int CheckMenuItem(IntPtr hMenu, int uIDCheckItem, MenuFlags uCheck);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		[DllImport("user32.dll")]
		public static extern bool IsWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern bool ShowWindow(IntPtr hWnd, ShowWindowCommand nCmdShow);

		[DllImport("user32.dll")]
		public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);

		[DllImport("user32.dll")]
		public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

		/// <summary>
		/// Every DC from GetWindowDC must be returned with ReleaseDC.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr GetWindowDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int SendMessage(IntPtr hWnd, WindowsMessage msg, int wParam, int lParam);
	}
}
