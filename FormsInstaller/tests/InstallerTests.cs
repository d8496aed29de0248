/*
 * Tests the wizard by clicking its buttons with PerformClick, checking both the files it writes
 * and the server folders it stores. Each test gets its own random temporary folder for the server
 * folders. Form files go into the Forms folder beside the assembly, which is the folder Wizard.Run
 * reads. The constructor clears the Forms key under HKEY_LOCAL_MACHINE, so every test starts with
 * no stored servers. Dispose removes the temporary tree and the form files.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace FormsInstaller.Tests
{
    /// <summary>
    /// The wizard driven through its own buttons, and the rules of Tools it rests on. Both use the
    /// machine registry's Forms key, which each test clears first.
    /// </summary>
    public class InstallerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh random folder.
        /// </summary>
        private readonly string _temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// This is the same path Wizard.Run builds.
        /// </summary>
        private readonly string _forms = Path.Combine(Path.GetDirectoryName(typeof(Wizard).Assembly.Location), "Forms");

        public InstallerTests()
        {
            // Passing false means a missing key raises no error.
            Registry.LocalMachine.DeleteSubKeyTree(Tools.RegistryBase + @"\Forms", false);
            Directory.CreateDirectory(_temp);
            Directory.CreateDirectory(_forms);
        }

        public void Dispose()
        {
            Directory.Delete(_temp, true);
            // Only the files are deleted; the Forms folder itself is left in place.
            foreach (string file in Directory.GetFiles(_forms))
                File.Delete(file);
        }

        /// <summary>
        /// Creates a named subfolder of the test's temporary folder and returns its full path.
        /// </summary>
        private string Folder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(_temp, name)).FullName;
        }

        [Fact]
        public void WizardInstallsFormsOnBothServersAndUninstallRemovesThem()
        {
            string server1 = Folder("server1"), server2 = Folder("server2");
            File.WriteAllText(Path.Combine(_forms, "order.frm"), "order");
            File.WriteAllText(Path.Combine(_forms, "invoice.frm"), "invoice");

            using (var wizard = new Wizard())
            {
                wizard.Show();
                // PerformClick raises Click only when the button can be selected, and that
                // requires the form to be shown. This click goes from Type to Servers.
                wizard.buttonNext.PerformClick();
                wizard.textServer1.Text = server1;
                wizard.textServer2.Text = server2;
                // Checks and stores both servers, then shows Progress, which runs the copy.
                wizard.buttonNext.PerformClick();
                // Two forms on two servers make four steps.
                Assert.Equal(4, wizard.listProgress.Items.Count);
                wizard.buttonNext.PerformClick();
                Assert.Equal("4 steps succeeded, 0 failed.", wizard.labelFinish.Text);
                wizard.buttonNext.PerformClick();
                // Next on the Finish page closes the form.
                Assert.False(wizard.Visible);
            }
            foreach (string server in new[] { server1, server2 })
            {
                Assert.Equal("order", File.ReadAllText(Path.Combine(server, "order.frm")));
                Assert.Equal("invoice", File.ReadAllText(Path.Combine(server, "invoice.frm")));
            }
            Assert.Equal(server1, Tools.GetFormServer1());
            Assert.Equal(server2, Tools.GetFormServer2());

            using (var wizard = new Wizard())
            {
                wizard.Show();
                wizard.radioUninstall.Checked = true;
                // Opens the Uninstall page, which lists the stored servers.
                wizard.buttonNext.PerformClick();
                Assert.Contains(server2, wizard.labelUninstall.Text);
                // The first click shows Progress and deletes the files; the second shows Finish.
                wizard.buttonNext.PerformClick();
                wizard.buttonNext.PerformClick();
                Assert.Equal("4 steps succeeded, 0 failed.", wizard.labelFinish.Text);
            }
            Assert.Empty(Directory.GetFiles(server1));
            Assert.Empty(Directory.GetFiles(server2));
        }

        [Fact]
        public void ServersPageStaysForAnEmptyFirstServerOrAMissingFolder()
        {
            using (var wizard = new Wizard())
            {
                wizard.Show();
                wizard.buttonNext.PerformClick();
                // The field was loaded from the cleared storage; it is set empty here explicitly.
                wizard.textServer1.Text = "";
                wizard.buttonNext.PerformClick();
                // textServer1 is visible only while the Servers panel is, so this shows the wizard
                // stayed on that page.
                Assert.True(wizard.textServer1.Visible);
                Assert.Equal("Form server 1 is needed.", wizard.labelMessage.Text);

                string missing = Path.Combine(_temp, "missing");
                wizard.textServer1.Text = Folder("server1");
                wizard.textServer2.Text = missing;
                wizard.buttonNext.PerformClick();
                Assert.True(wizard.textServer1.Visible);
                Assert.Contains(missing, wizard.labelMessage.Text);
            }
            // Neither check passed, so nothing was stored.
            Assert.Null(Tools.GetFormServer1());
        }

        [Fact]
        public void UninstallWithNoStoredServerCannotGoOn()
        {
            using (var wizard = new Wizard())
            {
                wizard.Show();
                wizard.radioUninstall.Checked = true;
                wizard.buttonNext.PerformClick();
                // With no stored server, Next is disabled on the Uninstall page.
                Assert.False(wizard.buttonNext.Enabled);
                Assert.Contains("No form servers", wizard.labelUninstall.Text);
            }
        }

        [Fact]
        public void CopyOverwritesAndClearsReadOnly()
        {
            string source = Path.Combine(Folder("source"), "form.frm"), dest = Folder("dest");
            File.WriteAllText(source, "new");
            // The source is read-only, and the destination already holds an older file.
            File.SetAttributes(source, FileAttributes.ReadOnly);
            File.WriteAllText(Path.Combine(dest, "form.frm"), "old");

            Assert.True(Tools.MyCopyFile(source, dest, "form.frm"));
            Assert.Equal("new", File.ReadAllText(Path.Combine(dest, "form.frm")));
            // The copy must not carry the read-only flag over to the destination.
            Assert.Equal(0, (int)(File.GetAttributes(Path.Combine(dest, "form.frm")) & FileAttributes.ReadOnly));
            // The read-only flag is cleared so Dispose's recursive Directory.Delete can remove the
            // file.
            File.SetAttributes(source, FileAttributes.Normal);
        }

        [Fact]
        public void DeleteFailuresGiveTheirMessage()
        {
            string missing = Path.Combine(_temp, "missing");
            // Setting a known value first proves the call overwrote the message.
            Tools._lastMessage = "previous";
            Assert.False(Tools.MyDeleteFile(missing, "form.frm"));
            Assert.Equal("Failed to delete file: " + missing + "\\form.frm (folder not found)", Tools._lastMessage);

            Assert.False(Tools.MyDeleteDir(missing));
            Assert.StartsWith("Failed to delete directory: '" + missing + "'", Tools._lastMessage);
        }

        [Fact]
        public void FormServerPutIsReadBackAndUnsetReadsNull()
        {
            // The key was cleared, so an unset server reads back as null.
            Assert.Null(Tools.GetFormServer2());
            Assert.True(Tools.PutFormServer2(@"\\forms\share"));
            Assert.Equal(@"\\forms\share", Tools.GetFormServer2());
        }
    }
}
