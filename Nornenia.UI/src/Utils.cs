using System;
using System.Drawing;
using System.Windows.Forms;

namespace Nornenia.UI
{
	/// <summary>
	/// Colour, image and text helpers shared by the controls.
	/// </summary>
	internal static class Utils
	{
		/// <summary>
		/// Adds a to each RGB channel, clamped to 0..255; alpha is dropped to opaque.
		/// </summary>
		public static Color AdjustColor(Color c, int a)
		{
			if (a < 0)
			{
				return Color.FromArgb(Math.Max(0, c.R + a),
					Math.Max(0, c.G + a),
					Math.Max(0, c.B + a));
			}
			if (a > 0)
			{
				return Color.FromArgb(Math.Min(255, c.R + a),
					Math.Min(255, c.G + a),
					Math.Min(255, c.B + a));
			}
			return c;
		}

		/// <summary>
		/// Draws the image scaled into rect, greyed out when not enabled.
		/// </summary>
		public static void DrawImage(Graphics g, Image image, Rectangle rect, bool enabled)
		{
			if (enabled)
				g.DrawImage(image, rect);
			else
				ControlPaint.DrawImageDisabled(g, image, rect.X, rect.Y, Color.Transparent);
		}

		/// <summary>
		/// The size of text on one line, rounded up to whole pixels.
		/// </summary>
		public static Size MeasureText(Graphics g, Font font, string text)
		{
			return Size.Ceiling(g.MeasureString(text, font));
		}

		/// <summary>
		/// The size of text wrapped to the given width, rounded up to whole pixels.
		/// </summary>
		public static Size MeasureText(Graphics g, Font font, string text, int width)
		{
			return Size.Ceiling(g.MeasureString(text, font, width));
		}

		public static int MeasureTextWidth(Graphics g, Font font, string text)
		{
			return MeasureText(g, font, text).Width;
		}
	}
}
