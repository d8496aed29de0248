/*
 * Fills its client area with a two-colour linear gradient running from ForeColor to BackColor, in
 * the direction set by GradientDirection. One brush is cached in _gradientBrush. UpdateGradient
 * rebuilds it whenever the size, either colour or the direction changes, so OnPaint only fills the
 * area with it. Dispose releases the cached brush.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

namespace Nornenia.UI
{
	/// <summary>
	/// A control which draws a gradient line.
	/// </summary>
	public class GradientLine : Panel
	{
		private System.ComponentModel.Container components = null;
		private GradientDirection _direction;
		private LinearGradientBrush _gradientBrush = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="Nornenia.UI.GradientLine"/> class.
		/// </summary>
		public GradientLine()
		{
			InitializeComponent();
			// Painting is done here, double-buffered and repeated on every resize.
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();

				if (_gradientBrush != null)
				{
					_gradientBrush.Dispose();
					_gradientBrush = null;
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			// 
			// GradientLine
			// 
			this.Name = "GradientLine";
			this.Size = new System.Drawing.Size(288, 216);
		}

		/// <summary>
		/// Gets or sets the orientation of the gradient line.
		/// </summary>
		/// <value>The gradient direction.</value>
		[Category("Appearance")]
		[Description("The direction of the gradient line.")]
		public GradientDirection GradientDirection
		{
			get { return _direction; }
			set
			{
				if (_direction != value)
				{
					_direction = value;
					UpdateGradient();
					Invalidate();
				}
			}
		}

		protected override void OnResize(EventArgs e)
		{
			// The brush is built for a fixed ClientRectangle, so a new size needs a new brush.
			UpdateGradient();
			base.OnResize(e);
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged(e);
			UpdateGradient();
			Invalidate();
		}

		protected override void OnForeColorChanged(EventArgs e)
		{
			base.OnForeColorChanged(e);
			UpdateGradient();
			Invalidate();
		}

		private void UpdateGradient()
		{
			// A zero-width or zero-height rectangle would make LinearGradientBrush throw, so in
			// that case the previous brush is kept.
			if (ClientRectangle.Width == 0 || ClientRectangle.Height == 0)
				return;

			if (_gradientBrush != null)
			{
				_gradientBrush.Dispose();
				_gradientBrush = null;
			}

			// For WE, ForeColor is at factor 0 and the colour is halfway to BackColor at 75% of
			// the width. ForeColor therefore dominates the first three quarters: in a 200 px line
			// the midpoint is at x=150.
			Blend blend = new Blend();
			switch (_direction)
			{
				case GradientDirection.WE:
					_gradientBrush = new LinearGradientBrush(
						ClientRectangle, ForeColor, BackColor, LinearGradientMode.Horizontal);
					blend.Positions = new float[]	{0.0f,  0.75f, 1.0f};
					blend.Factors =		new float[]	{0.0f,  0.5f,  1.0f};
					break;
				// EW swaps the colours and moves the midpoint to 25%, a mirror image of WE: in 200
				// px the midpoint is at x=50 and ForeColor is strongest on the east side.
				case GradientDirection.EW:
					_gradientBrush = new LinearGradientBrush(
						ClientRectangle, BackColor, ForeColor, LinearGradientMode.Horizontal);
					blend.Positions = new float[]	{0.0f,  0.25f, 1.0f};
					blend.Factors =		new float[]	{0.0f,  0.5f,  1.0f};
					break;
				// NS and SN repeat the WE and EW blends along the vertical axis.
				case GradientDirection.NS:
					_gradientBrush = new LinearGradientBrush(
						ClientRectangle, ForeColor, BackColor, LinearGradientMode.Vertical);
					blend.Positions = new float[]	{0.0f,  0.75f, 1.0f};
					blend.Factors =		new float[]	{0.0f,  0.5f,  1.0f};
					break;
				case GradientDirection.SN:
					_gradientBrush = new LinearGradientBrush(
						ClientRectangle, BackColor, ForeColor, LinearGradientMode.Vertical);
					blend.Positions = new float[]	{0.0f,  0.25f, 1.0f};
					blend.Factors =		new float[]	{0.0f,  0.5f,  1.0f};
					break;
			}
			_gradientBrush.Blend = blend;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			e.Graphics.FillRectangle(_gradientBrush, ClientRectangle);
		}
	}
}
