/*
 * Runs a page-by-page wizard that installs form files into one or two server folders, or removes
 * them. Each page is a hidden full-size panel, and ShowPage makes only one of them visible. A
 * docked bottom bar holds the message label and the buttons. Next looks at _page to choose what
 * happens. From Type, the radio choice sets _installType and leads to Servers or Uninstall.
 * Servers checks its folders and stores them through Tools before moving on. Showing Progress
 * starts Run straight away, and Finish reports the counts Run left behind.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Nornenia.UI;

namespace FormsInstaller
{
    /// <summary>
    /// The installer's wizard: one panel a page, shown by its ePages value, with Back, Next and
    /// Cancel. Type leads to Servers (install) or Uninstall, then Progress and Finish.
    /// </summary>
    class Wizard : NorneniaForm
    {
        /// <summary>
        /// Entries are indexed by (int)page, so every ePages value must lie between zero and the
        /// count of values minus one.
        /// </summary>
        private readonly Panel[] _pages = new Panel[Enum.GetValues(typeof(ePages)).Length];
        /// <summary>
        /// Next reads this field to decide where the current page leads.
        /// </summary>
        private ePages _page;
        /// <summary>
        /// Set only when leaving the Type page; Run reads it to choose between copying and
        /// deleting.
        /// </summary>
        private eInstallType _installType;
        /// <summary>
        /// Reset at the start of each Run and shown on the Finish page.
        /// </summary>
        private int _succeeded, _failed;

        /// <summary>
        /// The tests drive the wizard through these fields.
        /// </summary>
        internal RadioButton radioInstall, radioUninstall;
        internal TextBox textServer1, textServer2;
        internal Label labelUninstall, labelFinish, labelMessage;
        internal DListView listProgress;
        internal RoundedButton buttonBack, buttonNext, buttonCancel;

        public Wizard()
            : base(true)
        {
            Text = "Forms Installer";
            ClientSize = new Size(460, 300);

            radioInstall = new RadioButton { Text = "Install the forms", Location = new Point(20, 40), AutoSize = true, Checked = true };
            radioUninstall = new RadioButton { Text = "Uninstall the forms", Location = new Point(20, 70), AutoSize = true };
            // The page panels are added before the bottom bar. WinForms docks the last-added
            // control first, so the bar claims its bottom strip before the Fill panels share what
            // is left.
            AddPage(ePages.Type, "Choose whether to add the forms or remove them.", radioInstall, radioUninstall);

            textServer1 = new TextBox { Location = new Point(130, 40), Width = 310 };
            textServer2 = new TextBox { Location = new Point(130, 70), Width = 310 };
            AddPage(ePages.Servers, "The folders of the form servers:",
                new Label { Text = "Form server 1:", Location = new Point(20, 43), AutoSize = true }, textServer1,
                new Label { Text = "Form server 2:", Location = new Point(20, 73), AutoSize = true }, textServer2);

            labelUninstall = new Label { Location = new Point(20, 40), Size = new Size(420, 150) };
            AddPage(ePages.Uninstall, "Remove the forms", labelUninstall);

            listProgress = new DListView { Location = new Point(20, 40), Size = new Size(420, 200), CheckBoxes = false };
            AddPage(ePages.Progress, "Progress", listProgress);

            labelFinish = new Label { Location = new Point(20, 40), Size = new Size(420, 60) };
            AddPage(ePages.Finish, "Finished", labelFinish);

            labelMessage = new Label { Location = new Point(10, 8), Size = new Size(200, 32), ForeColor = Color.DarkRed };
            buttonBack = new RoundedButton { Text = "< Back", Location = new Point(215, 10), Size = new Size(75, 23) };
            buttonNext = new RoundedButton { Text = "Next >", Location = new Point(295, 10), Size = new Size(75, 23) };
            buttonCancel = new RoundedButton { Text = "Cancel", Location = new Point(375, 10), Size = new Size(75, 23) };
            // Back always returns to Type, whichever page it is pressed on.
            buttonBack.Click += (s, e) => ShowPage(ePages.Type);
            buttonNext.Click += (s, e) => Next();
            buttonCancel.Click += (s, e) => Close();
            var bar = new Panel { Dock = DockStyle.Bottom, Height = 44 };
            bar.Controls.AddRange(new Control[] { labelMessage, buttonBack, buttonNext, buttonCancel });
            Controls.Add(bar);

            // Every panel starts hidden, so this call shows the first page and sets the first
            // button states.
            ShowPage(ePages.Type);
        }

        /// <summary>
        /// Builds a hidden Fill panel for one page with a bold title at the top, stores it in that
        /// page's slot and adds it to the form.
        /// </summary>
        private void AddPage(ePages page, string title, params Control[] controls)
        {
            var panel = new Panel { Dock = DockStyle.Fill, Visible = false };
            // The title font is the form's own font made bold.
            panel.Controls.Add(new Label { Text = title, Location = new Point(20, 12), AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
            panel.Controls.AddRange(controls);
            _pages[(int)page] = panel;
            Controls.Add(panel);
        }

        /// <summary>
        /// Makes the chosen page the only visible panel, resets the bottom bar for it, then does
        /// that page's own work. Progress runs the whole job here, and Finish shows its result.
        /// </summary>
        private void ShowPage(ePages page)
        {
            _page = page;
            foreach (Panel panel in _pages)
            {
                // Slots for ePages values that never got a page stay null and are skipped.
                if (panel != null)
                    panel.Visible = panel == _pages[(int)page];
            }
            // Clears any message left by a failed check on the page before.
            labelMessage.Text = "";
            // Back is disabled on Type, Progress and Finish.
            buttonBack.Enabled = page == ePages.Servers || page == ePages.Uninstall;
            buttonNext.Enabled = true;
            // On Finish, Next becomes Close, because Next() closes the form from that page; Cancel
            // is disabled there.
            buttonNext.Text = page == ePages.Finish ? "Close" : "Next >";
            buttonCancel.Enabled = page != ePages.Finish;

            switch (page)
            {
                case ePages.Servers:
                    // Both fields are reloaded from storage each time this page shows, so text
                    // typed before pressing Back is replaced.
                    textServer1.Text = Tools.GetFormServer1();
                    textServer2.Text = Tools.GetFormServer2();
                    break;
                case ePages.Uninstall:
                    string server1 = Tools.GetFormServer1(), server2 = Tools.GetFormServer2();
                    // With no stored server there is nothing to remove, so the wizard cannot go on.
                    buttonNext.Enabled = !string.IsNullOrEmpty(server1) || !string.IsNullOrEmpty(server2);
                    // Both servers are listed, so one that is not stored shows up as a blank line.
                    labelUninstall.Text = buttonNext.Enabled
                        ? "The forms will be removed from these form servers:\n\n" + server1 + "\n" + server2 + "\n\nPress Next to remove them."
                        : "No form servers are stored, so there are no forms to remove.";
                    break;
                case ePages.Progress:
                    // The job runs on the UI thread inside the click, so the list is complete once
                    // the click that reached this page returns.
                    Run();
                    break;
                case ePages.Finish:
                    // Two forms on two servers, all copied, gives "4 steps succeeded, 0 failed."
                    labelFinish.Text = _succeeded + " steps succeeded, " + _failed + " failed.";
                    break;
            }
        }

        private void Next()
        {
            switch (_page)
            {
                case ePages.Type:
                    // This is the only place the install type is captured.
                    _installType = radioInstall.Checked ? eInstallType.Install : eInstallType.Uninstall;
                    ShowPage(_installType == eInstallType.Install ? ePages.Servers : ePages.Uninstall);
                    break;
                case ePages.Servers:
                    // Server 1 is required and server 2 is optional.
                    if (textServer1.Text.Length == 0)
                    {
                        labelMessage.Text = "Form server 1 is needed.";
                        return;
                    }
                    // Each non-empty box must pass Tools.CheckServer. The first failure shows a
                    // message and stops, so nothing is stored.
                    foreach (TextBox box in new[] { textServer1, textServer2 })
                    {
                        if (box.Text.Length > 0 && !Tools.CheckServer(box.Text))
                        {
                            labelMessage.Text = "The form server '" + box.Text + "' cannot be reached.";
                            return;
                        }
                    }
                    // Both values are stored only after both checks pass. Run reads these stored
                    // values, not the text boxes.
                    Tools.PutFormServer1(textServer1.Text);
                    Tools.PutFormServer2(textServer2.Text);
                    ShowPage(ePages.Progress);
                    break;
                // Uninstall goes straight to Progress and uses the servers already stored.
                case ePages.Uninstall:
                    ShowPage(ePages.Progress);
                    break;
                case ePages.Progress:
                    ShowPage(ePages.Finish);
                    break;
                case ePages.Finish:
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Copies each form into, or deletes it from, each stored server and lists every step's
        /// message.
        /// </summary>
        private void Run()
        {
            // The counts and the list are reset so every run starts from zero.
            _succeeded = _failed = 0;
            listProgress.Items.Clear();
            // The forms to copy, or the names to delete, come from a Forms folder beside the
            // assembly. Directory.GetFiles throws if that folder is missing.
            string forms = Path.Combine(Path.GetDirectoryName(typeof(Wizard).Assembly.Location), "Forms");

            // Server 1 is handled before server 2, and a null or empty server is skipped.
            foreach (string server in new[] { Tools.GetFormServer1(), Tools.GetFormServer2() })
            {
                if (string.IsNullOrEmpty(server))
                    continue;
                // Only files directly in the folder are taken; subfolders are ignored.
                foreach (string file in Directory.GetFiles(forms))
                {
                    // Uninstall deletes by the names of the files now in the local Forms folder,
                    // so only files with those names are removed from a server.
                    bool ok = _installType == eInstallType.Install
                        ? Tools.MyCopyFile(file, server, Path.GetFileName(file))
                        : Tools.MyDeleteFile(server, Path.GetFileName(file));
                    if (ok)
                        _succeeded++;
                    else
                        _failed++;
                    // The row text is Tools._lastMessage as left by the call just made; a failed
                    // step is drawn in red.
                    listProgress.Items.Add(new DListViewItem(Tools._lastMessage, -1, CheckState.Unchecked, false, ok ? SystemColors.ControlText : Color.Red));
                }
            }
        }
    }
}
