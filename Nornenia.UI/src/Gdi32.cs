/*
 * Declares the GDI functions needed to draw into a memory device context and copy the result to a
 * window: create a compatible DC and bitmap, select the bitmap, BitBlt, then free both.
 */
using System;
using System.Runtime.InteropServices;

namespace Nornenia.UI
{
	/// <summary>
	/// P/Invokes to gdi32.dll for painting the non-client area off-screen.
	/// </summary>
	internal static class Gdi32
	{
		public enum BitBltRop : uint
		{
			/// <summary>
			/// Copies source pixels to the destination unchanged.
			/// </summary>
			SRCCOPY = 0x00CC0020,
		}

		/// <summary>
		/// A DC from this call must be freed with DeleteDC, and a bitmap with DeleteObject.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int cx, int cy);

		[DllImport("gdi32.dll")]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr h);

		[DllImport("gdi32.dll")]
		public static extern bool BitBlt(IntPtr hdc, int x, int y, int cx, int cy, IntPtr hdcSrc, int x1, int y1, BitBltRop rop);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr ho);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteDC(IntPtr hdc);
	}
}
