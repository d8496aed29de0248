/*
 * Drives DListView through InputList, which calls its protected mouse, key and command-key
 * handlers directly after one paint has laid out the rows, so a click can name a row by index. The
 * tests pin down case-insensitive lookup and removal, sorting, selection by click, Ctrl, Shift and
 * keys, check-box reporting, and removal clearing focus. Selected and Texts join item texts with
 * commas, so each assertion compares one string.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Nornenia.UI.Tests
{
	/// <summary>
	/// The rules DListView and its item collections rest on: lookup, sorting, selection by mouse
	/// and keys, check clicks and batch updates.
	/// </summary>
	public class DListViewTests
	{
		internal class InputList : DListView
		{
			public InputList(params string[] texts)
			{
				Size = new Size(200, 300);
				foreach (string text in texts)
					Items.Add(new DListViewItem(text));
				// The bitmap is discarded at once; only the layout done by painting matters, so
				// later clicks land on real rows.
				JobTests.Paint(this).Dispose();
			}
			/// <summary>
			/// The row height DListView lays out without an ImageSet: the bold font's height plus 2.
			/// </summary>
			public int RowHeight
			{
				get
				{
					// The font is rebuilt on each read and disposed straight after.
					using (var bold = new Font(Font.FontFamily, Font.Size, FontStyle.Bold))
						return bold.Height + 2;
				}
			}
			public void ClickRow(int row, Keys modifier = Keys.None)
			{
				// The modifier is held only around this one press and is released after it.
				if (modifier != Keys.None)
					OnKeyDown(new KeyEventArgs(modifier));
				// Aims at the vertical middle of the row: if RowHeight were 18, row 2 gives 36 + 9
				// = 45. A row past the last item hits empty space, and x 20 stays right of the x 5
				// that ClickCheckBox uses.
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 20, row * RowHeight + RowHeight / 2, 0));
				if (modifier != Keys.None)
					OnKeyUp(new KeyEventArgs(Keys.None));
			}
			public void ClickCheckBox(int row)
			{
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 5, row * RowHeight + RowHeight / 2, 0));
			}
			public void Press(Keys keys)
			{
				Message msg = new Message();
				// The key arrives as keyData; the default Message only fills the ref parameter.
				ProcessCmdKey(ref msg, keys);
			}
			public bool InputKey(Keys keys)
			{
				return IsInputKey(keys);
			}
			public void Hold(Keys modifier)
			{
				// Leaves the modifier down with no matching key up, as the Ctrl+A tests need
				// before Press.
				OnKeyDown(new KeyEventArgs(modifier));
			}
			public string Selected
			{
				// Joins in SelectedItems order, so the Ctrl+A test also checks that this
				// collection keeps row order.
				get { return string.Join(",", Enumerable.Range(0, SelectedItems.Count).Select(i => SelectedItems[i].Text)); }
			}
		}

		private static string Texts(DListView list)
		{
			return string.Join(",", Enumerable.Range(0, list.Items.Count).Select(i => list.Items[i].Text));
		}

		[Fact]
		public void LookupByTextIgnoresCaseSortedOrNot()
		{
			var list = new InputList("pear", "Apple", "fig");
			Assert.Equal(1, list.Items.IndexOf("APPLE"));
			Assert.Null(list.Items["kiwi"]);
			list.SortOrder = SortOrder.Ascending;
			Assert.Equal("Apple,fig,pear", Texts(list));
			Assert.Equal(2, list.Items.IndexOf("PEAR"));
			Assert.Same(list.Items[1], list.Items["Fig"]);
			Assert.Null(list.Items["kiwi"]);
			// Removal by text ignores case too, and a text that matches nothing leaves the list
			// unchanged without throwing.
			list.Items.Remove("FIG");
			list.Items.Remove("kiwi");
			Assert.Equal("Apple,pear", Texts(list));
		}

		[Fact]
		public void EqualTextsInASortedListKeepTheirOwnIndex()
		{
			var list = new InputList("x", "x") { SortOrder = SortOrder.Ascending };
			// Equal texts must report their own positions, so Index can't come from a search by
			// text, which would give 0 twice.
			Assert.Equal(0, list.Items[0].Index);
			Assert.Equal(1, list.Items[1].Index);
		}

		[Fact]
		public void RenamingAnItemKeepsASortedListAndItsSelectionSorted()
		{
			var list = new InputList("a", "b", "c") { SortOrder = SortOrder.Ascending, Multiselect = true };
			DListViewItem a = list.Items[0];
			list.ClickRow(0);
			list.ClickRow(2, Keys.Control);
			a.Text = "d";
			Assert.Equal("b,c,d", Texts(list));
			Assert.Equal(2, a.Index);
			Assert.Same(a, list.Items["D"]);
			// Row 1 now holds c, so this Ctrl click deselects c and leaves only the renamed item
			// selected, showing that selection follows items, not rows.
			list.ClickRow(1, Keys.Control);
			Assert.Equal("d", list.Selected);
		}

		[Fact]
		public void SortOrderChangeAndAddRangeSort()
		{
			var list = new InputList { SortOrder = SortOrder.Descending };
			list.Items.AddRange(new[] { new DListViewItem("b"), new DListViewItem("c"), new DListViewItem("a") });
			Assert.Equal("c,b,a", Texts(list));
			Assert.Same(list, list.Items[0].DListView);
			list.SortOrder = SortOrder.Ascending;
			Assert.Equal("a,b,c", Texts(list));
		}

		[Fact]
		public void BatchUpdateSortsOnlyAtTheEnd()
		{
			var list = new InputList { SortOrder = SortOrder.Ascending };
			list.BeginUpdate();
			list.Items.Add(new DListViewItem("b"));
			list.Items.Add(new DListViewItem("a"));
			// While an update is open, items keep insertion order; EndUpdate sorts them once.
			Assert.Equal("b,a", Texts(list));
			list.EndUpdate();
			Assert.Equal("a,b", Texts(list));
		}

		[Fact]
		public void ClickSelectsOneRowWithoutMultiselect()
		{
			var list = new InputList("a", "b", "c");
			int changes = 0;
			list.SelectedItemChanged += (s, e) => changes++;
			list.ClickRow(0);
			list.ClickRow(2, Keys.Shift);
			Assert.Equal("c", list.Selected);
			Assert.Same(list.Items[2], list.FocusedItem);
			Assert.True(changes > 0);
			// Row 7 is below the last of three rows, so the click clears both selection and focus.
			list.ClickRow(7);
			Assert.Equal("", list.Selected);
			Assert.Null(list.FocusedItem);
		}

		[Fact]
		public void CtrlTogglesAndShiftSelectsARangeFromTheFocusedRow()
		{
			var list = new InputList("a", "b", "c", "d", "e") { Multiselect = true };
			list.ClickRow(1);
			list.ClickRow(3, Keys.Control);
			Assert.Equal("b,d", list.Selected);
			// Deselecting b with Ctrl keeps focus on d rather than moving it to b, so the Shift
			// range that follows starts from d.
			list.ClickRow(1, Keys.Control);
			Assert.Equal("d", list.Selected);
			Assert.Same(list.Items[3], list.FocusedItem);
			list.ClickRow(4, Keys.Shift);
			Assert.Equal("d,e", list.Selected);

			list.ClickRow(2);
			list.ClickRow(4, Keys.Shift);
			Assert.Equal("c,d,e", list.Selected);
			// A Shift range runs upward too, and is reported in row order.
			list.ClickRow(4);
			list.ClickRow(1, Keys.Shift);
			Assert.Equal("b,c,d,e", list.Selected);
		}

		[Fact]
		public void KeysMoveTheSelectionAndCtrlASelectsAll()
		{
			var list = new InputList("a", "b", "c", "d") { Multiselect = true };
			// With nothing selected, the first Down selects row 0; the keys then move a single
			// selection and stop at either end without wrapping.
			list.Press(Keys.Down);
			Assert.Equal("a", list.Selected);
			list.Press(Keys.Down);
			list.Press(Keys.Down);
			Assert.Equal("c", list.Selected);
			list.Press(Keys.Up);
			Assert.Equal("b", list.Selected);
			list.Press(Keys.End);
			Assert.Equal("d", list.Selected);
			list.Press(Keys.Down);
			Assert.Equal("d", list.Selected);
			list.Press(Keys.Home);
			Assert.Equal("a", list.Selected);
			list.Press(Keys.Up);
			Assert.Equal("a", list.Selected);
			list.Hold(Keys.Control);
			list.Press(Keys.Control | Keys.A);
			Assert.Equal("a,b,c,d", list.Selected);
		}

		[Fact]
		public void OnlyCtrlASelectsAll()
		{
			var list = new InputList("a", "b", "c") { Multiselect = true };
			list.ClickRow(1);
			list.Hold(Keys.Control);
			// Other Ctrl combinations leave the selection alone, and IsInputKey claims Ctrl+A but
			// not Ctrl+S.
			list.Press(Keys.Control | Keys.S);
			list.Press(Keys.Control | Keys.C);
			Assert.Equal("b", list.Selected);
			Assert.False(list.InputKey(Keys.Control | Keys.S));
			Assert.True(list.InputKey(Keys.Control | Keys.A));
		}

		[Fact]
		public void CtrlAKeepsTheSelectionInRowOrderForLaterDeselection()
		{
			var list = new InputList("a", "b", "c", "d") { Multiselect = true };
			list.ClickRow(1);
			list.Hold(Keys.Control);
			list.Press(Keys.Control | Keys.A);
			Assert.Equal("a,b,c,d", list.Selected);
			// Toggling b off after Ctrl+A removes just b.
			list.ClickRow(1, Keys.Control);
			Assert.Equal("a,c,d", list.Selected);
		}

		[Fact]
		public void BatchAddedToAShownListIsLaidOutAndClickable()
		{
			var list = new InputList();
			list.BeginUpdate();
			list.Items.Add(new DListViewItem("a"));
			list.Items.Add(new DListViewItem("b"));
			list.Items.Add(new DListViewItem("c"));
			list.EndUpdate();
			JobTests.Paint(list).Dispose();
			// After the batch and a repaint, the scroll area is no longer empty and row 1 takes
			// the click.
			Assert.NotEqual(Size.Empty, list.AutoScrollMinSize);
			list.ClickRow(1);
			Assert.Equal("b", list.Selected);
		}

		[Fact]
		public void CheckClicksAndSpaceReportItemsAndClearCheckingUnchecksAll()
		{
			var list = new InputList("a", "b", "c") { Multiselect = true };
			var clicked = new System.Collections.Generic.List<string>();
			list.ItemCheckClick += (s, item) => clicked.Add(item.Text);
			// A check-box click reports its item without selecting it; Space then reports each
			// selected item, here a then c.
			list.ClickCheckBox(1);
			Assert.Equal("", list.Selected);
			list.ClickRow(0);
			list.ClickRow(2, Keys.Control);
			list.Press(Keys.Space);
			Assert.Equal(new[] { "b", "a", "c" }, clicked);

			list.Items[0].CheckState = CheckState.Checked;
			list.Items[2].CheckState = CheckState.Indeterminate;
			// ClearChecking resets Indeterminate as well as Checked.
			list.ClearChecking();
			Assert.All(Enumerable.Range(0, 3), i => Assert.Equal(CheckState.Unchecked, list.Items[i].CheckState));
		}

		[Fact]
		public void RemovingTheSelectedItemClearsSelectionAndFocus()
		{
			var list = new InputList("a", "b");
			// Selecting an item from code also focuses it.
			list.Items[1].Selected = true;
			Assert.Same(list.Items[1], list.FocusedItem);
			list.Items.Remove(list.Items[1]);
			Assert.Equal("", list.Selected);
			Assert.Null(list.FocusedItem);
		}
	}
}
