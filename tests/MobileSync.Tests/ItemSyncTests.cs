using System;
using System.Linq;
using System.Xml.Linq;
using Mobile_Sync;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace MobileSync.Tests
{
    public class ItemSyncTests : SyncTestBase
    {
        const Outlook.OlDefaultFolders Contacts = Outlook.OlDefaultFolders.olFolderContacts;
        const Outlook.OlDefaultFolders Calendar = Outlook.OlDefaultFolders.olFolderCalendar;
        const Outlook.OlDefaultFolders Tasks = Outlook.OlDefaultFolders.olFolderTasks;
        readonly Phone phone;

        /// <summary>
        /// xUnit builds a new instance for every fact, so each test starts logged in and with its
        /// own Phone.
        /// </summary>
        public ItemSyncTests()
        {
            login();
            phone = new Phone();
        }

        /// <summary>
        /// mrid is read through a cast, so a row without an mrid gives null. The panel adds mrid
        /// only once the phone's id is linked to the record, so a first download expects null.
        /// Passing a null tag skips the value check, which the delete rows use.
        /// </summary>
        static void assertRow(XElement row, string action, string mrid, string tag, string value)
        {
            Assert.Equal(action, row.Element("action").Value);
            Assert.Equal(mrid, (string)row.Element("mrid"));
            if (tag != null) Assert.Equal(value, row.Element(tag).Value);
        }

        [Fact]
        public void ContactsAddedEditedAndDeletedInOutlookReachThePhone()
        {
            Outlook.ContactItem contact = add<Outlook.ContactItem>(Contacts, Outlook.OlItemType.olContactItem, c => { c.FirstName = "Ann"; c.IMAddress = "ann@im"; });
            Assert.True(sync());
            XElement row = Assert.Single(phone.Download("Contact"));
            // The item was added in Outlook, yet the phone sees action 1: the panel queues every
            // change that is not a delete as action 1 for the other devices.
            assertRow(row, "1", null, "IM", "ann@im");
            // Later rows are expected to carry "p" plus this row's tid as mrid (tid 7 gives p7),
            // so the phone's acknowledgment must have linked that id to the panel record.
            string phoneID = "p" + row.Element("tid").Value;

            contact.FirstName = "Anna";
            contact.Save();
            Assert.True(sync());
            assertRow(Assert.Single(phone.Download("Contact")), "1", phoneID, "FirstName", "Anna");

            contact.Delete();
            Assert.True(sync());
            // The delete reaches the phone only because the record is linked to it; the panel
            // queues deletes just for devices that hold a link.
            assertRow(Assert.Single(phone.Download("Contact")), "2", phoneID, null, null);
        }

        [Fact]
        public void ContactsThePhoneAddsEditsAndDeletesArriveInOutlookOnceInTwoWayMode()
        {
            // Empty Anniversary and a DOB in MM/dd/yyyy form test the date handling: DOB becomes
            // 1980-05-17, and the empty date becomes 4501-01-01, the date Outlook uses for no
            // date.
            phone.Upload("uploadcontact.php", "<contacts><contact><FirstName>Bob</FirstName><LastName>Müller</LastName><IM>bob@im</IM><DOB>05/17/1980</DOB><Anniversary></Anniversary>" +
                "<HomeStreet>Main St</HomeStreet><mrid>p1</mrid><action>0</action></contact></contacts>");
            Assert.True(sync());
            Outlook.ContactItem contact = Assert.Single(items<Outlook.ContactItem>(Contacts));
            Assert.Equal("bob@im", contact.IMAddress);
            Assert.Equal("Bob", contact.FileAs);
            Assert.Equal("Müller", contact.LastName);
            Assert.Equal("Main St", contact.HomeAddressStreet);
            Assert.Equal(new DateTime(1980, 5, 17), contact.Birthday);
            Assert.Equal(new DateTime(4501, 1, 1), contact.Anniversary);
            // An empty queue means the PC acknowledged the change. The empty download that follows
            // means the contact was not queued back to the phone that sent it.
            Assert.Empty(panel.Accounts[0].Queue);
            Assert.Empty(phone.Download("Contact"));

            // The edit carries only FirstName, keyed by the same mrid p1, so it must reach the
            // Outlook contact created from the add.
            phone.Upload("uploadcontact.php", "<contacts><contact><FirstName>Rob</FirstName><mrid>p1</mrid><action>1</action></contact></contacts>");
            Assert.True(sync());
            Assert.Equal("Rob", Assert.Single(items<Outlook.ContactItem>(Contacts)).FirstName);
            Assert.Empty(phone.Download("Contact"));

            phone.Upload("uploadcontact.php", "<contacts><contact><mrid>p1</mrid><action>2</action></contact></contacts>");
            Assert.True(sync());
            Assert.Empty(items<Outlook.ContactItem>(Contacts));
            Assert.Empty(panel.Accounts[0].Queue);
        }

        [Fact]
        public void OneWayModeUploadsAndDownloadsNothing()
        {
            // With synctype set to False, the assertions expect nothing the phone uploaded to land
            // in Outlook, while the task added in Outlook still goes to the phone.
            clsSetting.synctype = bool.FalseString;
            phone.Upload("uploadcontact.php", "<contacts><contact><FirstName>Bob</FirstName><mrid>p1</mrid><action>0</action></contact></contacts>");
            phone.Upload("uploadevent.php", "<events><event><subject>Party</subject><mrid>p2</mrid><action>0</action></event></events>");
            phone.Upload("uploadtask.php", "<tasks><task><subject>Shop</subject><mrid>p3</mrid><action>0</action></task></tasks>");
            add<Outlook.TaskItem>(Tasks, Outlook.OlItemType.olTaskItem, t => t.Subject = "Write");
            Assert.True(sync());
            Assert.Empty(items<Outlook.ContactItem>(Contacts));
            Assert.Empty(items<Outlook.AppointmentItem>(Calendar));
            Assert.Equal("Write", Assert.Single(items<Outlook.TaskItem>(Tasks)).Subject);
            assertRow(Assert.Single(phone.Download("Task")), "1", null, "subject", "Write");
        }

        [Fact]
        public void CalendarItemsAddedEditedAndDeletedInOutlookReachThePhone()
        {
            Outlook.AppointmentItem appointment = add<Outlook.AppointmentItem>(Calendar, Outlook.OlItemType.olAppointmentItem, a =>
            {
                a.Subject = "Dentist";
                a.Start = new DateTime(2026, 12, 24, 10, 0, 0);
                a.End = new DateTime(2026, 12, 24, 11, 0, 0);
                a.Sensitivity = Outlook.OlSensitivity.olPrivate;
            });
            Assert.True(sync());
            XElement row = Assert.Single(phone.Download("Event"));
            // Dates go out as MM/dd/yyyy hh:mm:ss tt, so 10:00 becomes 10:00:00 AM. The next line
            // expects olPrivate to arrive as 1.
            assertRow(row, "1", null, "startdate", "12/24/2026 10:00:00 AM");
            Assert.Equal("1", row.Element("sensitivity").Value);
            string phoneID = "p" + row.Element("tid").Value;

            // The ampersand must be escaped on the way out; Element().Value gives the unescaped
            // text back for the comparison.
            appointment.Location = "Main Street & 5th";
            appointment.Save();
            Assert.True(sync());
            assertRow(Assert.Single(phone.Download("Event")), "1", phoneID, "location", "Main Street & 5th");

            appointment.Delete();
            Assert.True(sync());
            assertRow(Assert.Single(phone.Download("Event")), "2", phoneID, null, null);
        }

        [Fact]
        public void CalendarItemsThePhoneAddsEditsAndDeletesArriveInOutlook()
        {
            phone.Upload("uploadevent.php", "<events><event><subject>Party</subject><startdate>12/31/2026 08:00:00 PM</startdate><enddate>12/31/2026 11:00:00 PM</enddate>" +
                "<alldayevent>0</alldayevent><reminderset>1</reminderset><remindersetbeforestart>15</remindersetbeforestart><sensitivity>4</sensitivity><mrid>p1</mrid><action>0</action></event></events>");
            Assert.True(sync());
            Outlook.AppointmentItem party = Assert.Single(items<Outlook.AppointmentItem>(Calendar));
            // 08:00:00 PM parses to hour 20. Sensitivity 4 from the phone is expected as
            // olPersonal, and remindersetbeforestart 15 as ReminderMinutesBeforeStart.
            Assert.Equal(new DateTime(2026, 12, 31, 20, 0, 0), party.Start);
            Assert.Equal(15, party.ReminderMinutesBeforeStart);
            Assert.Equal(Outlook.OlSensitivity.olPersonal, party.Sensitivity);
            Assert.Empty(panel.Accounts[0].Queue);

            // an edit and an add in the same download
            phone.Upload("uploadevent.php", "<events><event><subject>New Year party</subject><mrid>p1</mrid><action>1</action></event>" +
                "<event><subject>Holiday</subject><startdate>01/01/2027 09:00:00 AM</startdate><enddate>01/01/2027 05:00:00 PM</enddate><alldayevent>1</alldayevent><mrid>p2</mrid><action>0</action></event></events>");
            Assert.True(sync());
            // The subjects are sorted first because the order of Outlook items is not part of what
            // is checked.
            Assert.Equal(new[] { "Holiday", "New Year party" }, items<Outlook.AppointmentItem>(Calendar).Select(a => a.Subject).OrderBy(s => s));
            Outlook.AppointmentItem holiday = items<Outlook.AppointmentItem>(Calendar).Single(a => a.Subject == "Holiday");
            // The all-day Holiday was sent as 09:00 AM to 05:00 PM. Its start drops to midnight of
            // 2027-01-01, and its end moves to the midnight after its last day, 2027-01-02.
            Assert.Equal(new DateTime(2027, 1, 1), holiday.Start);
            Assert.Equal(new DateTime(2027, 1, 2), holiday.End);
            Assert.Empty(phone.Download("Event"));

            phone.Upload("uploadevent.php", "<events><event><mrid>p1</mrid><action>2</action></event></events>");
            Assert.True(sync());
            // Deleting p1 removes only the edited party; the Holiday linked to p2 stays.
            Assert.Equal("Holiday", Assert.Single(items<Outlook.AppointmentItem>(Calendar)).Subject);
            Assert.Empty(panel.Accounts[0].Queue);
        }

        [Fact]
        public void TasksAddedEditedAndDeletedInOutlookReachThePhone()
        {
            Outlook.TaskItem task = add<Outlook.TaskItem>(Tasks, Outlook.OlItemType.olTaskItem, t =>
            {
                // The angle brackets and ampersand check that the subject survives both the sync's
                // XML and the panel, whose tag helper escapes values.
                t.Subject = "Report <draft> & slides";
                t.DueDate = new DateTime(2026, 12, 20, 9, 0, 0);
                t.Importance = Outlook.OlImportance.olImportanceHigh;
            });
            Assert.True(sync());
            XElement row = Assert.Single(phone.Download("Task"));
            // hh gives two digits, so 9 AM is 09:00:00 AM. The next lines expect High as the
            // priority text and an empty remindertime for a task with no reminder.
            assertRow(row, "1", null, "duedate", "12/20/2026 09:00:00 AM");
            Assert.Equal("Report <draft> & slides", row.Element("subject").Value);
            Assert.Equal("High", row.Element("priority").Value);
            Assert.Equal("", row.Element("remindertime").Value);
            string phoneID = "p" + row.Element("tid").Value;

            task.Status = Outlook.OlTaskStatus.olTaskInProgress;
            task.Save();
            Assert.True(sync());
            // The status travels as text, so olTaskInProgress is expected as In Progress.
            assertRow(Assert.Single(phone.Download("Task")), "1", phoneID, "status", "In Progress");

            task.Delete();
            Assert.True(sync());
            assertRow(Assert.Single(phone.Download("Task")), "2", phoneID, null, null);
        }

        [Fact]
        public void TasksThePhoneAddsEditsAndDeletesArriveInOutlook()
        {
            phone.Upload("uploadtask.php", "<tasks><task><subject>Shop</subject><desc>milk</desc><duedate>12/22/2026 06:00:00 PM</duedate><priority>Low</priority>" +
                "<status>Waiting</status><completed>0</completed><reminderset>1</reminderset><remindertime>12/22/2026 05:00:00 PM</remindertime><mrid>p1</mrid><action>0</action></task></tasks>");
            Assert.True(sync());
            Outlook.TaskItem task = Assert.Single(items<Outlook.TaskItem>(Tasks));
            Assert.Equal(Outlook.OlImportance.olImportanceLow, task.Importance);
            Assert.Equal(Outlook.OlTaskStatus.olTaskWaiting, task.Status);
            // 05:00:00 PM in remindertime is expected as 17:00 on the Outlook task.
            Assert.Equal(new DateTime(2026, 12, 22, 17, 0, 0), task.ReminderTime);
            Assert.Empty(panel.Accounts[0].Queue);

            // an edit that can't be applied leaves the task as it was
            phone.Upload("uploadtask.php", "<tasks><task><subject>Shop now</subject><duedate>22.12.2026</duedate><mrid>p1</mrid><action>1</action></task></tasks>");
            // The edit's due date 22.12.2026 is not in MM/dd/yyyy form. Body still being milk
            // shows none of the edit was applied: the next edit, which also has no desc, does
            // empty Body.
            Assert.True(sync());
            Assert.Equal("milk", Assert.Single(items<Outlook.TaskItem>(Tasks)).Body);

            phone.Upload("uploadtask.php", "<tasks><task><subject>Shop</subject><status>Completed</status><completed>1</completed><mrid>p1</mrid><action>1</action></task></tasks>");
            Assert.True(sync());
            task = Assert.Single(items<Outlook.TaskItem>(Tasks));
            Assert.True(task.Complete);
            // This edit carries no desc, and Body comes back empty: an applied edit replaces the
            // task's fields rather than merging them.
            Assert.Equal("", task.Body);
            Assert.Empty(phone.Download("Task"));

            phone.Upload("uploadtask.php", "<tasks><task><mrid>p1</mrid><action>2</action></task></tasks>");
            Assert.True(sync());
            Assert.Empty(items<Outlook.TaskItem>(Tasks));
        }

        [Fact]
        public void AnItemGoneFromOutlookIsSkippedAndTheOthersUpload()
        {
            clsSetting.CurrentCalendarList.Add("GONE\t0");
            clsSetting.CurrentNoteList.Add("GONE\t0");
            add<Outlook.AppointmentItem>(Calendar, Outlook.OlItemType.olAppointmentItem, a => a.Subject = "Dentist");
            add<Outlook.NoteItem>(Outlook.OlDefaultFolders.olFolderNotes, Outlook.OlItemType.olNoteItem, n => n.Subject = "Idea");
            Assert.True(sync());
            assertRow(Assert.Single(phone.Download("Event")), "1", null, "subject", "Dentist");
            // Notes go up through uploadnotes.php as panel records of kind Notes. The panel has no
            // download tags for notes, so the test checks Records directly instead of the phone.
            Assert.Single(panel.Accounts[0].Records, r => r.Kind == "Notes");
            // After the pass, the note list no longer holds the GONE entry.
            Assert.Empty(clsSetting.CurrentNoteList);
        }

        [Fact]
        public void NotesAddedOrEditedInOutlookReachThePanel()
        {
            Outlook.NoteItem note = add<Outlook.NoteItem>(Outlook.OlDefaultFolders.olFolderNotes, Outlook.OlItemType.olNoteItem, n => { n.Subject = "Idea"; n.Body = "a & b"; });
            Assert.True(sync());
            var stored = Assert.Single(panel.Accounts[0].Records, r => r.Kind == "Notes");
            // The note's Body is expected under the field Note and its Subject under Title, and
            // the ampersand arrives unescaped.
            Assert.Contains(stored.Fields, f => f.Key == "Note" && f.Value == "a & b");

            note.Subject = "Better idea";
            note.Save();
            Assert.True(sync());
            stored = Assert.Single(panel.Accounts[0].Records, r => r.Kind == "Notes");
            Assert.Contains(stored.Fields, f => f.Key == "Title" && f.Value == "Better idea");
            // The test expects 2 after two syncs that each uploaded this one note, once as an add
            // and once as an edit.
            Assert.Equal(2, clsGlobal.intUpNotes);
        }
    }
}
