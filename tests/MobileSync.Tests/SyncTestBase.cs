/*
 * The base class resets the shared static state before each test. It then shows a progress window
 * and starts a PanelServer on a fixed local port with three accounts. Dispose stops the server and
 * closes the progress windows. Helpers let tests log in, run a sync, add and read Outlook items,
 * find controls by name and sync through the window. Phone talks to the panel as a second device
 * of the demo account and queues or fetches changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml.Linq;
using DevicePanel;
using Mobile_Sync;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MobileSync.Tests
{
    // Each test starts from an empty Outlook store, fresh settings and a new device panel stand-in.
    public abstract class SyncTestBase : IDisposable
    {
        public const string Prefix = "http://127.0.0.1:18080/panel/";
        public const string DateFormat = "MM/dd/yyyy hh:mm:ss tt";
        /// <summary>
        /// The static initializer runs before any instance. It points XDG_CONFIG_HOME at a temp
        /// folder named after the process id, and the constructor empties that folder before every
        /// test.
        /// </summary>
        static readonly string home = setHome();
        protected readonly PanelServer panel;
        readonly frmProgressbar progress = new frmProgressbar();
        protected readonly Outlook._NameSpace outlook = new Outlook.Application().Session;

        static string setHome()
        {
            string dir = Path.Combine(Path.GetTempPath(), "MobileSync.Tests." + Process.GetCurrentProcess().Id, "config");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            return dir;
        }

        protected SyncTestBase()
        {
            if (Directory.Exists(home)) Directory.Delete(home, true);
            Directory.CreateDirectory(clsSetting.folder);
            // Every kind is switched on, the settings have no date and there is no login, so each
            // test starts from the same point.
            clsSetting.syncOptions = new[] { "1", "1", "1", "1", "1" };
            clsSetting.synctype = bool.TrueString;
            clsSetting.syncoptiondatetime = clsSetting.userid = clsSetting.mobileid = "";
            foreach (List<string> list in new[] { clsSetting.AddErrorList, clsSetting.CurrentContactList, clsSetting.CurrentCalendarList,
                clsSetting.CurrentTaskList, clsSetting.CurrentNoteList, clsSetting.LocalContactList, clsSetting.LocalCalendarList,
                clsSetting.LocalTaskList, clsSetting.LocalNoteList, clsSetting.PoomUploadAcknoledgeList })
                list.Clear();
            clsGlobal.clear();
            clsGlobal.netStatus = bool.TrueString;
            clsGlobal.accountDetail = clsGlobal.downarraystring = "";
            // Syncs report to frmMain.objProgress, so this test's window is put there and shown
            // before any sync runs.
            frmMain.objProgress = progress;
            progress.Show();
            // Accounts are user:password with an optional third field. In this set only gone and
            // off carry one.
            panel = new PanelServer(Prefix, new[] { "demo:secret", "gone:pw:1", "off:pw:2" });
            panel.Start();
        }

        public void Dispose()
        {
            panel.Stop();
            // frmMain may have put a new window in objProgress during the test, so both are
            // closed. Setting isExit before Close matches what the cancel test does.
            foreach (frmProgressbar window in new[] { progress, frmMain.objProgress })
            {
                window.isExit = true;
                window.Close();
            }
        }

        protected static void login(string user = "demo", string password = "secret")
        {
            clsHTTP http = new clsHTTP();
            // Both Login and registerPhone are asserted, so a bad account fails the test at this
            // call.
            Assert.True(http.Login(user, password));
            Assert.True(http.registerPhone("register_mobile.php"));
        }

        // The sync as frmMain runs it, with the progress window that frmMain creates.
        protected static bool sync()
        {
            return new clsSync().startSync();
        }

        protected T add<T>(Outlook.OlDefaultFolders folder, Outlook.OlItemType type, Action<T> set) where T : Outlook.OutlookItem
        {
            // The cast assumes the item type matches T. The setter runs before Save, so only the
            // finished item is stored.
            T item = (T)outlook.GetDefaultFolder(folder).Items.Add(type);
            set(item);
            item.Save();
            return item;
        }

        protected List<T> items<T>(Outlook.OlDefaultFolders folder)
        {
            return outlook.GetDefaultFolder(folder).Items.Cast<T>().ToList();
        }

        protected static T control<T>(Form form, string name) where T : Control
        {
            // Find searches nested controls too. Single throws if the name is missing or appears
            // twice.
            return (T)form.Controls.Find(name, true).Single();
        }

        // Clicks Sync in the main window and waits until Sync is usable again; returns the window's message.
        protected static string syncFromMainWindow(frmMain form)
        {
            Button sync = control<Button>(form, "btnSync");
            sync.PerformClick();
            Stopwatch watch = Stopwatch.StartNew();
            // The wait gives up after 60 s and returns whatever message is shown at that point.
            while (!sync.Enabled && watch.Elapsed.TotalSeconds < 60)
                Application.DoEvents();
            return control<Label>(form, "lblStatus").Text;
        }
    }

    // The phone: a second device of the same account, talking to the panel directly.
    public class Phone
    {
        readonly WebClient web = new WebClient { Encoding = System.Text.Encoding.UTF8 };
        readonly string uid, mid;

        public Phone()
        {
            // The answer is split on '_'. Its second and third fields become the uid and mid used
            // for every later request.
            string[] answer = post("login_pc.php", "usr=demo&pwd=secret&device=Phone&deviceid=phone&loggeduser=phone").Split('_');
            uid = answer[1];
            mid = answer[2];
        }

        string post(string page, string body)
        {
            web.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            return web.UploadString(SyncTestBase.Prefix + page, body);
        }

        public void Upload(string page, string xml)
        {
            // Every upload must be answered "1_SUCCESS", or the test fails here.
            Assert.Equal("1_SUCCESS", post(page, "uid=" + uid + "&mid=" + mid + "&content=" + xml));
        }

        // Downloads the changes queued for the phone and acknowledges them, giving new records the id "p" + tid.
        public List<XElement> Download(string item)
        {
            // Each row returned is acknowledged with its tid and action. Acknowledged rows are not
            // expected to come back on a later download.
            List<XElement> rows = XDocument.Parse(post("downloaddata.php", "UID=" + uid + "&MID=" + mid + "&Item=" + item)).Root.Elements().ToList();
            post("ackdata.php", "Content=<acks>" + string.Concat(rows.Select(r => "<ack><TID>" + r.Element("tid").Value + "</TID><MRID>" +
                ((string)r.Element("mrid") ?? "p" + r.Element("tid").Value) + "</MRID><ACTION>" + r.Element("action").Value + "</ACTION></ack>")) + "</acks>");
            return rows;
        }
    }
}
