/*
 * Checks NorneniaForm's custom frame by feeding window messages straight to WndProc through
 * FrameForm.Send and CommandForm.Mouse, which pack form-relative points into screen-coordinate
 * lParams. Reflection reaches the private caption buttons, the mouse-tracking flag and
 * PaintNonClientArea, which must run before button bounds are read. The tests pin down the
 * hit-test bands and client shrink of a 300 by 200 frame, the caption button press cycle and slot
 * layout, drawing by state, and the error dialog.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace Nornenia.UI.Tests
{
	/// <summary>
	/// NorneniaForm's frame rules, its caption buttons, and the error dialog built on it.
	/// </summary>
	public class FormTests
	{
		/// <summary>
		/// Reads the private button array by reflection; index 0 is the close button, whose release
		/// raises SC_CLOSE in the caption test.
		/// </summary>
		private static CaptionButton[] Buttons(NorneniaForm form)
		{
			return (CaptionButton[])typeof(NorneniaForm).GetField("_buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		[Fact]
		public void HitTestBandsPutCornersBeforeEdgesAndCaption()
		{
			using (var form = new JobTests.FrameForm())
			{
				form.Size = new Size(300, 200);
				form.Show();
				// On this 300 by 200 frame, (2, 20) lies in the left band yet reports the top-left
				// corner, so corners are tested first; y 28 is still caption and y 29 client,
				// while x 295 is client and x 296 the right edge.
				Assert.Equal((IntPtr)User32.NCHITTEST.HTTOPRIGHT, form.HitTest(297, 10));
				Assert.Equal((IntPtr)User32.NCHITTEST.HTTOPLEFT, form.HitTest(2, 20));
				Assert.Equal((IntPtr)User32.NCHITTEST.HTTOP, form.HitTest(150, 2));
				Assert.Equal((IntPtr)User32.NCHITTEST.HTCAPTION, form.HitTest(150, 28));
				Assert.Equal((IntPtr)User32.NCHITTEST.HTCLIENT, form.HitTest(150, 29));
				Assert.Equal((IntPtr)User32.NCHITTEST.HTLEFT, form.HitTest(4, 100));
				Assert.Equal((IntPtr)User32.NCHITTEST.HTCLIENT, form.HitTest(295, 100));
				Assert.Equal((IntPtr)User32.NCHITTEST.HTRIGHT, form.HitTest(296, 100));
				Assert.Equal((IntPtr)User32.NCHITTEST.HTBOTTOM, form.HitTest(150, 196));
				Assert.Equal((IntPtr)User32.NCHITTEST.HTBOTTOMLEFT, form.HitTest(2, 198));
			}
		}

		[Fact]
		public void CalcSizeShrinksTheClientByBorderAndCaption()
		{
			using (var form = new JobTests.FrameForm())
			{
				// Without TRUE in wParam the buffer holds a single RECT: 10, 20, 310, 220 becomes
				// 11, 49, 309, 219, a 1-pixel border on three sides and 29 pixels at the top.
				var rect = new User32.RECT { left = 10, top = 20, right = 310, bottom = 220 };
				IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(User32.NCCALCSIZE_PARAMS)));
				try
				{
					Marshal.StructureToPtr(rect, buffer, false);
					form.Send(WindowMessages.WM_NCCALCSIZE, User32.FALSE, buffer);
					rect = (User32.RECT)Marshal.PtrToStructure(buffer, typeof(User32.RECT));
					Assert.Equal(new[] { 11, 49, 309, 219 }, new[] { rect.left, rect.top, rect.right, rect.bottom });

					// With TRUE, rgrc0 is shrunk the same way: 0, 0, 300, 200 becomes 1, 29, 299,
					// 199, and the result must be zero.
					var nccsp = new User32.NCCALCSIZE_PARAMS { rgrc0 = new User32.RECT { right = 300, bottom = 200 } };
					Marshal.StructureToPtr(nccsp, buffer, false);
					Assert.Equal(IntPtr.Zero, form.Send(WindowMessages.WM_NCCALCSIZE, User32.TRUE, buffer));
					nccsp = (User32.NCCALCSIZE_PARAMS)Marshal.PtrToStructure(buffer, typeof(User32.NCCALCSIZE_PARAMS));
					Assert.Equal(new[] { 1, 29, 299, 199 }, new[] { nccsp.rgrc0.left, nccsp.rgrc0.top, nccsp.rgrc0.right, nccsp.rgrc0.bottom });
				}
				finally
				{
					Marshal.FreeHGlobal(buffer);
				}
			}
		}

		[Fact]
		public void ClientSizeAddsTheFrameAndClassicViewRestoresTheBorderStyle()
		{
			using (var form = new NorneniaForm(true))
			{
				form.ClientSize = new Size(284, 261);
				// 284 by 261 gains 2 in width and 30 in height, the same 1-pixel sides and
				// 29-pixel top as WM_NCCALCSIZE.
				Assert.Equal(new Size(286, 291), form.Size);
				Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
				// Turning the custom border off gives a sizable border; turning it on again
				// restores None.
				form.CustomBorder = false;
				Assert.Equal(FormBorderStyle.Sizable, form.FormBorderStyle);
				form.CustomBorder = true;
				Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
			}
		}

		internal class CommandForm : JobTests.FrameForm
		{
			public System.Collections.Generic.List<User32.SysCommand> Commands = new System.Collections.Generic.List<User32.SysCommand>();
			/// <summary>
			/// Records the command from wParam and skips the base handler, so the test only sees
			/// which command a caption button raised.
			/// </summary>
			protected override void OnSysCommand(ref Message m)
			{
				Commands.Add((User32.SysCommand)m.WParam.ToInt32());
			}
			public void Mouse(WindowMessages msg, Point pt)
			{
				// Adds Bounds, then packs y into the high word and x into the low word: with
				// Bounds at (100, 50), point (150, 10) becomes 60 << 16 | 250.
				Send(msg, IntPtr.Zero, new IntPtr((Bounds.Y + pt.Y) << 16 | (Bounds.X + pt.X)));
			}
		}

		[Fact]
		public void CaptionButtonsHoverUntilTheMouseLeavesAndRunOnlyWhenReleasedOnThem()
		{
			using (var form = new CommandForm { Size = new Size(300, 200) })
			using (var bmp = new Bitmap(300, 200))
			using (var g = Graphics.FromImage(bmp))
			{
				form.Show();
				// Painting the non-client area lays out the caption buttons, whose Bounds are read
				// straight after.
				typeof(NorneniaForm).GetMethod("PaintNonClientArea", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { g });
				CaptionButton close = Buttons(form)[0];
				Point onClose = new Point(close.Bounds.X + 2, close.Bounds.Y + 2), onCaption = new Point(150, 10);
				var tracking = typeof(NorneniaForm).GetField("_trackingMouse", BindingFlags.NonPublic | BindingFlags.Instance);

				form.Mouse(WindowMessages.WM_NCMOUSEMOVE, onClose);
				Assert.Equal(CaptionButtonState.Hover, close.State);
				form.Mouse(WindowMessages.WM_NCMOUSELEAVE, onCaption);
				Assert.Equal(CaptionButtonState.Normal, close.State);
				Assert.False((bool)tracking.GetValue(form));

				form.Mouse(WindowMessages.WM_NCMOUSEMOVE, onClose);
				form.Mouse(WindowMessages.WM_NCLBUTTONDOWN, onClose);
				Assert.Equal(CaptionButtonState.Active, close.State);
				// Pressed on close but released on the caption: no command is raised, so moving
				// off cancels the press.
				form.Mouse(WindowMessages.WM_NCMOUSEMOVE, onCaption);
				form.Mouse(WindowMessages.WM_NCLBUTTONUP, onCaption);
				Assert.Empty(form.Commands);

				form.Mouse(WindowMessages.WM_NCMOUSEMOVE, onClose);
				form.Mouse(WindowMessages.WM_NCLBUTTONDOWN, onClose);
				form.Mouse(WindowMessages.WM_NCLBUTTONUP, onClose);
				// Pressing and releasing on the button raises exactly one SC_CLOSE.
				Assert.Equal(User32.SysCommand.SC_CLOSE, Assert.Single(form.Commands));
			}
		}

		[Fact]
		public void HiddenBoxesLeaveTheirCaptionSlots()
		{
			using (var form = new NorneniaForm(true) { Size = new Size(300, 200) })
			using (var bmp = new Bitmap(300, 200))
			using (var g = Graphics.FromImage(bmp))
			{
				var paint = typeof(NorneniaForm).GetMethod("PaintNonClientArea", BindingFlags.NonPublic | BindingFlags.Instance);
				paint.Invoke(form, new object[] { g });
				CaptionButton[] buttons = Buttons(form);
				// Buttons 0, 1 and 3 sit 33 pixels apart from the right: 265, 232, 199.
				Assert.Equal(265, buttons[0].Bounds.X);
				Assert.Equal(232, buttons[1].Bounds.X);
				Assert.Equal(199, buttons[3].Bounds.X);

				form.MaximizeBox = false;
				paint.Invoke(form, new object[] { g });
				// With MaximizeBox off, button 1 is hidden after a repaint and button 3 moves into
				// its 232 slot.
				Assert.False(buttons[1].Visible);
				Assert.Equal(232, buttons[3].Bounds.X);

				form.MinimizeBox = false;
				form.ControlBox = false;
				// Visibility is asserted without another paint, so these properties update the
				// buttons as they are set.
				Assert.False(buttons[3].Visible);
				Assert.False(buttons[0].Visible);
			}
		}

		[Fact]
		public void CaptionButtonDrawsTheImageOfItsState()
		{
			var button = new CaptionButton(User32.SysCommand.SC_CLOSE) { Bounds = new Rectangle(0, 0, 4, 4) };
			// The normal image stays blank while each other state gets a solid color, so the
			// center pixel shows which image Draw chose.
			button.Appearance.ImageNormal = new Bitmap(4, 4);
			Color[] colors = { Color.Red, Color.Green, Color.Blue };
			Image[] images = new Image[3];
			for (int i = 0; i < 3; i++)
			{
				var image = new Bitmap(4, 4);
				using (var g = Graphics.FromImage(image))
					g.Clear(colors[i]);
				images[i] = image;
			}
			button.Appearance.ImageHover = images[0];
			button.Appearance.ImageActive = images[1];
			button.Appearance.ImageDisabled = images[2];
			var states = new[] { CaptionButtonState.Hover, CaptionButtonState.Active, CaptionButtonState.Disabled };
			for (int i = 0; i < 3; i++)
			{
				button.State = states[i];
				using (var bmp = new Bitmap(4, 4))
				{
					using (var g = Graphics.FromImage(bmp))
						CaptionButton.Draw(g, button);
					Assert.Equal(colors[i].ToArgb(), bmp.GetPixel(2, 2).ToArgb());
				}
			}

			// An invisible button draws nothing, leaving the new bitmap's transparent black, ARGB
			// 0.
			button.Visible = false;
			using (var bmp = new Bitmap(4, 4))
			{
				using (var g = Graphics.FromImage(bmp))
					CaptionButton.Draw(g, button);
				Assert.Equal(0, bmp.GetPixel(2, 2).ToArgb());
			}
		}

		[Fact]
		public void ErrorDialogNamesTheMachineAndDetailsGrowAndShrinkIt()
		{
			using (var dialog = new ErrorHandler(new Exception("No access to computer '.'\nTry again")))
			{
				dialog.Show();
				var message = (TextBox)dialog.Controls["panel"].Controls["textBoxMessage"];
				// The '.' in the message is replaced by the machine name, and the line break
				// splits the text into two lines.
				Assert.Equal(new[] { "No access to computer '" + Environment.MachineName + "'", "Try again" }, message.Lines);

				var details = (CheckBox)dialog.Controls["panel"].Controls["checkBoxDetails"];
				var body = dialog.Controls["textBoxBody"];
				Size size = dialog.Size;
				details.Checked = true;
				Assert.True(body.Visible);
				// Showing details doubles the height, capped at 480; hiding them restores the
				// exact earlier size.
				Assert.Equal(Math.Min(size.Height * 2, 480), dialog.Height);
				details.Checked = false;
				Assert.False(body.Visible);
				Assert.Equal(size, dialog.Size);
			}
		}
	}
}
