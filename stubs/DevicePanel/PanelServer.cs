// Stand-in for the web device panel (a server that can't be had here): a small working
// replacement on HttpListener that answers every page Mobile Sync calls, taking each page's form
// fields from the posted body (never from the address). It keeps the accounts'
// data in memory: each device of an account gets its own mobile id, the records that a device
// uploads are queued for the account's other devices until they acknowledge them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace DevicePanel
{
    public class Record
    {
        public string Kind;
        public List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();
        public Dictionary<string, string> Links = new Dictionary<string, string>();
    }

    public class Change
    {
        public int Tid;
        public Record Record;
        public string Mid;
        public string Action;
    }

    public class Account
    {
        public string Uid, Name, Password, Deleted = "0";
        public Dictionary<string, string> Devices = new Dictionary<string, string>();
        public Dictionary<string, string> Settings = new Dictionary<string, string>();
        public List<Record> Records = new List<Record>();
        public List<Change> Queue = new List<Change>();
        public List<string> Updates = new List<string>();
        public Dictionary<string, string> LastSync = new Dictionary<string, string>();
    }

    public class PanelServer
    {
        const string DateFormat = "MM/dd/yyyy hh:mm:ss tt";
        static readonly Dictionary<string, string[]> downloadTags = new Dictionary<string, string[]>
        {
            { "Contact", new[] { "Contacts", "Contact" } },
            { "Event", new[] { "Events", "event" } },
            { "Task", new[] { "Tasks", "Task" } },
        };
        static readonly Dictionary<string, string> uploadKinds = new Dictionary<string, string>
        {
            { "uploadcontact.php", "Contact" }, { "uploadevent.php", "Event" }, { "uploadtask.php", "Task" }, { "uploadnotes.php", "Notes" },
        };

        readonly HttpListener listener = new HttpListener();
        public readonly List<Account> Accounts = new List<Account>();
        int nextTid = 1;

        public PanelServer(string prefix, IEnumerable<string> accounts)
        {
            listener.Prefixes.Add(prefix);
            foreach (string spec in accounts)
            {
                string[] parts = spec.Split(':');
                Account account = new Account { Uid = (Accounts.Count + 1).ToString(), Name = parts[0], Password = parts[1] };
                if (parts.Length > 2) account.Deleted = parts[2];
                foreach (string log in new[] { "Contactlog", "Eventlog", "Tasklog", "Noteslog", "Emaillog" })
                    account.Settings[log] = "1";
                account.Settings["Datelog"] = DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture);
                Accounts.Add(account);
            }
        }

        public void Start()
        {
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => handle(context));
                    }
                    catch (Exception ex)
                    {
                        if (listener.IsListening) Console.WriteLine("error: " + ex.Message);
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        void handle(HttpListenerContext context)
        {
            try
            {
                respond(context);
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + ex.Message);
            }
        }

        void respond(HttpListenerContext context)
        {
            string page = context.Request.Url.AbsolutePath.Split('/').Last();
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string answer;
            lock (Accounts)
            {
                answer = answerPage(page, form(body), out string note);
                Console.WriteLine(page + " " + note);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = answer == null ? 404 : 200;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        // The form's fields; "content" (the XML) comes last and is taken as sent, not URL-decoded.
        static Dictionary<string, string> form(string text)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int at = text.IndexOf("content=", StringComparison.OrdinalIgnoreCase);
            if (at >= 0)
            {
                fields["content"] = text.Substring(at + "content=".Length);
                text = text.Substring(0, at);
            }
            foreach (string pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                fields[WebUtility.UrlDecode(parts[0])] = parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : "";
            }
            return fields;
        }

        string answerPage(string page, Dictionary<string, string> fields, out string note)
        {
            string value;
            Account account = Accounts.FirstOrDefault(a => fields.TryGetValue("uid", out value) && a.Uid == value);
            string mid = fields.TryGetValue("mid", out value) ? value : "";
            note = "uid=" + (account == null ? "?" : account.Uid) + " mid=" + mid;
            switch (page)
            {
                case "":
                    return "OK";
                case "login_pc.php":
                    account = Accounts.FirstOrDefault(a => a.Name == fields["usr"]);
                    if (account == null || account.Password != fields["pwd"])
                    {
                        note = "usr=" + fields["usr"] + " refused";
                        return "0_Invalid user name or password";
                    }
                    if (!account.Devices.ContainsKey(fields["deviceid"]))
                    {
                        string newMid = account.Devices[fields["deviceid"]] = (account.Devices.Count + 1).ToString();
                        foreach (Record record in account.Records)
                            account.Queue.Add(new Change { Tid = nextTid++, Record = record, Mid = newMid, Action = "1" });
                    }
                    note = "usr=" + account.Name + " deviceid=" + fields["deviceid"] + " mid=" + account.Devices[fields["deviceid"]];
                    return "1_" + account.Uid + "_" + account.Devices[fields["deviceid"]];
                case "ackdata.php":
                    return acknowledge(XDocument.Parse(fields["content"]), ref note);
            }
            if (account == null || !account.Devices.ContainsValue(mid))
                return "0_Unknown device";
            switch (page)
            {
                case "register_mobile.php":
                    note += " registered " + fields["Desc"] + " (" + fields["OS"] + ")";
                    return "1_SUCCESS";
                case "downloadsyncwhat.php":
                    note += " sent settings";
                    return "<Settings><Setting>" + string.Concat(account.Settings.Select(s => tag(s.Key, s.Value))) + tag("Deleted", account.Deleted) + "</Setting></Settings>";
                case "uploadsyncwhat.php":
                    XElement setting = XDocument.Parse(fields["content"]).Root.Element("Setting");
                    foreach (string kind in new[] { "Contact", "Event", "Task", "Notes" })
                        account.Settings[kind + "log"] = (string)setting.Element(kind);
                    account.Settings["Datelog"] = (string)setting.Element("Date");
                    note += " stored settings " + setting.ToString(SaveOptions.DisableFormatting);
                    return "1_SUCCESS";
                case "downloaddata.php":
                    return download(account, mid, fields["Item"], ref note);
                case "uploadupdates.php":
                    foreach (XElement update in XDocument.Parse(fields["content"]).Root.Elements())
                        account.Updates.Add((string)update.Element("Desc") + " " + (string)update.Element("date"));
                    note += " stored updates " + string.Join("; ", account.Updates);
                    return "1_SUCCESS";
                case "lastsync.php":
                    account.LastSync[mid] = fields["date"];
                    note += " last sync " + fields["date"];
                    return "1_SUCCESS";
                case "downloadstatus.php":
                    return "1_SUCCESS";
            }
            string uploadKind;
            if (!uploadKinds.TryGetValue(page, out uploadKind))
                return null;
            foreach (XElement element in XDocument.Parse(fields["content"]).Root.Elements())
                note += " " + store(account, mid, uploadKind, element);
            return "1_SUCCESS";
        }

        // Stores one uploaded record (action 0 adds a new one, 1 edits, 2 deletes) and queues it for the other devices.
        string store(Account account, string mid, string kind, XElement element)
        {
            string mrid = field(element, "mrid"), action = field(element, "action") ?? "0", linked;
            Record record = account.Records.FirstOrDefault(r => r.Kind == kind && r.Links.TryGetValue(mid, out linked) && string.Equals(linked, mrid, StringComparison.OrdinalIgnoreCase));
            if (action == "2")
            {
                if (record == null) return "delete of unknown " + kind + " " + mrid;
                account.Records.Remove(record);
            }
            else
            {
                if (record == null || action == "0")
                {
                    record = new Record { Kind = kind };
                    record.Links[mid] = mrid;
                    account.Records.Add(record);
                }
                record.Fields = element.Elements().Where(e => !isControl(e.Name.LocalName))
                    .Select(e => new KeyValuePair<string, string>(e.Name.LocalName, e.Value)).ToList();
            }
            foreach (string device in account.Devices.Values.Where(d => d != mid))
            {
                account.Queue.RemoveAll(c => c.Record == record && c.Mid == device);
                if (action != "2" || record.Links.ContainsKey(device))
                    account.Queue.Add(new Change { Tid = nextTid++, Record = record, Mid = device, Action = action == "2" ? "2" : "1" });
            }
            return (action == "2" ? "deleted " : "stored ") + kind + " " + mrid + " " + string.Join(",", record.Fields.Select(f => f.Key + "=" + f.Value));
        }

        string download(Account account, string mid, string item, ref string note)
        {
            string[] tags = downloadTags[item];
            StringBuilder xml = new StringBuilder("<?xml version='1.0' encoding='utf-8' ?><" + tags[0] + ">");
            foreach (Change change in account.Queue.Where(c => c.Mid == mid && c.Record.Kind == item))
            {
                xml.Append("<" + tags[1] + ">" + string.Concat(change.Record.Fields.Select(f => tag(f.Key, f.Value))));
                xml.Append(tag("tid", change.Tid.ToString()) + tag("action", change.Action));
                string mrid;
                if (change.Record.Links.TryGetValue(mid, out mrid))
                    xml.Append(tag("mrid", mrid));
                xml.Append("</" + tags[1] + ">");
                note += " sent " + item + " tid=" + change.Tid + " action=" + change.Action;
            }
            return xml.Append("</" + tags[0] + ">").ToString();
        }

        // Marks the acknowledged changes delivered and links each MRID to its record for that device.
        string acknowledge(XDocument content, ref string note)
        {
            foreach (XElement ack in content.Root.Elements().Where(e => field(e, "TID") != null))
            {
                int tid;
                int.TryParse(field(ack, "TID"), out tid);
                foreach (Account account in Accounts)
                {
                    Change change = account.Queue.FirstOrDefault(c => c.Tid == tid);
                    if (change == null) continue;
                    account.Queue.Remove(change);
                    if (!string.IsNullOrEmpty(field(ack, "MRID")) && change.Action != "2")
                        change.Record.Links[change.Mid] = field(ack, "MRID");
                    note += " acknowledged tid=" + tid + " mrid=" + field(ack, "MRID");
                }
            }
            return "1_SUCCESS";
        }

        static bool isControl(string name)
        {
            return new[] { "mrid", "action", "tid" }.Contains(name.ToLowerInvariant());
        }

        static string field(XElement element, string name)
        {
            XElement child = element.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
            return child == null ? null : child.Value;
        }

        static string tag(string name, string value)
        {
            return "<" + name + ">" + SecurityElement.Escape(value) + "</" + name + ">";
        }
    }
}
