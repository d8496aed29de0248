/*
 * Shows the library's controls on one NorneniaForm. A header with three links sits on top, then a
 * menu strip with two drop-down menus, a tool strip and a gradient line. Below them, a group box
 * holds a check-box list and a two-column list, and a gradient panel holds a date picker and a
 * button that reports a caught exception. Everything is placed on one Fill panel, and the form
 * runs as the main window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Nornenia.UI;

namespace NorneniaExample
{
	/// <summary>
	/// Shows the library's controls together on one NorneniaForm.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			var form = new NorneniaForm(true) { Text = "Nornenia UI example", ClientSize = new Size(640, 420) };

			var header = new Header { Location = new Point(0, 0), Size = new Size(640, 60), Text = "Nornenia UI" };
			header.Items.Add(new HeaderItem("Home"));
			header.Items.Add(new HeaderItem("Settings"));
			header.Items.Add(new HeaderItem("Help"));
			// Starts with the Home link selected.
			header.SelectedIndex = 0;

			var menu = new Nornenia.UI.MenuStrip { Location = new Point(0, 60), Size = new Size(640, 24) };
			// Exit closes the form, which ends Application.Run.
			menu.Items.Add(new MenuStripItem("File", new ContextMenu(new[] { new MenuItem("Open"), new MenuItem("Exit", (s, e) => form.Close()) })));
			menu.Items.Add(new MenuStripItem("Edit", new ContextMenu(new[] { new MenuItem("Copy"), new MenuItem("Paste") })));

			// Dock is set to None so the Location and Width given here place the strip.
			var toolStrip = new BorderlessToolStrip(new ToolStripButton("Refresh")) { Dock = DockStyle.None, Location = new Point(0, 84), Width = 640 };
			var line = new GradientLine { Location = new Point(0, 112), Size = new Size(640, 4), ForeColor = Color.SlateGray, BackColor = Color.White };

			var list = new DListView { Location = new Point(10, 24), Size = new Size(180, 240), SortOrder = SortOrder.Ascending };
			list.Items.AddRange(new[] {
				new DListViewItem("Pears", -1, CheckState.Checked),
				new DListViewItem("Apples", -1, CheckState.Unchecked, true),
				new DListViewItem("Cherries", -1, CheckState.Indeterminate),
				new DListViewItem("Bananas") });
			// Clicking a check box turns a checked item unchecked and any other state checked, so
			// Cherries goes from Indeterminate to Checked.
			list.ItemCheckClick += (s, item) => item.CheckState = item.CheckState == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;

			var columns = new CustomListView { Location = new Point(200, 24), Size = new Size(190, 240), View = View.Details };
			columns.Columns.Add("Name");
			columns.Columns.Add("Size");
			// The widths are given in column order: Name is 110 and Size is 60.
			columns.ColumnWidths = "110,60";
			columns.Items.Add(new ListViewItem(new[] { "order.frm", "12 KB" }));
			columns.Items.Add(new ListViewItem(new[] { "invoice.frm", "8 KB" }));

			var group = new NorneniaGroupBox { Location = new Point(10, 126), Size = new Size(400, 280), Text = "Lists", ShowCheckBox = true };
			group.Controls.Add(list);
			group.Controls.Add(columns);

			var panel = new GradientPanel { Location = new Point(420, 126), Size = new Size(210, 280) };
			var picker = new BorderlessDateTimePicker { Location = new Point(10, 20), Width = 190 };
			var errorButton = new Button { Text = "Show an error", Location = new Point(10, 60), Width = 190 };
			errorButton.Click += (s, e) =>
			{
				try
				{
					// int.Parse throws a FormatException here, and the catch passes it to
					// ErrorHandler along with the form.
					int.Parse("not a number");
				}
				catch (Exception ex)
				{
					ErrorHandler.HandleException(form, ex);
				}
			};
			panel.Controls.Add(picker);
			panel.Controls.Add(errorButton);

			// Under Mono the form's rounded region leaves its own background unpainted, so the
			// controls sit on a panel that fills it.
			var page = new Panel { Dock = DockStyle.Fill };
			// These controls keep the fixed positions set above, inside the filling panel.
			page.Controls.AddRange(new Control[] { header, menu, toolStrip, line, group, panel });
			form.Controls.Add(page);
			Application.Run(form);
		}
	}
}
