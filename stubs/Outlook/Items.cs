// Stand-in for Microsoft Outlook (a host program that can't run here): the item kinds that
// Mobile Sync reads and writes. A date never set reads as 1/1/4501, Outlook's "none" date.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Outlook
{
    public abstract class OutlookItem
    {
        internal static readonly DateTime None = new DateTime(4501, 1, 1);
        internal readonly Dictionary<string, string> values = new Dictionary<string, string>();
        internal Items folder;

        internal static OutlookItem create(OlItemType itemType)
        {
            switch (itemType)
            {
                case OlItemType.olContactItem: return new ContactItem();
                case OlItemType.olAppointmentItem: return new AppointmentItem();
                case OlItemType.olTaskItem: return new TaskItem();
                // Any other type gives a NoteItem here; Outlook would give the requested kind,
                // such as a MailItem.
                default: return new NoteItem();
            }
        }

        public string EntryID { get { return text("EntryID"); } }

        public void Save()
        {
            giveID();
            folder.save(this);
        }

        internal void giveID()
        {
            if (EntryID != null) return;
            // A fresh upper-case 32-digit GUID, unlike the longer hex EntryIDs that an Outlook
            // store issues.
            values["EntryID"] = Guid.NewGuid().ToString("N").ToUpper();
            if (text("CreationTime") == null) setDate(DateTime.Now, "CreationTime");
        }

        public void Delete()
        {
            folder.save(this, true);
        }

        protected string text([CallerMemberName] string name = null)
        {
            string value;
            return values.TryGetValue(name, out value) ? value : null;
        }

        protected void setText(string value, [CallerMemberName] string name = null)
        {
            if (value == null) values.Remove(name); else values[name] = value;
        }

        protected DateTime date([CallerMemberName] string name = null)
        {
            string value = text(name);
            return value == null ? None : DateTime.Parse(value, CultureInfo.InvariantCulture);
        }

        protected void setDate(DateTime value, [CallerMemberName] string name = null)
        {
            setText(value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), name);
        }

        protected T other<T>([CallerMemberName] string name = null)
        {
            string value = text(name);
            if (value == null) return default(T);
            return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), value) : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        protected void setOther<T>(T value, [CallerMemberName] string name = null)
        {
            setText(Convert.ToString(value, CultureInfo.InvariantCulture), name);
        }
    }

    public class ContactItem : OutlookItem
    {
        public string FirstName { get { return text(); } set { setText(value); } }
        public string MiddleName { get { return text(); } set { setText(value); } }
        public string NickName { get { return text(); } set { setText(value); } }
        public string LastName { get { return text(); } set { setText(value); } }
        public string Title { get { return text(); } set { setText(value); } }
        public string Suffix { get { return text(); } set { setText(value); } }
        public string FileAs { get { return text(); } set { setText(value); } }
        public string CompanyName { get { return text(); } set { setText(value); } }
        public string Department { get { return text(); } set { setText(value); } }
        public string JobTitle { get { return text(); } set { setText(value); } }
        public string OfficeLocation { get { return text(); } set { setText(value); } }
        public string ManagerName { get { return text(); } set { setText(value); } }
        public string AssistantName { get { return text(); } set { setText(value); } }
        public string CustomerID { get { return text(); } set { setText(value); } }
        public string Categories { get { return text(); } set { setText(value); } }
        public string Body { get { return text(); } set { setText(value); } }
        public string WebPage { get { return text(); } set { setText(value); } }
        public string IMAddress { get { return text(); } set { setText(value); } }
        public string Email1Address { get { return text(); } set { setText(value); } }
        public string Email2Address { get { return text(); } set { setText(value); } }
        public string Email3Address { get { return text(); } set { setText(value); } }
        public string BusinessTelephoneNumber { get { return text(); } set { setText(value); } }
        public string Business2TelephoneNumber { get { return text(); } set { setText(value); } }
        public string MobileTelephoneNumber { get { return text(); } set { setText(value); } }
        public string HomeTelephoneNumber { get { return text(); } set { setText(value); } }
        public string Home2TelephoneNumber { get { return text(); } set { setText(value); } }
        public string CarTelephoneNumber { get { return text(); } set { setText(value); } }
        public string RadioTelephoneNumber { get { return text(); } set { setText(value); } }
        public string CompanyMainTelephoneNumber { get { return text(); } set { setText(value); } }
        public string AssistantTelephoneNumber { get { return text(); } set { setText(value); } }
        public string PagerNumber { get { return text(); } set { setText(value); } }
        public string BusinessFaxNumber { get { return text(); } set { setText(value); } }
        public string HomeFaxNumber { get { return text(); } set { setText(value); } }
        public string BusinessAddressStreet { get { return text(); } set { setText(value); } }
        public string BusinessAddressCity { get { return text(); } set { setText(value); } }
        public string BusinessAddressState { get { return text(); } set { setText(value); } }
        public string BusinessAddressPostalCode { get { return text(); } set { setText(value); } }
        public string BusinessAddressCountry { get { return text(); } set { setText(value); } }
        public string HomeAddressStreet { get { return text(); } set { setText(value); } }
        public string HomeAddressCity { get { return text(); } set { setText(value); } }
        public string HomeAddressState { get { return text(); } set { setText(value); } }
        public string HomeAddressPostalCode { get { return text(); } set { setText(value); } }
        public string HomeAddressCountry { get { return text(); } set { setText(value); } }
        public string OtherAddressStreet { get { return text(); } set { setText(value); } }
        public string OtherAddressCity { get { return text(); } set { setText(value); } }
        public string OtherAddressState { get { return text(); } set { setText(value); } }
        public string OtherAddressPostalCode { get { return text(); } set { setText(value); } }
        public string OtherAddressCountry { get { return text(); } set { setText(value); } }
        public string Spouse { get { return text(); } set { setText(value); } }
        public string Children { get { return text(); } set { setText(value); } }
        public DateTime Birthday { get { return date(); } set { setDate(value); } }
        public DateTime Anniversary { get { return date(); } set { setDate(value); } }
    }

    public class AppointmentItem : OutlookItem
    {
        public string Subject { get { return text(); } set { setText(value); } }
        public string Body { get { return text(); } set { setText(value); } }
        public string Location { get { return text(); } set { setText(value); } }
        public string Categories { get { return text(); } set { setText(value); } }
        /// <summary>
        /// Start and End are stored separately here, so moving Start leaves End alone; Outlook
        /// shifts End to keep the duration.
        /// </summary>
        public DateTime Start { get { return date(); } set { setDate(value); } }
        public DateTime End { get { return date(); } set { setDate(value); } }
        public bool AllDayEvent { get { return other<bool>(); } set { setOther(value); } }
        public bool ReminderSet { get { return other<bool>(); } set { setOther(value); } }
        public int ReminderMinutesBeforeStart { get { return other<int>(); } set { setOther(value); } }
        public OlSensitivity Sensitivity { get { return other<OlSensitivity>(); } set { setOther(value); } }
    }

    public class TaskItem : OutlookItem
    {
        public string Subject { get { return text(); } set { setText(value); } }
        public string Body { get { return text(); } set { setText(value); } }
        public string Categories { get { return text(); } set { setText(value); } }
        public DateTime DueDate { get { return date(); } set { setDate(value); } }
        public DateTime ReminderTime { get { return date(); } set { setDate(value); } }
        public bool ReminderSet { get { return other<bool>(); } set { setOther(value); } }
        /// <summary>
        /// Here Complete is independent of Status; in Outlook, marking a task complete also sets
        /// its status to complete.
        /// </summary>
        public bool Complete { get { return other<bool>(); } set { setOther(value); } }
        public OlTaskStatus Status { get { return other<OlTaskStatus>(); } set { setOther(value); } }
        public OlImportance Importance { get { return other<OlImportance>(); } set { setOther(value); } }
        public OlSensitivity Sensitivity { get { return other<OlSensitivity>(); } set { setOther(value); } }
    }

    public class NoteItem : OutlookItem
    {
        /// <summary>
        /// Settable here; in Outlook a note's Subject is read-only and taken from the first line of
        /// its Body.
        /// </summary>
        public string Subject { get { return text(); } set { setText(value); } }
        public string Body { get { return text(); } set { setText(value); } }
        public DateTime CreationTime { get { return date(); } }
    }
}
