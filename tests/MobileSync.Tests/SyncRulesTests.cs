/*
 * Sync rule tests call clsSync directly, not through the window. xUnit builds a new instance for
 * each test, so the constructor logs in as demo on top of the fresh state that SyncTestBase sets
 * up. The tests cover which sync options win, how a failed sync is reported, the date format sent
 * under another culture, and an empty download.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Mobile_Sync;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace MobileSync.Tests
{
    public class SyncRulesTests : SyncTestBase
    {
        public SyncRulesTests()
        {
            login();
        }

        [Fact]
        public void TheNewerSettingWinsAndTheKindsSwitchedOffAreSkipped()
        {
            Phone phone = new Phone();
            // The local settings date is older than the phone's "now", so the phone's options win
            // and contacts are switched off. The fifth local option stays "1", and Ann never
            // reaches the phone.
            clsSetting.syncoptiondatetime = "01/01/2020 10:00:00 AM";
            phone.Upload("uploadsyncwhat.php", "<Settings><Setting><Contact>0</Contact><Event>1</Event><Task>1</Task><Notes>1</Notes><Date>" +
                DateTime.Now.ToString(DateFormat) + "</Date></Setting></Settings>");
            add<Outlook.ContactItem>(Outlook.OlDefaultFolders.olFolderContacts, Outlook.OlItemType.olContactItem, c => c.FirstName = "Ann");
            Assert.True(sync());
            Assert.Equal(new[] { "0", "1", "1", "1", "1" }, clsSetting.syncOptions);
            Assert.Empty(phone.Download("Contact"));

            clsSetting.syncOptions = new[] { "1", "0", "1", "1", "1" };
            // Now the local options are dated a minute ahead, so they win and are pushed to the
            // panel as Contactlog "1" and Eventlog "0". Ann is then uploaded, and the phone
            // downloads exactly one contact.
            clsSetting.syncoptiondatetime = DateTime.Now.AddMinutes(1).ToString(DateFormat);
            Assert.True(sync());
            Assert.Equal("1", panel.Accounts[0].Settings["Contactlog"]);
            Assert.Equal("0", panel.Accounts[0].Settings["Eventlog"]);
            Assert.Single(phone.Download("Contact"));
        }

        [Fact]
        public void AFailedSyncIsRecordedAndUploadedAtTheNextSync()
        {
            string contacts = Path.Combine(Outlook._NameSpace.StoreFolder, "Contacts.xml");
            Directory.CreateDirectory(Outlook._NameSpace.StoreFolder);
            // An unreadable Contacts.xml makes the sync fail. The failure is queued locally with
            // "###" and is not sent to the panel yet.
            File.WriteAllText(contacts, "not a store");
            Assert.False(sync());
            Assert.StartsWith("Sync Failed###", Assert.Single(clsSetting.AddErrorList));
            Assert.Empty(panel.Accounts[0].Updates);

            File.Delete(contacts);
            // Once the file is gone the sync succeeds and uploads the queued failure. The local
            // list is emptied, and the panel's entry uses a space where the local one used "###".
            Assert.True(sync());
            Assert.Empty(clsSetting.AddErrorList);
            Assert.StartsWith("Sync Failed ", Assert.Single(panel.Accounts[0].Updates));
        }

        [Fact]
        public void ADayFirstCultureKeepsThePanelsDateFormat()
        {
            Phone phone = new Phone();
            clsSetting.syncoptiondatetime = "01/01/2020 10:00:00 AM";
            // The panel's options are dated 2030, so they win and notes are switched off. Only the
            // first four options are checked.
            phone.Upload("uploadsyncwhat.php", "<Settings><Setting><Contact>1</Contact><Event>1</Event><Task>1</Task><Notes>0</Notes><Date>12/31/2030 10:00:00 PM</Date></Setting></Settings>");
            add<Outlook.ContactItem>(Outlook.OlDefaultFolders.olFolderContacts, Outlook.OlItemType.olContactItem, c => c.FirstName = "Ann");
            add<Outlook.TaskItem>(Outlook.OlDefaultFolders.olFolderTasks, Outlook.OlItemType.olTaskItem, t => { t.Subject = "Report"; t.DueDate = new DateTime(2026, 12, 20, 21, 0, 0); });
            add<Outlook.AppointmentItem>(Outlook.OlDefaultFolders.olFolderCalendar, Outlook.OlItemType.olAppointmentItem, a => { a.Start = new DateTime(2026, 12, 24, 22, 0, 0); a.End = a.Start; });
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE the dates sent must keep the panel's MM/dd/yyyy hh:mm:ss tt format. For
            // example, the 21:00 due date must arrive as "09:00:00 PM". The finally block restores
            // the culture so later tests are unaffected.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.True(sync());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal(new[] { "1", "1", "1", "0" }, clsSetting.syncOptions.Take(4));
            // Ann has no birthday, so no DOB element is sent. The task has no reminder, so
            // remindertime is empty.
            Assert.Null(Assert.Single(phone.Download("Contact")).Element("DOB"));
            XElement task = Assert.Single(phone.Download("Task"));
            Assert.Equal("12/20/2026 09:00:00 PM", task.Element("duedate").Value);
            Assert.Equal("", task.Element("remindertime").Value);
            Assert.Equal("12/24/2026 10:00:00 PM", Assert.Single(phone.Download("Event")).Element("startdate").Value);
            // ParseExact throws if the recorded last-sync time is not in the panel format, which
            // fails the test.
            DateTime.ParseExact(panel.Accounts[0].LastSync["1"], DateFormat, CultureInfo.InvariantCulture);
        }

        [Fact]
        public void AnEmptyDownloadIsNothingToApply()
        {
            // With nothing queued, downloadData returns false and leaves downarraystring empty.
            Assert.False(new clsHTTP().downloadData("downloaddata.php", "Event"));
            Assert.Equal("", clsGlobal.downarraystring);
        }
    }
}
