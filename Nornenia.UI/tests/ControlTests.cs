/*
 * Tests the controls' rules without showing a form. The cases cover Header selection events and
 * repaints, NorneniaGroupBox's Checked and LabelFont, and CustomListView's column-width and
 * display-order strings. They also cover IndexConverter's text conversions, the designer
 * converters of the menu and header items, and MenuStrip's hit testing, which is checked by
 * painting the strip to a bitmap and reading pixels. PointedStrip reaches the strip's protected
 * mouse handler for that last test.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Nornenia.UI.Tests
{
	/// <summary>
	/// The rules of Header, NorneniaGroupBox, CustomListView, MenuStrip and the designer converters.
	/// </summary>
	public class ControlTests
	{
		/// <summary>
		/// Subclassed only to call the protected OnMouseMove with a chosen x and y = 5.
		/// </summary>
		internal class PointedStrip : Nornenia.UI.MenuStrip
		{
			public void PointAt(int x)
			{
				OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, 5, 0));
			}
		}

		[Fact]
		public void HeaderSelectionRaisesOnChangeAndLinkTextRepaints()
		{
			using (var header = new Header())
			{
				var home = new HeaderItem("Home");
				var help = new HeaderItem("Help");
				header.Items.Add(home);
				header.Items.Add(help);
				int changes = 0;
				header.SelectedItemChanged += (s, e) => changes++;
				Assert.Null(header.SelectedItem);
				// Selecting help and then index 1 picks the same item twice, so only one change is
				// raised.
				header.SelectedItem = help;
				header.SelectedIndex = 1;
				Assert.Equal(1, header.SelectedIndex);
				Assert.Equal(1, changes);
				// An item not in Items gives index -1 and still counts as a change.
				header.SelectedItem = new HeaderItem("Elsewhere");
				Assert.Equal(-1, header.SelectedIndex);
				Assert.Equal(2, changes);

				// Invalidate raises Invalidated only once the control has a handle.
				header.CreateControl();
				int repaints = 0;
				header.Invalidated += (s, e) => repaints++;
				home.Text = "Start";
				// Only home's text change reaches the header; a loose item has no owner to
				// repaint, so the count is 1.
				new HeaderItem("Loose").Text = "Changed";
				Assert.Equal(1, repaints);
				// Items.Add set home's owner to this header.
				Assert.Same(header, home.Header);
			}
		}

		[Fact]
		public void GroupBoxCheckedSetsEveryChildAndReportsTheNewValue()
		{
			using (var box = new NorneniaGroupBox())
			{
				var first = new TextBox();
				var second = new Button();
				box.Controls.Add(first);
				box.Controls.Add(second);
				var reported = new System.Collections.Generic.List<bool>();
				box.CheckedChanged += (s, check) => reported.Add(check);
				// Unchecking disables every child control.
				box.Checked = false;
				Assert.False(first.Enabled || second.Enabled);
				// Setting the same value again reports nothing, so the reports are false and then
				// true.
				box.Checked = false;
				box.Checked = true;
				Assert.True(first.Enabled && second.Enabled);
				Assert.Equal(new[] { false, true }, reported);
			}
		}

		[Fact]
		public void DesignerDefaultsAreTheStartingValues()
		{
			using (var box = new NorneniaGroupBox())
			using (var header = new Header())
			{
				PropertyDescriptor radius = TypeDescriptor.GetProperties(box)["CornerRadius"];
				// ShouldSerializeValue is false at the default value and true after a change, so
				// the designer writes only changed values.
				Assert.False(radius.ShouldSerializeValue(box));
				box.CornerRadius = 12;
				Assert.True(radius.ShouldSerializeValue(box));
				PropertyDescriptor arc = TypeDescriptor.GetProperties(header)["ArcRadius"];
				Assert.False(arc.ShouldSerializeValue(header));
				header.ArcRadius = 4;
				Assert.True(arc.ShouldSerializeValue(header));
			}
		}

		[Fact]
		public void GroupBoxLeavesTheCallersLabelFontUndisposed()
		{
			var font = new Font(FontFamily.GenericSansSerif, 9);
			using (var box = new NorneniaGroupBox { Text = "Options" })
			{
				box.LabelFont = font;
				Assert.Equal(font, box.LabelFont);
			}
			// The font must still work after the box is disposed.
			Assert.True(font.GetHeight() > 0);
		}

		[Fact]
		public void ColumnTextSkipsMissingAndNonIntegerEntries()
		{
			using (var list = new CustomListView { View = View.Details })
			{
				// With no columns, the string is empty.
				Assert.Equal("", list.ColumnWidths);
				list.Columns.Add("A", 50);
				list.Columns.Add("B", 60);
				list.Columns.Add("C", 70);
				// A reads 80, B keeps 60 because "abc" is not an integer, and C keeps 70 because
				// it has no entry.
				list.ColumnWidths = "80,abc";
				Assert.Equal("80,60,70", list.ColumnWidths);
				// The fourth entry has no column and is dropped.
				list.ColumnWidths = "90,91,92,93";
				Assert.Equal("90,91,92", list.ColumnWidths);
				// A moves to display position 2, and B and C shift down to 0 and 1.
				list.DisplayIndexes = "2,x";
				Assert.Equal("2,0,1", list.DisplayIndexes);
			}
		}

		[Fact]
		public void StoredDisplayOrderIsRestored()
		{
			using (var list = new CustomListView { View = View.Details })
			{
				foreach (string name in new[] { "A", "B", "C", "D", "E" })
					list.Columns.Add(name, 50);
				// Moving one column shifts the others, so a full five-column order must come back
				// exactly as given.
				list.DisplayIndexes = "2,3,1,0,4";
				Assert.Equal("2,3,1,0,4", list.DisplayIndexes);
			}
		}

		[Fact]
		public void IndexConverterShowsNoneAndReadsBadTextAsMinusOne()
		{
			var converter = new IndexConverter();
			Assert.Equal("(none)", converter.ConvertTo(null, null, -1, typeof(string)));
			// Any negative index shows as "(none)".
			Assert.Equal("(none)", converter.ConvertTo(null, null, -7, typeof(string)));
			Assert.Equal("3", converter.ConvertTo(null, null, 3, typeof(string)));
			Assert.Equal(4, converter.ConvertFrom(null, null, "4"));
			// "(none)", empty text, non-numbers and numbers beyond int range all read as -1.
			foreach (string text in new[] { "(none)", "", "abc", "99999999999" })
				Assert.Equal(-1, converter.ConvertFrom(null, null, text));
		}

		[Fact]
		public void ItemConvertersDescribeTheParameterlessConstructor()
		{
			var converters = new TypeConverter[] { new MenuStripItemConverter(), new HeaderItemConverter() };
			var items = new object[] { new MenuStripItem("File", null), new HeaderItem("Home") };
			for (int i = 0; i < 2; i++)
			{
				Assert.True(converters[i].CanConvertTo(null, typeof(InstanceDescriptor)));
				var descriptor = (InstanceDescriptor)converters[i].ConvertTo(null, null, items[i], typeof(InstanceDescriptor));
				// IsComplete is false, so the serializer also writes the item's properties after
				// the constructor call.
				Assert.False(descriptor.IsComplete);
				Assert.Equal(items[i].GetType(), descriptor.Invoke().GetType());
				Assert.Equal("Text", converters[i].GetProperties(items[i]).Find("Text", false).Name);
			}
		}

		[Fact]
		public void MenuStripHitsItemsStrictlyInsideTheirPaintedWidths()
		{
			using (var strip = new PointedStrip { Size = new Size(300, 24) })
			{
				strip.Items.Add(new MenuStripItem("File", null));
				strip.Items.Add(new MenuStripItem("Edit", null));
				// One paint first lays out the items so their widths can be read.
				JobTests.Paint(strip).Dispose();
				int first = strip.Items[0].Width, second = strip.Items[1].Width;
				Color normal = Color.FromArgb(232, 228, 220), highlight = Color.FromArgb(138, 159, 188);
				// Each case gives an x position and the expected colours of the first and second
				// items. Positions 1 to first-1 highlight the first item, first+1 highlights the
				// second, and x = 0, first and first+second highlight neither.
				var cases = new[] { Tuple.Create(0, normal, normal), Tuple.Create(1, highlight, normal), Tuple.Create(first - 1, highlight, normal),
					Tuple.Create(first, normal, normal), Tuple.Create(first + 1, normal, highlight), Tuple.Create(first + second, normal, normal) };
				foreach (var c in cases)
				{
					strip.PointAt(c.Item1);
					using (var bmp = JobTests.Paint(strip))
					{
						// Pixel x = 2 lies inside the first item, and first+2 lies inside the
						// second.
						JobTests.AssertNear(c.Item2, bmp.GetPixel(2, 0));
						JobTests.AssertNear(c.Item3, bmp.GetPixel(first + 2, 0));
					}
				}
			}
		}
	}
}
