// Stand-in for Microsoft Outlook (a host program that can't run here): only what Mobile Sync calls.
// Every Application in the process shares one store, kept as one XML file a folder
// (Contacts.xml, Calendar.xml, Tasks.xml, Notes.xml) in the folder "Outlook" under the user's
// application data; a file written by a person is read again at the next use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _Application
    {
        _NameSpace Session { get; }
    }

    public class Application : _Application
    {
        static readonly _NameSpace session = new _NameSpace();

        public _NameSpace Session { get { return session; } }
    }

    public class ApplicationClass : Application
    {
    }

    public class _NameSpace
    {
        public static readonly string StoreFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Outlook");

        readonly Dictionary<OlDefaultFolders, MAPIFolder> folders = new Dictionary<OlDefaultFolders, MAPIFolder>();

        public MAPIFolder GetDefaultFolder(OlDefaultFolders folderType)
        {
            lock (folders)
            {
                MAPIFolder folder;
                if (!folders.TryGetValue(folderType, out folder))
                    folders[folderType] = folder = new MAPIFolder(folderType);
                folder.Items.load();
                return folder;
            }
        }

        public object GetItemFromID(string entryID, object entryIDStore = null)
        {
            foreach (OlDefaultFolders folderType in Enum.GetValues(typeof(OlDefaultFolders)))
            {
                OutlookItem item = GetDefaultFolder(folderType).Items.find(entryID);
                if (item != null) return item;
            }
            throw new ArgumentException("The item with the ID " + entryID + " can't be found.");
        }
    }

    public class MAPIFolder
    {
        public Items Items { get; private set; }

        internal MAPIFolder(OlDefaultFolders folderType)
        {
            Items = new Items(folderType);
        }
    }

    public class Items : IEnumerable
    {
        readonly OlDefaultFolders folderType;
        readonly string path;
        List<OutlookItem> items = new List<OutlookItem>();
        DateTime stamp = DateTime.MinValue;

        internal Items(OlDefaultFolders folderType)
        {
            this.folderType = folderType;
            path = Path.Combine(_NameSpace.StoreFolder, folderType.ToString().Substring("olFolder".Length) + ".xml");
        }

        public int Count { get { load(); return items.Count; } }

        public object Add(OlItemType itemType)
        {
            OutlookItem item = OutlookItem.create(itemType);
            item.folder = this;
            return item;
        }

        public IEnumerator GetEnumerator()
        {
            load();
            return items.ToList().GetEnumerator();
        }

        // A copy of the stored item: its changes reach the store only when it is saved.
        internal OutlookItem find(string entryID)
        {
            load();
            OutlookItem item = items.FirstOrDefault(i => string.Equals(i.EntryID, entryID, StringComparison.OrdinalIgnoreCase));
            if (item == null) return null;
            OutlookItem copy = OutlookItem.create(itemTypeOf(folderType));
            foreach (KeyValuePair<string, string> value in item.values) copy.values[value.Key] = value.Value;
            copy.folder = this;
            return copy;
        }

        internal void load()
        {
            DateTime written = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
            if (written == stamp) return;
            List<OutlookItem> loaded = new List<OutlookItem>();
            bool newIDs = false;
            if (File.Exists(path))
            {
                foreach (XElement element in XDocument.Load(path).Root.Elements())
                {
                    OutlookItem item = OutlookItem.create(itemTypeOf(folderType));
                    foreach (XElement field in element.Elements())
                        item.values[field.Name.LocalName] = field.Value;
                    item.folder = this;
                    newIDs |= item.EntryID == null;
                    item.giveID();
                    loaded.Add(item);
                }
            }
            items = loaded;
            stamp = written;
            if (newIDs) save();
        }

        internal void save(OutlookItem changed = null, bool remove = false)
        {
            load();
            if (changed != null)
            {
                items.RemoveAll(i => i.EntryID == changed.EntryID);
                if (!remove) items.Add(changed);
            }
            Directory.CreateDirectory(_NameSpace.StoreFolder);
            new XDocument(new XElement("Items", items.Select(i =>
                new XElement("Item", i.values.Select(v => new XElement(v.Key, v.Value)))))).Save(path + ".new");
            if (File.Exists(path)) File.Replace(path + ".new", path, null); else File.Move(path + ".new", path);
            stamp = File.GetLastWriteTimeUtc(path);
        }

        static OlItemType itemTypeOf(OlDefaultFolders folderType)
        {
            switch (folderType)
            {
                case OlDefaultFolders.olFolderContacts: return OlItemType.olContactItem;
                case OlDefaultFolders.olFolderCalendar: return OlItemType.olAppointmentItem;
                case OlDefaultFolders.olFolderTasks: return OlItemType.olTaskItem;
                default: return OlItemType.olNoteItem;
            }
        }
    }

    /// <summary>
    /// Unlike Outlook, where olFolderCalendar is 9, olFolderContacts 10, olFolderNotes 12 and
    /// olFolderTasks 13, these members are numbered 0 to 3.
    /// </summary>
    public enum OlDefaultFolders { olFolderCalendar, olFolderContacts, olFolderNotes, olFolderTasks }

    /// <summary>
    /// Outlook numbers these olAppointmentItem 1, olContactItem 2, olTaskItem 3 and olNoteItem 5;
    /// here they are 0 to 3.
    /// </summary>
    public enum OlItemType { olAppointmentItem, olContactItem, olTaskItem, olNoteItem }

    public enum OlSensitivity { olNormal, olPersonal, olPrivate, olConfidential }

    /// <summary>
    /// Outlook orders these as olImportanceLow 0, olImportanceNormal 1 and olImportanceHigh 2; here
    /// Normal is 0 and Low is 1.
    /// </summary>
    public enum OlImportance { olImportanceNormal, olImportanceLow, olImportanceHigh }

    public enum OlTaskStatus { olTaskNotStarted, olTaskInProgress, olTaskComplete, olTaskWaiting, olTaskDeferred }
}
