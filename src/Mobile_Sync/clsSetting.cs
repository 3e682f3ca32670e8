/*
 * Keeps the sync options, login values and per-kind item lists as public static fields and saves
 * them in settings.xml in the PC Sync folder. The static constructor reads the file once, before
 * the class is first used, and Update writes the fields back. Both find the fields through
 * settingFields, so a new public static field that is not readonly is saved and loaded with no
 * other change. Strings are stored as element text, string arrays as one tab-joined text, and
 * lists as Item children.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Mobile_Sync
{
    static class clsSetting
    {
        #region Settings
        /// <summary>
        /// Saved as one element with the entries joined by tabs and split on tabs when loaded, so
        /// an entry that itself holds a tab comes back as two.
        /// </summary>
        public static string[] syncOptions = { "1", "1", "1", "1", "1" };
        public static string synctype = bool.TrueString;
        public static string syncoptiondatetime = "";
        public static string userid = "";
        public static string mobileid = "";
        public static string username = "";
        /// <summary>
        /// settingFields leaves this field out by name, so the password is never written to the
        /// file or read from it.
        /// </summary>
        public static string password = "";

        /// <summary>
        /// The loader appends stored items with AddRange to the list this initializer creates,
        /// because initializers run before the static constructor body.
        /// </summary>
        public static List<string> AddErrorList = new List<string>();
        public static List<string> CurrentContactList = new List<string>();
        public static List<string> CurrentCalendarList = new List<string>();
        public static List<string> CurrentTaskList = new List<string>();
        public static List<string> CurrentNoteList = new List<string>();
        public static List<string> LocalContactList = new List<string>();
        public static List<string> LocalCalendarList = new List<string>();
        public static List<string> LocalTaskList = new List<string>();
        public static List<string> LocalNoteList = new List<string>();
        public static List<string> PoomUploadAcknoledgeList = new List<string>();
        #endregion

        /// <summary>
        /// Both paths are readonly, so settingFields skips them. file comes after folder because
        /// static initializers run in text order and file is built from folder.
        /// </summary>
        public static readonly string folder = Path.Combine(clsGlobal.getSummaryFile(), "PC Sync");
        private static readonly string file = Path.Combine(folder, "settings.xml");

        #region Load and Update
        static clsSetting()
        {
            try
            {
                Directory.CreateDirectory(folder);
                if (!File.Exists(file)) return;
                XElement root = XElement.Load(file);
                foreach (FieldInfo field in settingFields())
                {
                    XElement element = root.Element(field.Name);
                    // A field with no element keeps its initial value, so a file written before
                    // that field existed still loads.
                    if (element == null) continue;
                    if (field.FieldType == typeof(string))
                        field.SetValue(null, element.Value);
                    else if (field.FieldType == typeof(string[]))
                        field.SetValue(null, element.Value.Split('\t'));
                    else
                        ((List<string>)field.GetValue(null)).AddRange(element.Elements("Item").Select(i => i.Value));
                }
            }
            catch (Exception ex)
            {
                // A failure ends loading at that field: fields already read keep their loaded
                // values and the rest keep their initial ones.
                Debug.WriteLine(ex.Message);
            }
        }

        public static void Update()
        {
            lock (file)
            {
                try
                {
                    XElement root = new XElement("Settings");
                    foreach (FieldInfo field in settingFields())
                    {
                        object value = field.GetValue(null);
                        if (value is List<string>)
                            root.Add(new XElement(field.Name, ((List<string>)value).ToArray().Select(i => new XElement("Item", i))));
                        else
                            root.Add(new XElement(field.Name, value is string[] ? string.Join("\t", (string[])value) : value));
                    }
                    // Writing a .new file and then replacing or moving it means a failed save
                    // leaves the previous settings file whole.
                    root.Save(file + ".new");
                    if (File.Exists(file)) File.Replace(file + ".new", file, null); else File.Move(file + ".new", file);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        private static IEnumerable<FieldInfo> settingFields()
        {
            return typeof(clsSetting).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => !f.IsInitOnly && f.Name != "password");
        }
        #endregion
    }
}
