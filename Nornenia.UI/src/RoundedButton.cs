using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Nornenia.UI
{
	/// <summary>
	/// A button whose corners are rounded by clipping its region to a rounded rectangle.
	/// </summary>
	public class RoundedButton : Button
	{
		private const int CornerDiameter = 8;

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			using (GraphicsPath path = new GraphicsPath())
			{
				int w = Width, h = Height, d = CornerDiameter;
				path.AddArc(0, 0, d, d, 180, 90);
				path.AddArc(w - d, 0, d, d, 270, 90);
				path.AddArc(w - d, h - d, d, d, 0, 90);
				path.AddArc(0, h - d, d, d, 90, 90);
				path.CloseFigure();
				Region = new System.Drawing.Region(path);
			}
		}
	}
}
