// Stand-in for Outlook 2003's object model (Microsoft.Office.Interop.Outlook): Outlook can't run here.
// It holds only the members that the add-in calls, under their real names. The items live in the
// store file (XML) that NameSpace reads at start and writes again on every Save and Delete.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderInbox = 6, olFolderCalendar = 9, olFolderContacts = 10, olFolderTasks = 13 }
    public enum OlItemType { olMailItem = 0, olAppointmentItem = 1, olContactItem = 2, olTaskItem = 3 }
    public enum OlUserPropertyType { olText = 1, olNumber = 3 }
    public enum OlTaskStatus { olTaskNotStarted = 0, olTaskInProgress = 1, olTaskComplete = 2, olTaskWaiting = 3, olTaskDeferred = 4 }
    public enum OlMeetingStatus { olNonMeeting = 0, olMeeting = 1 }

    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();

    public class Application
    {
        private readonly NameSpace session;
        private readonly Explorer explorer;

        /// <summary>Opens the store file; an absent file is an empty store.</summary>
        public Application(string storeFile)
        {
            session = new NameSpace(storeFile);
            explorer = new Explorer();
        }

        public NameSpace Session { get { return session; } }
        public Explorer ActiveExplorer() { return explorer; }
    }

    public class NameSpace
    {
        private static readonly OlDefaultFolders[] FolderKinds = { OlDefaultFolders.olFolderInbox, OlDefaultFolders.olFolderContacts, OlDefaultFolders.olFolderCalendar, OlDefaultFolders.olFolderTasks };
        private static readonly string[] FolderNames = { "Inbox", "Contacts", "Calendar", "Tasks" };
        private readonly Dictionary<OlDefaultFolders, MAPIFolder> folders = new Dictionary<OlDefaultFolders, MAPIFolder>();
        private readonly string file;
        internal readonly object StoreLock = new object();

        internal NameSpace(string storeFile)
        {
            file = storeFile;
            XElement store = File.Exists(file) ? XElement.Load(file) : new XElement("Store");
            for (int i = 0; i < FolderKinds.Length; i++)
            {
                MAPIFolder folder = new MAPIFolder(this);
                folders[FolderKinds[i]] = folder;
                XElement element = store.Element(FolderNames[i]);
                if (element != null)
                    foreach (XElement item in element.Elements())
                        folder.Items.List.Add(OutlookItem.FromXml(item, folder));
            }
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) { return folders[FolderType]; }

        internal void Write()
        {
            new XElement("Store", FolderKinds.Select((kind, i) => new XElement(FolderNames[i], folders[kind].Items.List.Select(item => item.ToXml())))).Save(file);
        }
    }

    public class MAPIFolder
    {
        internal readonly NameSpace Store;
        private readonly Items items;

        internal MAPIFolder(NameSpace store)
        {
            Store = store;
            items = new Items(this);
        }

        public Items Items { get { return items; } }
    }

    public class Items : IEnumerable
    {
        internal static readonly Type[] Kinds = { typeof(MailItem), typeof(AppointmentItem), typeof(ContactItem), typeof(TaskItem) };
        internal readonly List<OutlookItem> List = new List<OutlookItem>();
        private readonly MAPIFolder folder;

        internal Items(MAPIFolder folder) { this.folder = folder; }

        public object this[object Index] { get { lock (folder.Store.StoreLock) return List[Convert.ToInt32(Index) - 1]; } }

        /// <summary>A new item of the asked kind for this folder; it enters the folder when it is saved.</summary>
        public object Add(object Type)
        {
            // Only an OlItemType value works here: the cast throws for the message-class string
            // that Outlook's Items.Add also accepts.
            OutlookItem item = (OutlookItem)Activator.CreateInstance(Kinds[(int)(OlItemType)Type]);
            item.Folder = folder;
            return item;
        }

        /// <summary>Understands the filter [Name]='value' over the items' user properties; null when none matches.</summary>
        public object Find(string Filter)
        {
            // Anything but a single [Name]='value' test throws here, and the name is looked up
            // only among user properties; Outlook's Find also takes built-in properties,
            // comparison operators and And/Or.
            Match m = Regex.Match(Filter, @"^\s*\[(.+?)\]\s*=\s*'(.*)'\s*$");
            if (!m.Success)
                throw new ArgumentException("Desteklenmeyen filtre: " + Filter);
            string value = m.Groups[2].Value.Replace("''", "'");
            lock (folder.Store.StoreLock)
                return List.FirstOrDefault(item =>
                {
                    UserProperty property = item.UserProperties.Find(m.Groups[1].Value, true);
                    return property != null && Convert.ToString(property.Value) == value;
                });
        }

        public IEnumerator GetEnumerator()
        {
            lock (folder.Store.StoreLock) return List.ToArray().GetEnumerator();
        }
    }

    /// <summary>What every stand-in item shares: its fields, user properties, recipients and attachments.</summary>
    public abstract class OutlookItem
    {
        private readonly Dictionary<string, string> fields = new Dictionary<string, string>();
        internal MAPIFolder Folder;
        internal readonly Recipients recipients = new Recipients();
        internal readonly Attachments attachments = new Attachments();
        private readonly UserProperties userProperties = new UserProperties();

        /// <summary>
        /// This stub gives every item an EntryID as soon as it is created, whereas in Outlook a new
        /// item has no EntryID until it is first saved.
        /// </summary>
        protected OutlookItem() { fields["EntryID"] = Guid.NewGuid().ToString("N").ToUpperInvariant(); }

        protected string Get(string name) { string value; return fields.TryGetValue(name, out value) ? value : ""; }
        protected void Set(string name, object value) { fields[name] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture); }
        protected DateTime GetDate(string name) { return fields.ContainsKey(name) ? DateTime.Parse(fields[name], System.Globalization.CultureInfo.InvariantCulture) : new DateTime(4501, 1, 1); }
        protected void SetDate(string name, DateTime value) { fields[name] = value.ToString("s"); }

        public string EntryID { get { return Get("EntryID"); } }
        public string Subject { get { return Get("Subject"); } set { Set("Subject", value); } }
        public string Body { get { return Get("Body"); } set { Set("Body", value); } }
        public string Categories { get { return Get("Categories"); } set { Set("Categories", value); } }
        public UserProperties UserProperties { get { return userProperties; } }
        public ItemProperties ItemProperties { get { return new ItemProperties(userProperties); } }

        public void Save()
        {
            lock (Folder.Store.StoreLock)
            {
                if (!Folder.Items.List.Contains(this))
                    Folder.Items.List.Add(this);
                Folder.Store.Write();
            }
        }

        public void Delete()
        {
            // This stub drops the item from the store for good, while Outlook's Delete moves an
            // item from an ordinary folder into Deleted Items.
            lock (Folder.Store.StoreLock)
            {
                Folder.Items.List.Remove(this);
                Folder.Store.Write();
            }
        }

        internal XElement ToXml()
        {
            return new XElement(GetType().Name,
                fields.Select(f => new XElement(f.Key, f.Value)),
                userProperties.List.Select(p => new XElement("UserProperty", new XAttribute("Name", p.Name), new XAttribute("Value", Convert.ToString(p.Value)))),
                recipients.List.Select(r => new XElement("Recipient", new XAttribute("Name", r.Name), new XAttribute("Address", r.Address))),
                attachments.List.Select(a => new XElement("Attachment", new XAttribute("FileName", a.FileName), Convert.ToBase64String(a.Data))));
        }

        internal static OutlookItem FromXml(XElement element, MAPIFolder folder)
        {
            OutlookItem item = (OutlookItem)Activator.CreateInstance(Items.Kinds.Single(kind => kind.Name == element.Name.LocalName));
            item.Folder = folder;
            foreach (XElement e in element.Elements())
            {
                if (e.Name == "UserProperty")
                    item.userProperties.Add((string)e.Attribute("Name"), OlUserPropertyType.olText, null, null).Value = (string)e.Attribute("Value");
                else if (e.Name == "Recipient")
                    item.recipients.Add((string)e.Attribute("Name")).Address = (string)e.Attribute("Address") ?? "";
                else if (e.Name == "Attachment")
                    item.attachments.List.Add(new Attachment { FileName = (string)e.Attribute("FileName"), Data = Convert.FromBase64String(e.Value) });
                else
                    item.fields[e.Name.LocalName] = e.Value;
            }
            return item;
        }
    }

    public class MailItem : OutlookItem
    {
        public string SenderName { get { return Get("SenderName"); } }
        public string SenderEmailAddress { get { return Get("SenderEmailAddress"); } }
        /// <summary>
        /// This stub has no setter here, while Outlook lets HTMLBody be written.
        /// </summary>
        public string HTMLBody { get { return Get("HTMLBody"); } }
        public DateTime ReceivedTime { get { return GetDate("ReceivedTime"); } }
        public Recipients Recipients { get { return recipients; } }
        public Attachments Attachments { get { return attachments; } }
    }

    public class ContactItem : OutlookItem
    {
        public string Suffix { get { return Get("Suffix"); } set { Set("Suffix", value); } }
        public string FullName { get { return Get("FullName"); } set { Set("FullName", value); } }
        public string FirstName { get { return Get("FirstName"); } set { Set("FirstName", value); } }
        public string LastName { get { return Get("LastName"); } set { Set("LastName", value); } }
        public string Title { get { return Get("Title"); } set { Set("Title", value); } }
        public string MobileTelephoneNumber { get { return Get("MobileTelephoneNumber"); } set { Set("MobileTelephoneNumber", value); } }
        public string BusinessTelephoneNumber { get { return Get("BusinessTelephoneNumber"); } set { Set("BusinessTelephoneNumber", value); } }
        public string Business2TelephoneNumber { get { return Get("Business2TelephoneNumber"); } set { Set("Business2TelephoneNumber", value); } }
        public string BusinessFaxNumber { get { return Get("BusinessFaxNumber"); } set { Set("BusinessFaxNumber", value); } }
        public string Email1Address { get { return Get("Email1Address"); } set { Set("Email1Address", value); } }
        public string Email2Address { get { return Get("Email2Address"); } set { Set("Email2Address", value); } }
        public string BusinessAddress { get { return Get("BusinessAddress"); } set { Set("BusinessAddress", value); } }
        public string CompanyName { get { return Get("CompanyName"); } set { Set("CompanyName", value); } }
    }

    public class _AppointmentItem : OutlookItem
    {
        public string Location { get { return Get("Location"); } set { Set("Location", value); } }
        public OlMeetingStatus MeetingStatus { get { return (OlMeetingStatus)Convert.ToInt32("0" + Get("MeetingStatus")); } set { Set("MeetingStatus", (int)value); } }
        public DateTime Start { get { return GetDate("Start"); } set { SetDate("Start", value); } }
        public DateTime End { get { return GetDate("End"); } set { SetDate("End", value); } }
        public bool ReminderSet { get { return Get("ReminderSet") == "True"; } set { Set("ReminderSet", value); } }
        public bool ReminderPlaySound { get { return Get("ReminderPlaySound") == "True"; } set { Set("ReminderPlaySound", value); } }
        public int ReminderMinutesBeforeStart { get { return Convert.ToInt32("0" + Get("ReminderMinutesBeforeStart")); } set { Set("ReminderMinutesBeforeStart", value); } }
        public Recipients Recipients { get { return recipients; } }
    }

    public class AppointmentItem : _AppointmentItem { }

    public class _TaskItem : OutlookItem
    {
        public DateTime StartDate { get { return GetDate("StartDate"); } set { SetDate("StartDate", value); } }
        public OlTaskStatus Status { get { return (OlTaskStatus)Convert.ToInt32("0" + Get("Status")); } set { Set("Status", (int)value); } }
        public bool ReminderSet { get { return Get("ReminderSet") == "True"; } set { Set("ReminderSet", value); } }
        public bool ReminderPlaySound { get { return Get("ReminderPlaySound") == "True"; } set { Set("ReminderPlaySound", value); } }
        public DateTime ReminderTime { get { return GetDate("ReminderTime"); } set { SetDate("ReminderTime", value); } }
        public Recipients Recipients { get { return recipients; } }

        /// <summary>Outlook opens the task's window; the stand-in writes one line naming the task.</summary>
        public void Display(object Modal) { Console.WriteLine("Görev: " + Subject); }
    }

    public class TaskItem : _TaskItem { }

    public class Recipient
    {
        public string Name { get; internal set; }
        public string Address { get; internal set; }
    }

    public class Recipients
    {
        internal readonly List<Recipient> List = new List<Recipient>();
        public int Count { get { return List.Count; } }
        public Recipient this[object Index] { get { return List[Convert.ToInt32(Index) - 1]; } }
        public Recipient Add(string Name) { Recipient r = new Recipient { Name = Name, Address = "" }; List.Add(r); return r; }
    }

    public class Attachment
    {
        internal byte[] Data;
        public string FileName { get; internal set; }
        public void SaveAsFile(string Path) { File.WriteAllBytes(Path, Data); }
    }

    public class Attachments
    {
        internal readonly List<Attachment> List = new List<Attachment>();
        public int Count { get { return List.Count; } }
        public Attachment this[object Index] { get { return List[Convert.ToInt32(Index) - 1]; } }
    }

    public class ItemProperty
    {
        public string Name { get; internal set; }
        public object Value { get; set; }
    }

    public class UserProperty : ItemProperty { }

    public class UserProperties
    {
        internal readonly List<UserProperty> List = new List<UserProperty>();

        public UserProperty this[object Index] { get { return Find((string)Index, true); } }

        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat)
        {
            UserProperty property = Find(Name, true);
            if (property == null)
                List.Add(property = new UserProperty { Name = Name, Value = "" });
            return property;
        }

        public UserProperty Find(string Name, object Custom)
        {
            return List.Find(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>The item's properties; in the stand-in only its user properties.</summary>
    public class ItemProperties
    {
        private readonly UserProperties properties;
        internal ItemProperties(UserProperties properties) { this.properties = properties; }
        public ItemProperty this[object Index] { get { return properties[Index]; } }
        public ItemProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat) { return properties.Add(Name, Type, AddToFolderFields, DisplayFormat); }
    }

    public class Selection : IEnumerable
    {
        internal readonly List<object> List = new List<object>();
        public int Count { get { return List.Count; } }
        public object this[object Index] { get { return List[Convert.ToInt32(Index) - 1]; } }
        public IEnumerator GetEnumerator() { return List.GetEnumerator(); }
    }

    public class Explorer
    {
        private readonly Microsoft.Office.Core.CommandBars commandBars = new Microsoft.Office.Core.CommandBars();
        private Selection selection = new Selection();

        public Microsoft.Office.Core.CommandBars CommandBars { get { return commandBars; } }
        public Selection Selection { get { return selection; } }
        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        /// <summary>What a click in the explorer's list does: the items become the selection,
        /// then SelectionChange and CommandBars.OnUpdate are raised.</summary>
        public void Select(params object[] items)
        {
            selection = new Selection();
            selection.List.AddRange(items);
            if (SelectionChange != null)
                SelectionChange();
            commandBars.RaiseOnUpdate();
        }
    }
}
