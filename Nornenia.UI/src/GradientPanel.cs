/*
 * Paints a horizontal gradient from BgColor1 to BgColor2 behind its child controls, and the
 * designer treats it as a container. The brush is created lazily in OnPaint and then kept. The
 * colour setters only raise _colorsChanged, so the next paint pushes the new colours into the
 * existing brush. OnSizeChanged throws the brush away, so the next paint builds one for the new
 * bounds.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Nornenia.UI
{
	/// <summary>
	/// A container control which paints a horizontal two-colour gradient background.
	/// </summary>
	[Designer(typeof(ParentControlDesigner))]
	public class GradientPanel : Control
	{
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Index 0 is the left-hand colour and index 1 the right-hand colour.
		/// </summary>
		private Color[] _bgColors;
		private bool _colorsChanged;
		private LinearGradientBrush _bgBrush;
		private int _width;

		public GradientPanel()
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();

			_bgColors = new Color[]
				{
					Color.SlateGray,
					Color.Gainsboro
				};

			// The panel cannot be selected, so it never takes the focus itself.
			SetStyle(ControlStyles.Selectable, false);
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();

				if (_bgBrush != null)
					_bgBrush.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		/// <summary>
		/// Gets or sets the first color of the gradient.
		/// </summary>
		/// <value>The first color.</value>
		[DefaultValue(typeof(Color), "SlateGray")]
		public Color BgColor1
		{
			get { return _bgColors[0]; }
			set
			{
				if (value != _bgColors[0])
				{
					_bgColors[0] = value;
					_colorsChanged = true;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the second color of the gradient.
		/// </summary>
		/// <value>The second color.</value>
		[DefaultValue(typeof(Color), "Gainsboro")]
		public Color BgColor2
		{
			get { return _bgColors[1]; }
			set
			{
				if (value != _bgColors[1])
				{
					_bgColors[1] = value;
					_colorsChanged = true;
					Invalidate();
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			_width = Width;

			if (_bgBrush == null)
				_bgBrush = new LinearGradientBrush(ClientRectangle, _bgColors[0], _bgColors[1], LinearGradientMode.Horizontal);
			else if (_colorsChanged)
			{
				// The two-element array is handed over whole, with element 0 as the start colour.
				_bgBrush.LinearColors = _bgColors;
				_colorsChanged = false;
			}
			try
			{
				e.Graphics.FillRectangle(_bgBrush, ClientRectangle);
			}
			catch (Exception)
			{
				// If the fill throws, the brush is dropped so the next paint creates a new one.
				if (_bgBrush != null)
				{
					_bgBrush.Dispose();
					_bgBrush = null;
				}
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			if (_bgBrush != null)
			{
				// The brush was built for the old ClientRectangle, so it is disposed and OnPaint
				// builds a new one.
				_bgBrush.Dispose();
				_bgBrush = null;
			}
		}
	}
}
