/*
 * One smoke test per control, plus helpers the other test classes share: FrameForm sends window
 * messages straight to WndProc, Paint renders a control into a new bitmap the caller must dispose,
 * and AssertNear compares colors within a tolerance. Painting first gives items and buttons the
 * bounds that later clicks and pixel reads depend on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Nornenia.UI;
using Xunit;

namespace Nornenia.UI.Tests
{
	/// <summary>
	/// One short test a job of the library, each through its own classes.
	/// </summary>
	public class JobTests
	{
		internal class FrameForm : NorneniaForm
		{
			public FrameForm() : base(true) { }
			public IntPtr Send(WindowMessages msg, IntPtr wParam, IntPtr lParam)
			{
				// Reading Handle creates the window if needed, so Send also works on a form that
				// was never shown, as the WM_NCCALCSIZE test relies on.
				Message m = Message.Create(Handle, (int)msg, wParam, lParam);
				WndProc(ref m);
				return m.Result;
			}
			public IntPtr HitTest(int x, int y)
			{
				// Form-relative x and y become screen coordinates, packed as y in the high word
				// and x in the low word.
				return Send(WindowMessages.WM_NCHITTEST, IntPtr.Zero, new IntPtr((Bounds.Y + y) << 16 | (Bounds.X + x)));
			}
		}

		internal class ClickHeader : Header
		{
			public void ClickAt(Point pt)
			{
				// Moves to the point before pressing, as a real pointer would, so the header sees
				// the hover before the press.
				OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, pt.X, pt.Y, 0));
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, pt.X, pt.Y, 0));
			}
		}

		internal static Bitmap Paint(Control c)
		{
			var bmp = new Bitmap(c.Width, c.Height);
			// Draws the whole control at its current size; the caller owns and disposes the
			// bitmap.
			c.DrawToBitmap(bmp, new Rectangle(Point.Empty, c.Size));
			return bmp;
		}

		internal static void AssertNear(Color expected, Color actual)
		{
			// Alpha is ignored and the three channel differences are summed: (232, 228, 220)
			// against (230, 230, 225) gives 2 + 2 + 5 = 9, under the limit of 20.
			Assert.True(Math.Abs(expected.R - actual.R) + Math.Abs(expected.G - actual.G) + Math.Abs(expected.B - actual.B) < 20, expected + " != " + actual);
		}

		[Fact]
		public void NorneniaFormShowsAndHitTestsItsCaption()
		{
			using (var form = new FrameForm())
			{
				form.Size = new Size(300, 200);
				form.Show();
				Assert.True(form.IsHandleCreated);
				Assert.Equal((IntPtr)User32.NCHITTEST.HTCAPTION, form.HitTest(150, 10));
				Assert.Equal((IntPtr)User32.NCHITTEST.HTCLIENT, form.HitTest(150, 100));
				// The point (298, 198) lies in both the right and bottom bands, so the corner is
				// reported.
				Assert.Equal((IntPtr)User32.NCHITTEST.HTBOTTOMRIGHT, form.HitTest(298, 198));
			}
		}

		[Fact]
		public void ErrorHandlerShowsTheExceptionMessage()
		{
			using (var dialog = new ErrorHandler(new InvalidOperationException("disk is full")))
			{
				dialog.Show();
				Assert.True(dialog.IsHandleCreated);
				var message = (TextBox)dialog.Controls["panel"].Controls["textBoxMessage"];
				Assert.Equal("disk is full", message.Text);
			}
		}

		[Fact]
		public void HeaderSelectsALinkAddedThroughItems()
		{
			using (var header = new ClickHeader { Size = new Size(400, 60), Text = "Caption" })
			{
				header.Items.Add(new HeaderItem("Home"));
				header.Items.Add(new HeaderItem("Settings"));
				int changes = 0;
				header.SelectedItemChanged += (s, e) => changes++;
				Paint(header).Dispose();
				// Link bounds exist only after the paint above; clicking just inside the first
				// link selects it and fires SelectedItemChanged exactly once.
				Rectangle link = header.Items[0].Bounds;
				header.ClickAt(new Point(link.X + 2, link.Y + 2));
				Assert.Equal(0, header.SelectedIndex);
				Assert.Same(header.Items[0], header.SelectedItem);
				Assert.Equal(1, changes);
			}
		}

		[Fact]
		public void MenuStripAndGradientsPaintIntoABitmap()
		{
			using (var strip = new Nornenia.UI.MenuStrip { Size = new Size(200, 24) })
			using (var panel = new GradientPanel { Size = new Size(100, 40) })
			using (var line = new GradientLine { Size = new Size(100, 4), ForeColor = Color.Red, BackColor = Color.Blue })
			{
				strip.Items.Add(new MenuStripItem("File", null));
				using (var bmp = Paint(strip))
					AssertNear(Color.FromArgb(232, 228, 220), bmp.GetPixel(199, 0));
				Assert.True(strip.Items[0].Width > 24);
				using (var bmp = Paint(panel))
					AssertNear(Color.SlateGray, bmp.GetPixel(0, 20));
				using (var bmp = Paint(line))
				{
					// The line shades from ForeColor at its left end to BackColor at its right.
					AssertNear(Color.Red, bmp.GetPixel(0, 2));
					AssertNear(Color.Blue, bmp.GetPixel(99, 2));
				}
			}
		}

		[Fact]
		public void GroupBoxCheckedDisablesItsChildren()
		{
			using (var box = new NorneniaGroupBox { ShowCheckBox = true, Text = "Options" })
			{
				var child = new TextBox();
				box.Controls.Add(child);
				// Unchecking the box disables its child controls.
				box.Checked = false;
				Assert.False(child.Enabled);
			}
		}

		[Fact]
		public void DListViewAddsSortsAndSelectsItemsWithAnImageSet()
		{
			using (var list = new DListView { Size = new Size(200, 100), SortOrder = SortOrder.Ascending })
			{
				list.ImageSet = new ImageSet(new Size(16, 16));
				list.ImageSet.Images.Add(new Bitmap(16, 16));
				list.Items.Add(new DListViewItem("pear", 0));
				list.Items.Add(new DListViewItem("apple", 0, CheckState.Checked, true));
				Paint(list).Dispose();
				// The ascending sort puts the later-added apple first, and selecting pear by text
				// both selects and focuses it.
				Assert.Equal("apple", list.Items[0].Text);
				list.Items["pear"].Selected = true;
				Assert.Same(list.Items[1], list.SelectedItems[0]);
				Assert.Same(list.Items[1], list.FocusedItem);
			}
		}

		[Fact]
		public void CustomListViewGivesBackItsColumnWidths()
		{
			using (var list = new CustomListView { View = View.Details })
			{
				list.Columns.Add("Name");
				list.Columns.Add("Size");
				list.ColumnWidths = "120,45";
				// Widths are written and read back as one comma-separated string.
				Assert.Equal("120,45", list.ColumnWidths);
			}
		}

		[Fact]
		public void BorderlessStripAndPickerShowOnAForm()
		{
			using (var form = new Form())
			{
				var strip = new BorderlessToolStrip(new ToolStripButton("Go"));
				var picker = new BorderlessDateTimePicker();
				form.Controls.Add(strip);
				form.Controls.Add(picker);
				form.Show();
				Assert.True(strip.IsHandleCreated);
				Assert.True(picker.IsHandleCreated);
			}
		}
	}
}
