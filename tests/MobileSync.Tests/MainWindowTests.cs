/*
 * UI-level tests drive frmMain through its named controls, as a user would. Each test clicks a
 * button with PerformClick and pumps the message loop until Sync is enabled again, then reads
 * lblStatus or the progress labels. The tests share static state in Program, clsSetting, clsGlobal
 * and frmMain.objProgress, which SyncTestBase resets before each test, along with the panel server
 * it starts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Mobile_Sync;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace MobileSync.Tests
{
    public class MainWindowTests : SyncTestBase
    {
        [Fact]
        public void StartOpensTheMainWindowAndASecondStartExits()
        {
            Program.MainForm = new frmMain();
            Program.MainForm.Show();
            Assert.True(Program.MainForm.Visible);
            Assert.Equal("Mobile Sync", Program.MainForm.Text);

            frmMain running = Program.MainForm;
            // Holding the named mutex "MobileSync" makes this process look like a running
            // instance. Main is non-public, static and takes no arguments, so it is invoked by
            // reflection with null. The next assertion checks that Main left the running window in
            // Program.MainForm.
            using (new Mutex(true, "MobileSync"))
            {
                typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            Assert.Same(running, Program.MainForm);
            running.Dispose();
        }

        [Fact]
        public void LoginFromTheMainWindowStoresTheAccountAndAWrongPasswordShowsThePanelsAnswer()
        {
            using (frmMain form = new frmMain())
            {
                form.Show();
                control<TextBox>(form, "txtUsername").Text = "demo";
                control<TextBox>(form, "txtPassword").Text = "wrong";
                control<Button>(form, "btnLogin").PerformClick();
                // The panel's answer is shown raw, "0_" prefix included, and userid stays empty
                // after the failed login.
                Assert.Equal("0_Invalid user name or password", control<Label>(form, "lblStatus").Text);
                Assert.Equal("", clsSetting.userid);

                control<TextBox>(form, "txtPassword").Text = "secret";
                control<Button>(form, "btnLogin").PerformClick();
                Assert.Equal("Logged in as demo.", control<Label>(form, "lblStatus").Text);
                Assert.Equal("1", clsSetting.userid);
                Assert.Equal("1", clsSetting.mobileid);
                Assert.Equal("secret", clsSetting.password);
                // The password is kept in memory in clsSetting, but settings.xml must not contain
                // it as plain text.
                Assert.DoesNotContain("secret", File.ReadAllText(Path.Combine(clsSetting.folder, "settings.xml")));
            }

            // no answer, or an empty one, is no login
            panel.Stop();
            // With the panel stopped the request cannot connect, and Login is expected to return
            // false rather than throw.
            Assert.False(new clsHTTP().Login("demo", "secret"));
            // This listener on the same prefix takes a single request and closes it with an empty
            // response. Login runs while it is started, and its result is kept in loggedIn so the
            // listener can be stopped before the assertion.
            HttpListener empty = new HttpListener();
            empty.Prefixes.Add(Prefix);
            empty.Start();
            empty.BeginGetContext(result => empty.EndGetContext(result).Response.Close(), null);
            bool loggedIn = new clsHTTP().Login("demo", "secret");
            empty.Stop();
            Assert.False(loggedIn);
        }

        [Fact]
        public void ASyncIsListedAndItsSummaryShowsTheCounts()
        {
            login();
            // The phone queues Bob, and Outlook holds Ann. After the sync there is 1 contact
            // uploaded and 1 downloaded, with 1 contact before and 2 after, which is the row
            // checked below.
            new Phone().Upload("uploadcontact.php", "<contacts><contact><FirstName>Bob</FirstName><mrid>p1</mrid><action>0</action></contact></contacts>");
            add<Outlook.ContactItem>(Outlook.OlDefaultFolders.olFolderContacts, Outlook.OlItemType.olContactItem, c => c.FirstName = "Ann");
            using (frmMain form = new frmMain())
            {
                form.Show();
                Assert.Equal("The sync is complete.", syncFromMainWindow(form));
                ListBox dates = control<ListBox>(form, "lstSyncDates");
                Assert.Equal(1, dates.Items.Count);
                dates.SelectedIndex = 0;

                object[] contactRow = null;
                // The assertion right after PerformClick expects the row to be read already. A
                // WinForms timer ticks on the UI thread while the summary runs, polls every 100 ms
                // until a frmSyncSummary is open, copies its first grid row and closes it.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    frmSyncSummary summary = Application.OpenForms.OfType<frmSyncSummary>().FirstOrDefault();
                    if (summary == null) return;
                    timer.Stop();
                    DataGridView grid = control<DataGridView>(summary, "dataGridView1");
                    contactRow = grid.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value).ToArray();
                    summary.Close();
                };
                timer.Start();
                control<Button>(form, "btnSummary").PerformClick();
                // Items, uploaded, downloaded, before the sync, after it
                Assert.Equal(new object[] { "Contact", "1", "1", "1", "2" }, contactRow);
            }
        }

        [Fact]
        public void TheMainWindowSaysWhenTheConnectionOrTheAccountStopsTheSync()
        {
            using (frmMain form = new frmMain())
            {
                form.Show();
                // The panel accounts "gone" and "off" carry a third field, 1 or 2, which is
                // expected to stop the sync with the matching message. The same window is reused
                // for each of the three syncs.
                login("gone", "pw");
                Assert.Equal("Account Deleted: the sync stopped.", syncFromMainWindow(form));
                login("off", "pw");
                Assert.Equal("Disable Sync: the sync stopped.", syncFromMainWindow(form));
                panel.Stop();
                Assert.Equal("No internet connection: the sync stopped.", syncFromMainWindow(form));
            }
        }

        [Fact]
        public void CancelStopsTheSyncAndSyncWorksAgain()
        {
            login();
            string[] own = Enumerable.Range(1, 400).Select(i => "Own" + i).ToArray();
            string[] phones = Enumerable.Range(1, 300).Select(i => "Phone" + i).ToArray();
            // 400 contacts are written straight into the store's Contacts.xml and 300 are queued
            // on the phone. This makes the sync long enough to interrupt during its download
            // stage.
            Directory.CreateDirectory(Outlook._NameSpace.StoreFolder);
            new XElement("Items", own.Select(n => new XElement("Item", new XElement("FirstName", n)))).Save(Path.Combine(Outlook._NameSpace.StoreFolder, "Contacts.xml"));
            new Phone().Upload("uploadcontact.php", "<contacts>" + string.Concat(phones.Select(n => "<contact><FirstName>" + n + "</FirstName><mrid>" + n + "</mrid><action>0</action></contact>")) + "</contacts>");
            using (frmMain form = new frmMain())
            {
                form.Show();
                Button sync = control<Button>(form, "btnSync");
                sync.PerformClick();
                // The sync runs in the background, so the button is disabled as soon as
                // PerformClick returns.
                Assert.False(sync.Enabled);
                Label stage = control<Label>(frmMain.objProgress, "lbltype");
                Label number = control<Label>(frmMain.objProgress, "lblnumber");
                int added = 0;
                // Each count change during the "Downloading Contact..." stage is counted. The loop
                // waits for 40 downloaded contacts, or at most 60 s, so the cancel lands
                // mid-download.
                number.TextChanged += (s, e) => added += stage.Text == "Downloading Contact..." ? 1 : 0;
                Stopwatch watch = Stopwatch.StartNew();
                while (added < 40 && watch.Elapsed.TotalSeconds < 60)
                    Application.DoEvents();
                // what Cancel does once confirmed
                frmMain.objProgress.isExit = true;
                frmMain.objProgress.Close();
                // configureSync re-enables Sync and sets the cancelled message without waiting for
                // the background work.
                form.configureSync();
                Assert.True(sync.Enabled);
                Assert.Equal("The sync was cancelled.", control<Label>(form, "lblStatus").Text);
                // The interrupted sync is expected to record a failure in AddErrorList once its
                // background work stops.
                while (clsSetting.AddErrorList.Count == 0 && watch.Elapsed.TotalSeconds < 60)
                    Application.DoEvents();
                // the settings stay whole: the next start keeps the login
                Assert.Equal("1", XElement.Load(Path.Combine(clsSetting.folder, "settings.xml")).Element("userid").Value);

                // The next full sync must leave all 700 names in the contacts folder. It also
                // uploads the recorded failure: the local list empties and the panel gets exactly
                // one "Sync Failed " update.
                Assert.Equal("The sync is complete.", syncFromMainWindow(form));
                Assert.Empty(own.Concat(phones).Except(items<Outlook.ContactItem>(Outlook.OlDefaultFolders.olFolderContacts).Select(c => c.FirstName)));
                Assert.Empty(clsSetting.AddErrorList);
                Assert.StartsWith("Sync Failed ", Assert.Single(panel.Accounts[0].Updates));
            }
        }

        [Fact]
        public void TheProgressWindowShowsEachStageAndCount()
        {
            login();
            add<Outlook.TaskItem>(Outlook.OlDefaultFolders.olFolderTasks, Outlook.OlItemType.olTaskItem, t => t.Subject = "one");
            add<Outlook.TaskItem>(Outlook.OlDefaultFolders.olFolderTasks, Outlook.OlItemType.olTaskItem, t => t.Subject = "two");
            // These labels belong to the progress window that the base class puts in
            // frmMain.objProgress. The handler logs the stage together with the count on every
            // count change.
            Label stage = control<Label>(frmMain.objProgress, "lbltype");
            Label number = control<Label>(frmMain.objProgress, "lblnumber");
            var shown = new System.Collections.Generic.List<string>();
            number.TextChanged += (s, e) => shown.Add(stage.Text + " " + number.Text);

            Assert.True(sync());
            Assert.Contains("Uploading Task... 1 of 2", shown);
            Assert.Contains("Uploading Task... 2 of 2", shown);
            // After the sync the stage label still shows the last stage it reached.
            Assert.Equal("Downloading Details...", stage.Text);
        }
    }
}
