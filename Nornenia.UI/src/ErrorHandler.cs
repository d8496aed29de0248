/*
 * Shows an exception in a modal dialog, with a short message at the top and the full exception
 * text hidden behind a "Show details" check box. The static HandleException overloads build the
 * form, show it modally against an owner and dispose it when it closes. The form is locked to its
 * designed size until details are shown. It then grows and can be resized up to 640 by 480, and it
 * shrinks back to the saved size when details are hidden.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Nornenia.UI
{
	/// <summary>
	/// A helper form for handling exceptions.
	/// </summary>
	public class ErrorHandler : NorneniaForm
	{
		private const int _margin = 8;

		private TextBox textBoxBody;
		/// <summary>
		/// Holds the form size from just before details were shown, so hiding them can restore it.
		/// </summary>
		private Size _originalSize;
		private PictureBox pictureBox;
		private TextBox textBoxMessage;
		private RoundedButton buttonClose;
		private CheckBox checkBoxDetails;
		private Panel panel;

		public ErrorHandler(Exception exc)
		{
			InitializeComponent();


			// Change 'computer '.'' to 'computer 'COMPUTERNAME''
			string orig = "computer '.'";
			string repl = "computer '" + Environment.MachineName + "'";
			// Bare "\n" breaks are widened to Environment.NewLine so the multiline text box shows
			// them as line breaks.
			textBoxMessage.Text = exc.Message.Replace(orig, repl).Replace("\n", Environment.NewLine);

			textBoxBody.Text = exc.ToString().Replace("\n", Environment.NewLine);
			// With minimum and maximum both equal to the designed size, the user cannot resize the
			// form while details are hidden.
			MaximumSize = MinimumSize = Size;
			buttonClose.Select();
		}

		public ErrorHandler(string msg, Exception exc, string caption)
		{
			InitializeComponent();

			textBoxMessage.Text = msg;
			textBoxBody.Text = exc.ToString().Replace("\n", Environment.NewLine);
			MaximumSize = MinimumSize = Size;
			Text = caption;
			buttonClose.Select();
		}

		/// <summary>
		/// Shows a vertical scroll bar only when the text is taller than the box: the line count
		/// from EM_GETLINECOUNT times the font height, e.g. 4 lines of 13 px give 52, which is more
		/// than a 48 px box.
		/// </summary>
		private void ToggleVScroll()
		{
			if (User32.SendMessage(textBoxMessage.Handle, User32.WindowsMessage.EM_GETLINECOUNT, 0, 0) * textBoxMessage.Font.Height > textBoxMessage.Height)
				textBoxMessage.ScrollBars = ScrollBars.Vertical;
			else
				textBoxMessage.ScrollBars = ScrollBars.None;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// The null checks skip this work when the control fields have not been assigned yet.
			if (textBoxBody != null && textBoxBody.Visible)
				textBoxBody.Height = ClientSize.Height - textBoxBody.Top;
			if (textBoxMessage != null)
				ToggleVScroll();
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorHandler));
			this.textBoxBody = new System.Windows.Forms.TextBox();
			this.panel = new System.Windows.Forms.Panel();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.textBoxMessage = new System.Windows.Forms.TextBox();
			this.buttonClose = new Nornenia.UI.RoundedButton();
			this.checkBoxDetails = new System.Windows.Forms.CheckBox();
			this.panel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// textBoxBody
			// 
			this.textBoxBody.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxBody.Location = new System.Drawing.Point(4, 100);
			this.textBoxBody.Multiline = true;
			this.textBoxBody.Name = "textBoxBody";
			this.textBoxBody.ReadOnly = true;
			this.textBoxBody.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxBody.Size = new System.Drawing.Size(346, 0);
			this.textBoxBody.TabIndex = 3;
			this.textBoxBody.Visible = false;
			this.textBoxBody.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxBody_KeyDown);
			// 
			// panel
			// 
			this.panel.Controls.Add(this.pictureBox);
			this.panel.Controls.Add(this.textBoxMessage);
			this.panel.Controls.Add(this.buttonClose);
			this.panel.Controls.Add(this.checkBoxDetails);
			this.panel.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel.Location = new System.Drawing.Point(4, 4);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(346, 96);
			this.panel.TabIndex = 4;
			// 
			// pictureBox
			// 
			this.pictureBox.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox.Image")));
			this.pictureBox.Location = new System.Drawing.Point(8, 8);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(48, 48);
			this.pictureBox.TabIndex = 9;
			this.pictureBox.TabStop = false;
			// 
			// textBoxMessage
			// 
			this.textBoxMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBoxMessage.Location = new System.Drawing.Point(68, 8);
			this.textBoxMessage.Multiline = true;
			this.textBoxMessage.Name = "textBoxMessage";
			this.textBoxMessage.ReadOnly = true;
			this.textBoxMessage.Size = new System.Drawing.Size(272, 48);
			this.textBoxMessage.TabIndex = 8;
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonClose.BackColor = System.Drawing.Color.Transparent;
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Location = new System.Drawing.Point(265, 68);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(75, 20);
			this.buttonClose.TabIndex = 7;
			this.buttonClose.Text = "Close";
			// 
			// checkBoxDetails
			// 
			this.checkBoxDetails.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.checkBoxDetails.Location = new System.Drawing.Point(8, 68);
			this.checkBoxDetails.Name = "checkBoxDetails";
			this.checkBoxDetails.Size = new System.Drawing.Size(88, 20);
			this.checkBoxDetails.TabIndex = 6;
			this.checkBoxDetails.Text = "Show details";
			this.checkBoxDetails.CheckedChanged += new System.EventHandler(this.checkBoxDetails_CheckedChanged);
			// 
			// ErrorHandler
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(354, 101);
			this.Controls.Add(this.textBoxBody);
			this.Controls.Add(this.panel);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ErrorHandler";
			this.Padding = new System.Windows.Forms.Padding(4);
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Error";
			this.panel.ResumeLayout(false);
			this.panel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		public static void HandleException(Exception exc)
		{
			// Form.ActiveForm is null when none of the application's forms is active, so the
			// dialog then has no owner.
			HandleException(Form.ActiveForm, exc);
		}

		public static void HandleException(IWin32Window owner, Exception exc)
		{
			using (ErrorHandler f = new ErrorHandler(exc))
				f.ShowDialog(owner);
		}

		public static void HandleException(IWin32Window owner, string msg, Exception exc, string caption)
		{
			using (ErrorHandler f = new ErrorHandler(msg, exc, caption))
			{
				// The overloads that take a message and caption also show the dialog in the
				// taskbar, unlike the exception-only overload.
				f.ShowInTaskbar = true;
				f.ShowDialog(owner);
			}
		}

		public static void HandleException(IWin32Window owner, string msg, Exception exc, string caption, bool withDetails)
		{
			using (ErrorHandler f = new ErrorHandler(msg, exc, caption))
			{
				// Passing false hides the check box, so the details text cannot be opened.
				f.checkBoxDetails.Visible = withDetails;
				f.ShowInTaskbar = true;
				f.ShowDialog(owner);
			}
		}

		private void checkBoxDetails_CheckedChanged(object sender, System.EventArgs e)
		{
			SuspendLayout();

			if (checkBoxDetails.Checked)
			{
				textBoxBody.Visible = true;
				MaximumSize = new Size(640, 480);
				// The size is saved before the height doubles, e.g. from 130 to 260, and the new
				// 640 by 480 MaximumSize caps that growth.
				_originalSize = Size;
				Height += Height;
				textBoxBody.SelectionLength = 0;
				textBoxBody.Select();
			}
			else
			{
				// must reset
				WindowState = FormWindowState.Normal;
				textBoxBody.Visible = false;
				// Setting the maximum back to the saved size shrinks the form and locks it again,
				// because MinimumSize still equals that size.
				Size = MaximumSize = _originalSize;
			}
			ResumeLayout(true);
		}

		/// <summary>
		/// Ctrl+C with any details text selected puts the whole text on the clipboard and clears
		/// the selection. Returning true keeps the key from reaching the text box.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// special handling for Ctrl+C: copy the whole details text
			if ((keyData & Keys.KeyCode) == Keys.C && (keyData & Keys.Control) == Keys.Control && textBoxBody.SelectionLength > 0)
			{
				textBoxBody.SelectAll();
				textBoxBody.Copy();
				textBoxBody.Select(0, 0);
				return true;
			}
			return base.ProcessCmdKey (ref msg, keyData);
		}

		/// <summary>
		/// Ctrl+A selects all of the details text.
		/// </summary>
		private void textBoxBody_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Control && e.KeyCode == Keys.A)
				textBoxBody.SelectAll();
		}
	}
}
