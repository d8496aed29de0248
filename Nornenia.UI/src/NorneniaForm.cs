/*
 * Turns a Windows Forms window into one that draws its own frame: caption bar, title, icon, outer
 * border and four caption buttons, with the window shape clipped to a region that rounds the top
 * corners. While CustomBorder is on, WndProc sends the non-client messages to virtual handlers.
 * WM_NCCALCSIZE shrinks the client area by the border width and caption height, WM_NCHITTEST maps
 * points to resize edges, caption or client, and WM_NCPAINT paints into a memory bitmap through
 * PaintNonClientArea. PaintNonClientArea also lays out the button bounds that the mouse handlers
 * hit-test, and those handlers share each button's Normal, Hover or Active state. A left press is
 * remembered in _activatedCaptionButton, and releasing it over the same button becomes a
 * WM_SYSCOMMAND. A "Classic View" system menu entry switches back to the border style saved in
 * _defaultFormBorderStyle.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Nornenia.UI
{
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;

	/// <summary>
	/// Form whose title bar and frame are drawn by this class instead of by Windows.
	/// </summary>
	public class NorneniaForm : Form
	{
		/// <summary>
		/// Command id of the Classic View menu entry; ToggleCustomBorder checks the item by the
		/// same id.
		/// </summary>
		private const int SC_CLASSICVIEW = 32;

		/// <summary>
		/// Adds 10 pixels of caption padding instead of 5 in UpdateCaptionHeight.
		/// </summary>
		private bool _mainForm;
		/// <summary>
		/// Border style the form had before the constructor forced None; CustomBorder restores it
		/// and IsSizable reads it.
		/// </summary>
		private FormBorderStyle _defaultFormBorderStyle;
		private Image _image;
		private bool _paintImage;
		/// <summary>
		/// Fixed slots that other members use by index: 0 close, 1 maximize, 2 restore, 3 minimize.
		/// PaintNonClientArea lays them out right to left in index order, so close is rightmost.
		/// </summary>
		private CaptionButton[] _buttons;
		/// <summary>
		/// Height in pixels of the painted caption; it feeds NCCALCSIZE, hit testing, painting and
		/// SetClientSizeCore alike.
		/// </summary>
		private int _captionHeight;
		/// <summary>
		/// Picks caption color and title brush; flipped only by OnActivated and OnDeactivate.
		/// </summary>
		private bool _active;
		/// <summary>
		/// Keeps HookMouseEvent from registering again on every mouse move while tracking is
		/// already requested.
		/// </summary>
		private bool _trackingMouse;
		/// <summary>
		/// Built once on first hover with the window handle and reused after that.
		/// </summary>
		private User32.TRACKMOUSEEVENT _tme;
		/// <summary>
		/// Button under the current left press; set on press, cleared on release or when the
		/// pointer leaves the frame.
		/// </summary>
		private CaptionButton _activatedCaptionButton;

		/// <summary>
		/// Defaults to a secondary form with the smaller caption padding.
		/// </summary>
		public NorneniaForm()
			: this(false)
		{
		}

		/// <summary>
		/// Read by CreateParams, so it must hold its value before the handle is created.
		/// </summary>
		private bool _customBorder = true;
		private int _borderWidth = 1;
		private int _cornerRadius = 1;

		/// <summary>
		/// 0x72 is 114, matching the DefaultValue on ActiveCaptionColor.
		/// </summary>
		private Color _activeCaptionColor = Color.FromArgb(0, 0x72, 206);
		private Color _inactiveCaptionColor = Color.LightGray;

		public NorneniaForm(bool mainForm)
		{
			// UserPaint and AllPaintingInWmPaint make the form paint itself, and ResizeRedraw
			// repaints the client area on every resize.
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true);
			_mainForm = mainForm;
			// Needs the current Font, so a later font change recomputes it in OnFontChanged.
			UpdateCaptionHeight();
			var asm = typeof(NorneniaForm).Assembly;

			_buttons = new CaptionButton[4];

			// Minimize sits in the last slot, so it ends up leftmost in the layout.
			_buttons[3] = new CaptionButton(User32.SysCommand.SC_MINIMIZE);
			var appearance = new CaptionButtonAppearance();
			appearance.ImageNormal = Image.FromStream(asm.GetManifestResourceStream(@"Nornenia.UI.NorneniaForm.Images.Minimize.png"));
			appearance.ImageHover = Image.FromStream(asm.GetManifestResourceStream(@"Nornenia.UI.NorneniaForm.Images.MinimizeHot.png"));
			appearance.ImageActive = Image.FromStream(asm.GetManifestResourceStream(@"Nornenia.UI.NorneniaForm.Images.MinimizePressed.png"));
			appearance.ImageDisabled = Image.FromStream(asm.GetManifestResourceStream(@"Nornenia.UI.NorneniaForm.Images.MinimizeDisabled.png"));
			_buttons[3].Appearance = appearance;
			_buttons[3].Text = "Minimize";

			// Starts hidden; OnResize swaps it with maximize when the window is maximized and back
			// when it is not.
			_buttons[2] = new CaptionButton(User32.SysCommand.SC_RESTORE);
			_buttons[2].Visible = false;
			appearance = new CaptionButtonAppearance();
			appearance.ImageNormal = Image.FromStream(asm.GetManifestResourceStream(@"Nornenia.UI.NorneniaForm.Images.Restore.png"));
			appearance.ImageHover = Image.FromStream(asm.GetManifestResourceStream(@"Nornenia.UI.NorneniaForm.Images.RestoreHot.png"));
			appearance.ImageActive = Image.FromStream(asm.GetManifestResourceStream(@"Nornenia.UI.NorneniaForm.Images.RestorePressed.png"));
			appearance.ImageDisabled = Image.FromStream(asm.GetManifestResourceStream(@"Nornenia.UI.NorneniaForm.Images.RestoreDisabled.png"));
			_buttons[2].Appearance = appearance;
			_buttons[2].Text = "Restore Down";

			_buttons[1] = new CaptionButton(User32.SysCommand.SC_MAXIMIZE);
			appearance = new CaptionButtonAppearance();
			appearance.ImageNormal = Image.FromStream(asm.GetManifestResourceStream(@"Nornenia.UI.NorneniaForm.Images.Maximize.png"));
			appearance.ImageHover = Image.FromStream(asm.GetManifestResourceStream(@"Nornenia.UI.NorneniaForm.Images.MaximizeHot.png"));
			appearance.ImageActive = Image.FromStream(asm.GetManifestResourceStream(@"Nornenia.UI.NorneniaForm.Images.MaximizePressed.png"));
			appearance.ImageDisabled = Image.FromStream(asm.GetManifestResourceStream(@"Nornenia.UI.NorneniaForm.Images.MaximizeDisabled.png"));
			_buttons[1].Appearance = appearance;
			_buttons[1].Text = "Maximize";

			_buttons[0] = new CaptionButton(User32.SysCommand.SC_CLOSE);
			appearance = new CaptionButtonAppearance();
			appearance.ImageNormal = Image.FromStream(asm.GetManifestResourceStream(@"Nornenia.UI.NorneniaForm.Images.Close.png"));
			appearance.ImageHover = Image.FromStream(asm.GetManifestResourceStream(@"Nornenia.UI.NorneniaForm.Images.CloseHot.png"));
			appearance.ImageActive = Image.FromStream(asm.GetManifestResourceStream(@"Nornenia.UI.NorneniaForm.Images.ClosePressed.png"));
			appearance.ImageDisabled = Image.FromStream(asm.GetManifestResourceStream(@"Nornenia.UI.NorneniaForm.Images.CloseDisabled.png"));
			_buttons[0].Appearance = appearance;
			_buttons[0].Text = "Close";

			// The style is saved before being set to None; saving it afterwards would store None
			// and make IsSizable and Classic View lose the real style.
			_defaultFormBorderStyle = FormBorderStyle;
			FormBorderStyle = FormBorderStyle.None;
		}

		/// <summary>
		/// Disposes the assigned Image after the base form, so the form owns any image given to the
		/// Image property.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (_image != null)
			{
				_image.Dispose();
				_image = null;
			}
		}

		protected override CreateParams CreateParams
		{
			get
			{
				// Clears the WS_CAPTION bits so Windows draws no title bar of its own;
				// CustomBorder calls UpdateStyles so this getter is read again.
				CreateParams baseParams = base.CreateParams;

				if (_customBorder)
					baseParams.Style &= ~(int)WindowStyles.WS_CAPTION;

				return baseParams;
			}
		}

		/// <summary>
		/// While maximized, a new value is dropped entirely, not saved for later, because slot 1 is
		/// then hidden in favor of restore.
		/// </summary>
		public new bool MaximizeBox
		{
			get
			{
				return base.MaximizeBox;
			}
			set
			{
				if (this.WindowState != FormWindowState.Maximized)
				{
					_buttons[1].Visible = value;
					base.MaximizeBox = value;
				}
			}
		}

		public new bool MinimizeBox
		{
			get
			{
				return base.MinimizeBox;
			}
			set
			{
				_buttons[3].Visible = value;
				base.MinimizeBox = value;
			}
		}

		public new bool ControlBox
		{
			get
			{
				return base.ControlBox;
			}
			set
			{
				_buttons[0].Visible = value;
				base.ControlBox = value;
			}
		}

		[Category("Appearance")]
		[DefaultValue(null)]
		public Image Image
		{
			get
			{
				return _image;
			}
			// A non-null image also becomes the form Icon through an HICON taken from a temporary
			// Bitmap copy. Setting null keeps the current Icon.
			set
			{
				if (_image != value)
				{
					_image = value;

					if (_image != null)
					{
						using (var bitmap = new Bitmap(_image))
						{
							Icon = Icon.FromHandle(bitmap.GetHicon());
						}
					}

					NcInvalidate();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(false)]
		public bool PaintImage
		{
			get
			{
				return _paintImage;
			}
			set
			{
				if (value != _paintImage)
				{
					_paintImage = value;
					NcInvalidate();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(true)]
		public bool CustomBorder
		{
			get
			{
				return _customBorder;
			}
			set
			{
				// Turning it off clears the rounded Region, and turning it back on rebuilds that
				// region only at the next OnResize. UpdateStyles makes Windows re-read
				// CreateParams.
				if (value != _customBorder)
				{
					_customBorder = value;
					FormBorderStyle = (_customBorder ? FormBorderStyle.None : _defaultFormBorderStyle);
					Region = null;
					UpdateStyles();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(1)]
		public int CornerRadius
		{
			get
			{
				return _cornerRadius;
			}
			set
			{
				if (value != _cornerRadius)
				{
					_cornerRadius = value;

					// The window region depends on the radius, so it is rebuilt before the
					// repaint.
					RecreateBounds();
					NcInvalidate();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(1)]
		public int BorderWidth
		{
			get
			{
				return _borderWidth;
			}
			set
			{
				if (value != _borderWidth)
				{
					_borderWidth = value;
					NcInvalidate();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(typeof(Color), "0, 114, 206")]
		public Color ActiveCaptionColor
		{
			get
			{
				return _activeCaptionColor;
			}
			set
			{
				if (value != _activeCaptionColor)
				{
					_activeCaptionColor = value;
					NcInvalidate();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(typeof(Color), "LightGray")]
		public Color InactiveCaptionColor
		{
			get
			{
				return _inactiveCaptionColor;
			}
			set
			{
				if (value != _inactiveCaptionColor)
				{
					_inactiveCaptionColor = value;
					NcInvalidate();
				}
			}
		}

		/// <summary>
		/// Asks for hover and leave notices for the non-client area, so WM_NCMOUSELEAVE arrives and
		/// OnNcMouseLeave can reset button states.
		/// </summary>
		private void HookMouseEvent()
		{
			if (!_trackingMouse)
			{
				_trackingMouse = true;

				if (_tme == null)
				{
					_tme = new User32.TRACKMOUSEEVENT(this.Handle, (uint)(User32.TrackMouseEventFlags.TME_HOVER | User32.TrackMouseEventFlags.TME_LEAVE | User32.TrackMouseEventFlags.TME_NONCLIENT));
				}

				User32.TrackMouseEvent(_tme);
			}
		}

		private void UnhookMouseEvent()
		{
			// Only clears the flag, so the next hover registers again; Windows ends leave tracking
			// itself once it posts the leave message.
			_trackingMouse = false;
		}

		/// <summary>
		/// Size that SC_RESTORE puts back; OnLoad saves it, and so does OnSysCommand before a move,
		/// minimize or maximize.
		/// </summary>
		private Size _currentSize = System.Drawing.Size.Empty;

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			_currentSize = this.Size;
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			// The title is drawn in the non-client area, which a normal Invalidate would not
			// repaint.
			if (_customBorder)
				NcInvalidate();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			if (_customBorder)
			{
				int oldCaptionHeight = _captionHeight;
				UpdateCaptionHeight();
				// Grows the window by the caption change so the client area keeps its size. With a
				// main form, font height 15 gives 15+7+10=32 and font height 20 gives 20+10+10=40,
				// so Height grows by 8.
				Height += _captionHeight - oldCaptionHeight;
				NcInvalidate();
			}
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			if (_customBorder && !_active)
			{
				_active = true;
				NcInvalidate();
			}
		}

		protected override void OnDeactivate(EventArgs e)
		{
			base.OnDeactivate(e);
			if (_customBorder && _active)
			{
				_active = false;
				NcInvalidate();
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (!_customBorder)
				return;

			// Keeps the clipping region in step with the new Bounds size.
			RecreateBounds();

			if (WindowState == FormWindowState.Maximized)
			{
				// Finds the shell taskbar window and shows it. The borderless window is then moved
				// to the working area so it does not cover the taskbar. If either call fails, the
				// method returns before the button swap.
				IntPtr taskBar = User32.FindWindow("Shell_TrayWnd", null);
				if (taskBar != IntPtr.Zero && User32.IsWindow(taskBar))
				{
                    if (!User32.ShowWindow(taskBar, User32.ShowWindowCommand.SW_SHOW))
                        return;

					Rectangle rc = SystemInformation.WorkingArea;
					if (!User32.MoveWindow(this.Handle, rc.X, rc.Y, rc.Width, rc.Height, true))
						return;
				}

				// Swaps only while the pair still shows the unmaximized layout, so repeated resize
				// events do not repaint again.
				if (_buttons != null && _buttons[1].Visible && !_buttons[2].Visible)
				{
					_buttons[1].Visible = false;
					_buttons[2].Visible = true;

					NcInvalidate();
				}
			}
			else
			{
				if (_buttons != null && !_buttons[1].Visible && _buttons[2].Visible)
				{
					_buttons[1].Visible = true;
					_buttons[2].Visible = false;

					NcInvalidate();
				}
			}
		}

		private void RecreateBounds()
		{
			using (GraphicsPath path = new GraphicsPath())
			{
				int x = Bounds.Width;
				int y = Bounds.Height;

				// r is the arc diameter. The top two corners are arcs and the bottom corners stay
				// square; with radius 1, r is 2 and the corners are barely rounded.
				int r = _cornerRadius << 1;

				path.AddArc(-1, -1, r, r, 180, 90);  // topleft
				path.AddLine(_cornerRadius, 0, x, 0);  // top
				path.AddArc(x - r + 1, -1, r, r, 270, 90);  // topright         
				path.AddLine(x, _cornerRadius, x, y);  // right
				path.AddLine(x, y, 0, y);  // bottom
				path.AddLine(0, y, 0, _cornerRadius);  // left

				Region = new Region(path);
			}
		}

		/// <summary>
		/// Repaints one button straight into the window DC outside WM_NCPAINT for quick state
		/// changes. It uses the Bounds last set by PaintNonClientArea, and the DC is released even
		/// if drawing throws.
		/// </summary>
		private void DrawCaptionButton(CaptionButton button)
		{
			IntPtr hDC = IntPtr.Zero;

			try
			{
				hDC = User32.GetWindowDC(this.Handle);
				if (hDC != IntPtr.Zero)
				{
					using (Graphics g = Graphics.FromHdc(hDC))
					{
						CaptionButton.Draw(g, button);
					}
				}
			}
			finally
			{
				if (hDC != IntPtr.Zero)
				{
					User32.ReleaseDC(this.Handle, hDC);
				}
			}
		}

		private Rectangle IconBounds
		{
			get
			{
				int w = SystemInformation.SmallIconSize.Width;
				int h = SystemInformation.SmallIconSize.Height;
				// Small icon at x 5, centered in the caption: caption 32 and icon height 16 give y
				// = 8.
				return new Rectangle(5, (_captionHeight - h) >> 1, w, h);
			}
		}

		private void UpdateCaptionHeight()
		{
			// Font height plus half of it, rounded down, plus padding: font 15 on a secondary form
			// gives 15+7+5=27.
			_captionHeight = this.Font.Height + (this.Font.Height >> 1) + (_mainForm ? 10 : 5);
		}

		private void NcInvalidate()
		{
            if (this.Handle != IntPtr.Zero)
            {
                // RDW_FRAME with RDW_UPDATENOW invalidates the frame and repaints it at once, so
                // WM_NCPAINT runs before this returns.
                User32.RedrawWindow(this.Handle, IntPtr.Zero, IntPtr.Zero, User32.RedrawWindowFlags.RDW_INVALIDATE | User32.RedrawWindowFlags.RDW_UPDATENOW | User32.RedrawWindowFlags.RDW_FRAME);
            }
        }

		private void ShowSystemMenu(Point pt)
		{
			const int WM_POPUPSYSTEMMENU = 0x313;
			// pt must be in screen coordinates. lParam packs y into the high 16 bits and x into
			// the low 16 bits, and the message goes through this form's WndProc to the base
			// handler.
			Message msg = Message.Create(this.Handle, WM_POPUPSYSTEMMENU, IntPtr.Zero, new IntPtr(pt.Y << 16 | pt.X & 0xffff));
			WndProc(ref msg);
		}

		private CaptionButton GetCaptionButtonAt(Point pt)
		{
			// NOTE: Don't use PointF here or strange rounding errors will occur

			int x = pt.X;
			int y = pt.Y;

			// Hidden buttons are skipped, so stale bounds of a hidden restore or maximize button
			// never match.
			for (int i = 0; i < _buttons.Length; i++)
			{
				if (_buttons[i].Visible)
				{
					if (_buttons[i].Bounds.Contains(x, y))
					return _buttons[i];
				}
			}

			return null;
		}

		private CaptionButton GetCaptionButtonByState(params CaptionButtonState[] state)
		{
			// Buttons form the outer loop, so the lowest index wins even when a later state in the
			// list matches an earlier button.
			for (int i = 0; i < _buttons.Length; i++)
			{
				for (int j = 0; j < state.Length; j++)
				{
					if (_buttons[i].State == state[j])
					return _buttons[i];
				}
			}

			return null;
		}

		private Point PointToWindow(int dw)
		{
			// Point(int) takes x from the low word and y from the high word of the screen position
			// in lParam. Subtracting the form location makes it window-relative: screen (1210,
			// 330) with Bounds at (1000, 300) gives (210, 30).
			Point pt = new Point(dw);
			pt.Offset(-Bounds.X, -Bounds.Y);

			return pt;
		}

		private User32.NCHITTEST TestNonClientArea(Point pt)
		{
			// NOTE: Don't use PointF here or strange rounding errors will occur

			int x = pt.X;
			int y = pt.Y;
			int w = Bounds.Width;
			int h = Bounds.Height;

			// Resize grip thickness in pixels along every edge.
			int boxHeight = 5;

			// Top Left
			if (x < boxHeight && y < this._captionHeight)
			return User32.NCHITTEST.HTTOPLEFT;

			// Top Right
			if (x > (w - boxHeight) && y < _captionHeight)
			return User32.NCHITTEST.HTTOPRIGHT;

			// Bottom Right
			if (x > (w - boxHeight) && y > (h - boxHeight))
			return User32.NCHITTEST.HTBOTTOMRIGHT;

			// Bottom Left
			if (x < boxHeight && y > (h - boxHeight))
			return User32.NCHITTEST.HTBOTTOMLEFT;

			// Top
			if (y < boxHeight)
			return User32.NCHITTEST.HTTOP;

			// Right
			if (x > (w - boxHeight))
			return User32.NCHITTEST.HTRIGHT;

			// Bottom
			if (y > (h - boxHeight))
			return User32.NCHITTEST.HTBOTTOM;

			// Left
			if (x < boxHeight)
			return User32.NCHITTEST.HTLEFT;

			// Caption buttons sit inside this area, so the pointer over them yields HTCAPTION.
			// Their clicks and moves then arrive as WM_NC* messages. The checks run from corners
			// to edges to caption, so earlier zones win: with width 400 and caption 32, (398, 20)
			// is HTTOPRIGHT, not HTCAPTION.
			if (y < _captionHeight)
			return User32.NCHITTEST.HTCAPTION;

			return User32.NCHITTEST.HTCLIENT;
		}

		private bool IsSizable
		{
			get
			{
				// The custom border sets FormBorderStyle to None, so the kept designer style is asked.
				return (_defaultFormBorderStyle == FormBorderStyle.Sizable || _defaultFormBorderStyle == FormBorderStyle.SizableToolWindow);
			}
		}

		private void ToggleCustomBorder()
		{
			// The setter swaps the frame. The menu item is then checked when the classic frame is
			// showing and unchecked when the custom one is.
			CustomBorder = !_customBorder;
			const int MF_CHECKED = 0x00000008;
			const int MF_UNCHECKED = 0x00000000;
			var hMenu = User32.GetSystemMenu(Handle, false);
			User32.CheckMenuItem(hMenu, SC_CLASSICVIEW, (User32.MenuFlags)(MF_UNCHECKED | ((_customBorder ? MF_UNCHECKED : MF_CHECKED))));
		}

		protected virtual void OnNcMouseLeave(ref Message m)
		{
			// Returns every hovered or pressed button to Normal, because no move message will come
			// once the pointer has left.
			for (int i = 0; i < _buttons.Length; i++)
			{
				if (_buttons[i].State != CaptionButtonState.Normal)
				{
					_buttons[i].State = CaptionButtonState.Normal;
					DrawCaptionButton(_buttons[i]);
				}
			}

			// Clearing the press means a release after leaving the frame fires no command.
			_activatedCaptionButton = null;
			UnhookMouseEvent();
			m.Result = IntPtr.Zero;
		}

		protected virtual void OnNcPaint(ref Message m)
		{
			IntPtr hWnd = m.HWnd;
			IntPtr hRgn = m.WParam;

			User32.RECT rc = new User32.RECT();

			// Returns before the try, so on these two exits m.Result is left as it was. Every
			// later path sets it to zero in the outer finally.
			if (!User32.GetWindowRect(hWnd, ref rc))
			return;

			Rectangle windowRect = new Rectangle(0, 0, rc.right - rc.left, rc.bottom - rc.top);

			if (windowRect.Width == 0 || windowRect.Height == 0)
			return;

			Region region = null;
			IntPtr hDC = IntPtr.Zero;

			try
			{
				// A wParam of 1 stands for the whole frame; any other value is taken as a region
				// handle and wrapped, then disposed at the end.
				if ((int)hRgn != 1)
				{
					region = Region.FromHrgn(hRgn);
				}

				hDC = User32.GetWindowDC(this.Handle);
				if (hDC == IntPtr.Zero)
				    return;

				IntPtr memDC = Gdi32.CreateCompatibleDC(hDC);
				IntPtr memBitmap = Gdi32.CreateCompatibleBitmap(hDC, windowRect.Width, windowRect.Height);

				try
				{
					Gdi32.SelectObject(memDC, memBitmap);
					// Copies what is on screen into the bitmap first, so pixels outside the clip
					// survive the blit back. Painting off screen and copying once avoids flicker.
					Gdi32.BitBlt(memDC, 0, 0, windowRect.Width, windowRect.Height, hDC, 0, 0, Gdi32.BitBltRop.SRCCOPY);

					using (Graphics g = Graphics.FromHdc(memDC))
					{
						using (Region clipRegion = new Region(windowRect))
						{
						    // Must match the inset used by OnNcCalcSize: a 400x300 window with
						    // border 1 and caption 32 excludes (1, 32, 398, 267), so only the
						    // frame is painted.
						    Rectangle clientRect = new Rectangle(
						                                         windowRect.X + _borderWidth,
						                                         windowRect.Y + _captionHeight,
						                                         windowRect.Width - (_borderWidth << 1),
						                                         windowRect.Height - _borderWidth - _captionHeight);
						    clipRegion.Exclude(clientRect);

						    g.Clip = clipRegion;
						    PaintNonClientArea(g);
						}
					}

					Gdi32.BitBlt(hDC, 0, 0, windowRect.Width, windowRect.Height, memDC, 0, 0, Gdi32.BitBltRop.SRCCOPY);
				}
				finally
				{
					// The DC goes first, so the bitmap is no longer selected into it.
					Gdi32.DeleteDC(memDC);
					Gdi32.DeleteObject(memBitmap);
				}
			}
			finally
			{
				m.Result = IntPtr.Zero;

				if (hDC != IntPtr.Zero)
				{
					User32.ReleaseDC(hWnd, hDC);
				}

				if (region != null)
				{
					region.Dispose();
				}
			}
		}

		protected virtual void OnNcCalcSize(ref Message m)
		{
			// With wParam FALSE, lParam points at one RECT. With TRUE, it points at
			// NCCALCSIZE_PARAMS whose first rectangle is the proposed window rect. Either way, the
			// rectangle is shrunk to the client area and written back in place.
			if (m.WParam == User32.FALSE)
			{
				var rc = (User32.RECT)m.GetLParam(typeof(User32.RECT));

				// Window rect (0, 0, 400, 300) with border 1 and caption 32 becomes client (1, 32,
				// 399, 299).
				rc.left += _borderWidth;
				rc.top += _captionHeight;
				rc.right -= _borderWidth;
				rc.bottom -= _borderWidth;

				Marshal.StructureToPtr(rc, m.LParam, false);
			}
			else if (m.WParam == User32.TRUE)
			{
				var nccsp = (User32.NCCALCSIZE_PARAMS)m.GetLParam(typeof(User32.NCCALCSIZE_PARAMS));

				nccsp.rgrc0.left += _borderWidth;
				nccsp.rgrc0.top += _captionHeight;
				nccsp.rgrc0.right -= _borderWidth;
				nccsp.rgrc0.bottom -= _borderWidth;

				Marshal.StructureToPtr(nccsp, m.LParam, false);
			}

			m.Result = IntPtr.Zero;
		}

		protected virtual void OnSysCommand(ref Message m)
		{
			switch ((User32.SysCommand)m.WParam.ToInt32())
			{
			// Move, minimize and maximize save the current size first, so a later SC_RESTORE can
			// put it back.
			case User32.SysCommand.SC_MOVE:
				_currentSize = Size;
				base.WndProc(ref m);
				break;
			// Handled here and not passed on, because the base procedure does not know this
			// command.
			case User32.SysCommand.SC_CLASSICVIEW:
				ToggleCustomBorder();
				m.Result = IntPtr.Zero;
				break;
			case User32.SysCommand.SC_MINIMIZE:
				_currentSize = Size;
				base.WndProc(ref m);
				break;
			case User32.SysCommand.SC_MAXIMIZE:
				_currentSize = Size;
				base.WndProc(ref m);
				break;
			case User32.SysCommand.SC_RESTORE:
				// The saved size is applied before the base handler restores the window.
				Size = _currentSize;
				base.WndProc(ref m);
				break;
			default:
				base.WndProc(ref m);
				break;
			}
		}

		protected virtual void OnNcMouseMove(ref Message m)
		{
            Point pt = PointToWindow((int)m.LParam);
            // Looks up the previously highlighted button before deciding what the pointer is over
            // now.
            CaptionButton hoverButton = GetCaptionButtonByState(CaptionButtonState.Hover, CaptionButtonState.Active);

            CaptionButton button = GetCaptionButtonAt(pt);

            if (button != null)
            {
                // Moving back onto the button still being pressed shows it pressed again instead
                // of merely hovered.
                if (button == _activatedCaptionButton)
                {
                    _activatedCaptionButton.State = CaptionButtonState.Active;
                    DrawCaptionButton(_activatedCaptionButton);
                }
                else if (button != hoverButton)
                {
                    button.State = CaptionButtonState.Hover;
                    DrawCaptionButton(button);

                    if (hoverButton != null)
                    {
                        hoverButton.State = CaptionButtonState.Normal;
                        DrawCaptionButton(hoverButton);
                    }

                    HookMouseEvent();
                }
            }
            else
            {
                // Leaving all buttons while one is lit unlights it and lets the next hover
                // register tracking again.
                if (hoverButton != null)
                {
                    hoverButton.State = CaptionButtonState.Normal;
                    DrawCaptionButton(hoverButton);
                    UnhookMouseEvent();
                }
            }

            m.Result = IntPtr.Zero;
		}

		protected virtual void OnNcHitTest(ref Message m)
		{
            Point pt = PointToWindow((int)m.LParam);
            // Every point in the window gets one of the codes from TestNonClientArea, client area
            // included.
            m.Result = (IntPtr)TestNonClientArea(pt);
		}

		protected virtual void OnNcLeftButtonDoubleClick(ref Message m)
		{
            // Only resizable frames toggle size. Others pass the double-click to the base handler.
            if (IsSizable)
            {
                var pt = PointToWindow((int)m.LParam);
                if (TestNonClientArea(pt) == User32.NCHITTEST.HTCAPTION)
                {
                    // Sent through WndProc so it passes OnSysCommand and its size bookkeeping.
                    Message msg = Message.Create(m.HWnd, (int)WindowMessages.WM_SYSCOMMAND, new IntPtr((int)(WindowState == FormWindowState.Maximized ? User32.SysCommand.SC_RESTORE : User32.SysCommand.SC_MAXIMIZE)), IntPtr.Zero);
                    WndProc(ref msg);
                }

                m.Result = IntPtr.Zero;
            }
            else
                base.WndProc(ref m);
		}

		protected virtual void OnNcRightButtonDown(ref Message m)
		{
            // The menu opens only over bare caption, not while a button is hovered or pressed.
            // lParam is already in screen coordinates, so it is passed on unchanged.
            if (TestNonClientArea(PointToWindow((int)m.LParam)) == User32.NCHITTEST.HTCAPTION &&
                GetCaptionButtonByState(CaptionButtonState.Hover) == null && GetCaptionButtonByState(CaptionButtonState.Active) == null)
            {
                ShowSystemMenu(new Point((int)m.LParam));
                m.Result = IntPtr.Zero;
            }
            else
                base.WndProc(ref m);
		}

		protected virtual void OnNcLeftButtonDown(ref Message m)
		{
            var iconBounds = IconBounds;
            // The icon area is tested whether or not an image is painted. The menu opens at the
            // top-left of the client area in screen coordinates.
            if (iconBounds.Contains(PointToWindow((int)m.LParam)))
            {
                ShowSystemMenu(new Point(_borderWidth + Bounds.X, _captionHeight + Bounds.Y));
                m.Result = System.IntPtr.Zero;
            }
            else
            {
                // Only a hovered button can be pressed. With none, the base handler starts the
                // caption drag or frame resize.
                _activatedCaptionButton = GetCaptionButtonByState(CaptionButtonState.Hover);
                if (_activatedCaptionButton != null)
                {
                    _activatedCaptionButton.State = CaptionButtonState.Active;
                    DrawCaptionButton(_activatedCaptionButton);
                    m.Result = IntPtr.Zero;
                }
                else
                    base.WndProc(ref m);
            }
		}

		protected virtual void OnNcLeftButtonUp(ref Message m)
		{
			if (_activatedCaptionButton != null)
			{
				// The button is drawn Normal first, so a release outside it cancels the press with
				// no command.
				_activatedCaptionButton.State = CaptionButtonState.Normal;
				DrawCaptionButton(_activatedCaptionButton);

				// A release on the pressed button sends its system command back through WndProc, so
				// it passes through OnSysCommand and its size bookkeeping.
				if (GetCaptionButtonAt(PointToWindow((int)m.LParam)) == _activatedCaptionButton)
				{
					var msg = Message.Create(m.HWnd, (int)WindowMessages.WM_SYSCOMMAND, new IntPtr((int)_activatedCaptionButton.SysCommand), IntPtr.Zero);
					WndProc(ref msg);
				}

				m.Result = IntPtr.Zero;
				_activatedCaptionButton = null;
			}
			else
			{
				base.WndProc(ref m);
			}
		}

		protected override void WndProc(ref Message m)
		{
			// With the classic frame only the Classic View command is caught, and it is still
			// passed to the base handler after toggling.
			if (!_customBorder)
			{
                // Checks if Menu was clicked
                if (m.Msg == (int)WindowMessages.WM_SYSCOMMAND && m.WParam.ToInt32() == SC_CLASSICVIEW)
                    ToggleCustomBorder();
                base.WndProc(ref m);
				return;
			}

			// Any message not listed, or any handler that calls base.WndProc itself, reaches
			// default Windows handling.
			switch (m.Msg)
			{
			case (int)WindowMessages.WM_SYSCOMMAND:
				OnSysCommand(ref m);
				break;
			case (int)WindowMessages.WM_NCCALCSIZE:
				OnNcCalcSize(ref m);
				break;
			case (int)WindowMessages.WM_NCPAINT:
                OnNcPaint(ref m);
				break;
			case (int)WindowMessages.WM_NCMOUSEMOVE:
                OnNcMouseMove(ref m);
				break;
			case (int)WindowMessages.WM_NCHITTEST:
                OnNcHitTest(ref m);
				break;
			case (int)WindowMessages.WM_NCLBUTTONDBLCLK:
				OnNcLeftButtonDoubleClick(ref m);
				break;
			case (int)WindowMessages.WM_NCRBUTTONDOWN:
				OnNcRightButtonDown(ref m);
				break;
			case (int)WindowMessages.WM_NCLBUTTONDOWN:
				OnNcLeftButtonDown(ref m);
				break;
			case (int)WindowMessages.WM_NCLBUTTONUP:
				OnNcLeftButtonUp(ref m);
				break;
			case (int)WindowMessages.WM_NCMOUSELEAVE:
				OnNcMouseLeave(ref m);
				break;
			default:
				base.WndProc(ref m);
				break;
			}
		}

		private void PaintNonClientArea(Graphics g)
		{
			// Inactive caption color comes from the inactive color adjusted by -20.
			Color captionColor = (_active ? _activeCaptionColor : Utils.AdjustColor(_inactiveCaptionColor, -20));
			// Frame gray underneath everything; parts not covered by the caption stay this color.
			g.Clear(Color.FromArgb(150, 150, 150));

			// Frame Rectangle
			Rectangle captionRect = new Rectangle(0, 0, Bounds.Width, _captionHeight);

			// Caption Background
			using (SolidBrush captionBrush = new SolidBrush(captionColor))
			{
				g.FillRectangle(captionBrush, captionRect);
			}

			// Button bounds are set here during painting, so hit testing and DrawCaptionButton
			// rely on at least one paint. With width 400 and 46-pixel close and maximize images,
			// close takes x 349 and maximize x 300, with 3-pixel gaps.
			int leftPosition = 5;
			int rightPosition = this.Bounds.Width - 5;
			for (int i = 0; i < _buttons.Length; i++)
			{
				var b = _buttons[i];

				if (b.Visible)
				{
					var image = b.Appearance.ImageNormal;

					var width = image.Width;
					rightPosition -= width;

					var height = image.Height;
					// The 1-pixel offset plus half the leftover height centers the image in the
					// caption.
					var y = 1 + ((_captionHeight - height) >> 1);

					b.Bounds = new Rectangle(rightPosition, y, width, height);
					rightPosition -= 3;
				}
			}

			using (Font captionFont = new Font(Font, FontStyle.Bold))
			{
				using (StringFormat captionFormat = new StringFormat(StringFormat.GenericDefault))
				{
					captionFormat.LineAlignment = StringAlignment.Center;
					captionFormat.Trimming = StringTrimming.EllipsisCharacter;
					captionFormat.FormatFlags = StringFormatFlags.NoWrap;
					var text = Text;

					if (_paintImage)
					{
						Rectangle imageBounds = IconBounds;

						if (_image != null)
						{
							Utils.DrawImage(g, _image, imageBounds, true);
						}
						else
						{
							g.DrawIcon(Icon, imageBounds);
						}

						// Moves the title past the icon: 5 + 16 + 2 = 23 for a 16-pixel icon.
						leftPosition += imageBounds.Width + (leftPosition >> 1);
					}

					// The title runs from after the icon to the left edge of the leftmost visible
					// button minus its gap, inset by the border width above and below.
					Rectangle titleRect = new Rectangle(leftPosition, _borderWidth, rightPosition - leftPosition, _captionHeight - (_borderWidth << 1));

					if (_active)
					{
						g.DrawString(text, captionFont, Brushes.White, titleRect, captionFormat);
					}
					else
					{
						// Inactive title text uses the inactive caption color adjusted by -100.
						using (Brush textBrush = new SolidBrush(Utils.AdjustColor(_inactiveCaptionColor, -100)))
						{
							g.DrawString(text, captionFont, textBrush, titleRect, captionFormat);
						}
					}
				}
			}

			// Buttons are drawn after the title so they sit on top of any long text.
			for (int i = 0; i < _buttons.Length; i++)
			{
				if (_buttons[i].Visible)
				{
					CaptionButton.Draw(g, _buttons[i]);
				}
			}

			using (Pen pen = new Pen(Color.FromArgb(150, 150, 150), 1))
			{
				pen.Alignment = PenAlignment.Inset;
				// The inset 1-pixel pen outlines the whole window edge over the caption fill.
				g.DrawRectangle(pen, 0, 0, Bounds.Width - 1, Bounds.Height - 1);
			}
		}

		protected override void SetClientSizeCore(int x, int y)
		{
			// Since Window size includes the border width and the height of the caption
			// and the ClientSize does not, we need to make these UpdateBounds calls to set the default client size                
			if (!_customBorder)
			{
				base.SetClientSizeCore(x, y);
				return;
			}

			// Client 284x261 with border 1 and caption 32 gives a window of 286x294. UpdateBounds
			// then records the client size directly.
			this.Size = new Size(x + (_borderWidth << 1), y + _captionHeight + _borderWidth);
			UpdateBounds(Location.X, Location.Y, Size.Width, Size.Height, x, y);
		}

		/// <summary>
		/// Since we modified the system menu to include a Classic View toggle we need to re-add it.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnHandleCreated(EventArgs e)
		{
			IntPtr hMenu = User32.GetSystemMenu(this.Handle, false);
			// Both inserts go to position 0, so the Classic View item ends up first with the
			// separator under it. Its check mark reflects the current CustomBorder.
			User32.InsertMenu(hMenu, 0, User32.MenuFlags.MF_BYPOSITION | User32.MenuFlags.MF_SEPARATOR, 0, null);
			const int MF_BYPOSITION = 0x00000400;
			const int MF_CHECKED = 0x00000008;
			const int MF_UNCHECKED = 0x00000000;
			const int MF_STRING = 0x00000000;
			User32.InsertMenu(hMenu, 0, (User32.MenuFlags)(MF_BYPOSITION | MF_STRING | (_customBorder ? MF_UNCHECKED : MF_CHECKED)), SC_CLASSICVIEW, "Classic View");
			base.OnHandleCreated(e);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			if (this.Owner != null)
			{
				// Hands focus back to the owning form once this one closes.
				this.Owner.Select();
			}
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NorneniaForm));
			this.SuspendLayout();
			this.ClientSize = new System.Drawing.Size(284, 261);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "NorneniaForm";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
