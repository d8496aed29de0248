/*
 * A menu bar control that paints its items left to right as centred text cells over a vertical
 * gradient and highlights the item under the pointer. On a left click it opens that item's context
 * menu beneath it. Item widths are measured and cached during painting, and mouse hit-testing
 * reads those cached widths, so an item has no usable width until the strip has painted once. The
 * gradient brushes are created lazily in OnPaint, recoloured by the colour setters and released in
 * Dispose.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Nornenia.UI
{	
	public class MenuStrip : Control
	{
		private Container components = null;
		private MenuStripItemCollection _items;
		private Color _normalColor1 = Color.FromArgb (232, 228, 220);
		private Color _normalColor2 = Color.FromArgb (212, 208, 200);
		private Color _highlightColor1 = Color.FromArgb (138, 159, 188);
		private Color _highlightColor2 = Color.FromArgb (108, 129, 158);
		private LinearGradientBrush _normalBrush,_highlightBrush;
		private StringFormat _stringFormat;
		private int _highlightedIndex = -1;
		/// <summary>
		/// This is true only while an item's menu is open, so leaving the control doesn't clear the
		/// highlight of the item whose menu is showing.
		/// </summary>
		private bool _menuActive;
		const int Spacing = 12;

		public MenuStrip()
		{
			InitializeComponent();
			
			// UserPaint with AllPaintingInWmPaint and DoubleBuffer does all painting in OnPaint
			// off-screen. ResizeRedraw repaints the whole strip on resize, so the gradient is
			// rebuilt at the new size.
			SetStyle (ControlStyles.UserPaint | 
				ControlStyles.ResizeRedraw | 
				ControlStyles.AllPaintingInWmPaint | 
				ControlStyles.DoubleBuffer, true);

			_items = new MenuStripItemCollection (this);
			_stringFormat = new StringFormat (StringFormat.GenericTypographic);
			_stringFormat.Alignment = StringAlignment.Center;
			_stringFormat.LineAlignment = StringAlignment.Center;
			_stringFormat.FormatFlags |= StringFormatFlags.NoClip;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
				if (_normalBrush!=null) _normalBrush.Dispose ();
				if (_highlightBrush!=null) _highlightBrush.Dispose ();
				if (_stringFormat!=null) _stringFormat.Dispose ();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		[DesignerSerializationVisibility (DesignerSerializationVisibility.Content)]
		public MenuStripItemCollection Items
		{
			get
			{
				return _items;
			}
		}

		[DefaultValue (typeof (Color), "232, 228, 220")]
		public Color NormalColor1
		{
			get 
			{
				return _normalColor1;
			}
			// Before the first paint no brush exists, so the new colour is only stored and picked
			// up when OnPaint builds the brush. After that, the live brush is recoloured and the
			// strip repainted; the other three setters work the same way.
			set
			{
				if (_normalColor1 != value)
				{
					_normalColor1 = value;
					if (_normalBrush!=null)
					{
						_normalBrush.LinearColors = new Color[]{_normalColor1, _normalColor2};
						Invalidate ();
					}
				}
			}
		}

		[DefaultValue (typeof (Color), "212, 208, 200")]
		public Color NormalColor2
		{
			get 
			{
				return _normalColor2;
			}
			set
			{
				if (_normalColor2 != value)
				{
					_normalColor2 = value;
					if (_normalBrush!=null)
					{
						_normalBrush.LinearColors = new Color[]{_normalColor1, _normalColor2};
						Invalidate ();
					}
				}
			}
		}

		[DefaultValue (typeof (Color), "138, 159, 188")]
		public Color HighlightColor1
		{
			get 
			{
				return _highlightColor1;
			}

			set
			{
				if (_highlightColor1 != value)
				{
					_highlightColor1 = value;
					if (_highlightBrush!=null)
					{
						_highlightBrush.LinearColors = new Color[]{_highlightColor1, _highlightColor2};
						Invalidate ();
					}
				}
			}
		}

		[DefaultValue (typeof (Color), "108, 129, 158")]
		public Color HighlightColor2
		{
			get 
			{
				return _highlightColor2;
			}
			set
			{
				if (_highlightColor2 != value)
				{
					_highlightColor2 = value;
					if (_highlightBrush!=null)
					{
						_highlightBrush.LinearColors = new Color[]{_highlightColor1, _highlightColor2};
						Invalidate ();
					}
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			Graphics g = e.Graphics;
			Rectangle rect = ClientRectangle;

			// Both brushes are built over the client rectangle at first paint and again when its
			// size changes; the colour setters only recolour them.
			if (_normalBrush==null || _normalBrush.Rectangle!=rect)
			{
				if (_normalBrush!=null) { _normalBrush.Dispose (); _highlightBrush.Dispose (); }
				// Blend factors give the share of the second colour at each position: the top is
				// NormalColor1, 30% down is fully NormalColor2, 70% down is back to NormalColor1,
				// and the bottom edge is halfway between them.
				Blend blend = new Blend();
				blend.Positions = new float[]{0f, .3f, .7f, 1f};
				blend.Factors = new float[]{0f, 1f, 0f, .5f};
				
				_normalBrush = new LinearGradientBrush (rect, _normalColor1, _normalColor2, LinearGradientMode.Vertical);
				_normalBrush.Blend = blend;


				_highlightBrush = new LinearGradientBrush (rect, _highlightColor1, _highlightColor2, LinearGradientMode.Vertical);
				_highlightBrush.Blend = blend;
			}

			g.FillRectangle (_normalBrush, rect);

			for (int i=0;i<_items.Count;i++)
			{
				string text = _items[i].Text;
				int width = _items[i].Width;

				// A negative width means the item hasn't been measured since it was created or its
				// text changed. The text width plus 24 pixels, 12 on each side of the centred
				// text, is cached on the item.
				if (width<0)
				{
					width = Utils.MeasureTextWidth (g, Font, text)+24;
					_items[i].Width = width;
				}
				rect.Width = width;
				if (i==_highlightedIndex)
				{
					g.FillRectangle (_highlightBrush, rect);
					g.DrawString (text, Font, SystemBrushes.HighlightText, rect, _stringFormat);
				}
				else
				{
					g.DrawString (text, Font, SystemBrushes.ControlText, rect, _stringFormat);
				}
				rect.X+=width;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);

			int dx = 0;
			int x = e.X;
			for (int i=0; i<_items.Count;i++)
			{
				// Walks the cached widths to find the cell under the pointer, testing only the
				// horizontal position: with widths 50 and 70, x = 80 falls in item 1 because 50 <
				// 80 < 120.
				if (x>dx && x<dx+_items[i].Width)
				{
					if (_highlightedIndex != i)
					{
						_highlightedIndex = i;
						Invalidate ();
					}
					return;
				}
				dx+=_items[i].Width;
			}
			if (_highlightedIndex>=0)
			{
				_highlightedIndex = -1;
				Invalidate ();
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave (e);
			if (!_menuActive)
			{
				if (_highlightedIndex>=0)
				{
					_highlightedIndex=-1;
					Invalidate ();
				}
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			if (e.Button== MouseButtons.Left)
			{
				if (_highlightedIndex >=0)
				{
					MenuStripItem item = _items[_highlightedIndex];
					if (item.Menu!=null)
					{
						// Sums the widths before the highlighted item to get its left edge: with
						// widths 50 and 70 and item 2 highlighted, the menu opens at x = 120, just
						// below the strip.
						int dx = 0;
						for (int i=0;i<_highlightedIndex;i++)
						{
							dx+=_items[i].Width;
						}
						// ContextMenu.Show returns only after the menu closes, so the flag covers
						// exactly the time the menu is open.
						_menuActive = true;
						item.Menu.Show (this, new Point (dx, ClientRectangle.Bottom));
						_menuActive = false;
					}
				}
			}
		}
	}
}
