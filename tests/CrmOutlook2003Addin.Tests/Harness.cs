/*
 * Builds one test's environment and drives it. Run puts every test on a single shared STA thread
 * and waits for it, then rethrows any exception with its original stack. Serve writes a CRM data
 * file with one user, answers SOAP calls on a free loopback port from a background thread, and
 * stores the matching settings through ModifyRegistry. Open then writes an Inbox store and loads
 * the add-in into an Outlook Application. Tests read results back from the store file, the data
 * file and Messages, which a timer fills as it closes message boxes; Dispose tears all of it down.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using CrmOutlook2003Addin.CRM_Service;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Core = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CrmOutlook2003Addin.Tests
{
    /// <summary>One test's world: the CRM server stand-in serving a data file, the add-in's settings,
    /// the Outlook stand-in with a store file and the add-in loaded into it, on a UI thread of its own.
    /// Message boxes are closed as they open and their texts kept in Messages.</summary>
    public sealed class Harness : IDisposable
    {
        public const string Password = "secret";
        /// <summary>
        /// Lowercase hex MD5 of the password's UTF-8 bytes, 32 characters long. Serve stores it as
        /// user u1's user_hash and Change sends it as the login password; the server compares the
        /// two ignoring case.
        /// </summary>
        public static readonly string PasswordHash = string.Concat(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(Password)).Select(b => b.ToString("x2")));

        /// <summary>
        /// A new folder for each harness, so tests never share data or store files; Dispose deletes
        /// it with everything in it.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "crm-test-" + Guid.NewGuid().ToString("N"));
        public readonly System.Collections.Generic.List<string> Messages = new System.Collections.Generic.List<string>();
        public string Url;
        public Outlook.Application Outlook;
        public IStartup AddIn;
        private HttpListener listener;
        /// <summary>
        /// Written by the serving thread after each answer and read by WaitUntilCrmIdle. Because it
        /// starts at construction, an idle check made within a second of creation still waits until
        /// that second has passed.
        /// </summary>
        private DateTime lastAnswer = DateTime.Now;
        private System.Windows.Forms.Timer messageCloser;

        /// <summary>
        /// Run adds to this queue and the single UI thread takes from it, so work items run one
        /// after another and tests never overlap.
        /// </summary>
        private static readonly System.Collections.Concurrent.BlockingCollection<Action> UiWork = new System.Collections.Concurrent.BlockingCollection<Action>();

        /// <summary>Runs the test on the one UI thread that all tests share (WinForms under Mono posts to the first one).</summary>
        public static void Run(Action<Harness> test)
        {
            // The lock makes sure only one UI thread is ever started, even when Run is entered
            // from two threads at once.
            lock (UiWork)
            {
                if (UiThread == null)
                {
                    // A background thread, so the process can exit while the thread sits blocked
                    // on the empty queue.
                    UiThread = new Thread(() => { foreach (Action work in UiWork.GetConsumingEnumerable()) work(); }) { IsBackground = true };
                    // Windows Forms needs a single-threaded apartment, and the apartment can only
                    // be set before Start.
                    UiThread.SetApartmentState(ApartmentState.STA);
                    UiThread.Start();
                }
            }
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                UiWork.Add(() =>
                {
                    try
                    {
                        // The harness is created and disposed on the UI thread, so its message
                        // timer ticks there and its forms belong to it.
                        using (Harness harness = new Harness())
                            test(harness);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    // Set after the catch, so Run never waits forever on a test that throws.
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        private static Thread UiThread;

        private Harness()
        {
            Directory.CreateDirectory(Folder);
            messageCloser = new System.Windows.Forms.Timer { Interval = 50 };
            messageCloser.Tick += (sender, e) =>
            {
                // Message boxes are found by their private type name and text field through
                // reflection, so this depends on the WinForms implementation in use. ToArray
                // copies the list first because Close changes OpenForms during the loop.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                {
                    Messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Close();
                }
            };
            messageCloser.Start();
        }

        public string DataFile { get { return Path.Combine(Folder, "crm.xml"); } }
        public string StoreFile { get { return Path.Combine(Folder, "store.xml"); } }

        /// <summary>Starts the CRM server stand-in over the given records and saves the add-in's settings for it.</summary>
        public void Serve(string records, string language = "TR", string sync = "0")
        {
            // The file holds user u1 'ayse' with PasswordHash, followed by the given records as
            // raw XML; CrmData reads them into its predefined tables.
            File.WriteAllText(DataFile, "<CrmData><Users><id>u1</id><user_name>ayse</user_name><user_hash>" + PasswordHash + "</user_hash></Users>" + records + "</CrmData>");
            // Binding port 0 lets the system choose a free port, and the probe is stopped at once
            // so HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener = new HttpListener();
            listener.Prefixes.Add(Url);
            listener.Start();
            CrmServer.Service service = new CrmServer.Service(DataFile);
            // A local copy, so that a later Serve that replaces listener leaves this thread on the
            // listener it started with.
            HttpListener serving = listener;
            new Thread(() =>
            {
                // Nothing ends the loop except an exception. GetContext throws one when Dispose
                // closes the listener, and that ends the thread.
                try
                {
                    while (true)
                    {
                        service.Answer(serving.GetContext());
                        lastAnswer = DateTime.Now;
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            Settings(Url, "ayse", Password, language, sync);
        }

        public static readonly Utility.ModifyRegistry.ModifyRegistry Registry = new Utility.ModifyRegistry.ModifyRegistry();

        public static void Settings(string url, string user, string password, string language, string sync)
        {
            Registry.Write("CRM_URL", url);
            Registry.Write("CRM_USER", user);
            Registry.Write("CRM_PASS", password);
            Registry.Write("CRM_LANG", language);
            Registry.Write("CRM_SYNC", sync);
            // Removes any CRM_DATE_UPDATED value left in the shared settings key by an earlier
            // test, so it does not carry over.
            Registry.DeleteKey("CRM_DATE_UPDATED");
        }

        /// <summary>Opens the store in the Outlook stand-in and loads the add-in as Outlook does.</summary>
        public void Open(string mails = "")
        {
            File.WriteAllText(StoreFile, "<Store><Inbox>" + mails + "</Inbox></Store>");
            Outlook = new Outlook.Application(StoreFile);
            // The add-in is loaded from the assembly that contains ModifyRegistry.
            AddIn = OutlookStandIn.Host.LoadAddIn(Outlook, typeof(Utility.ModifyRegistry.ModifyRegistry).Assembly.Location);
        }

        public static string Mail(string id, string from, string subject, string recipients, string attachment = "")
        {
            // Values are joined into XML without escaping, so they must not contain markup
            // characters. Recipients are split on single spaces: "a@x b@y" gives two Recipient
            // elements.
            return "<MailItem><EntryID>" + id + "</EntryID><SenderName>" + from + "</SenderName><SenderEmailAddress>" + from + "</SenderEmailAddress><Subject>" + subject +
                "</Subject><Body>Merhaba</Body><HTMLBody>&lt;html&gt;&lt;body&gt;&lt;b&gt;Merhaba&lt;/b&gt;&lt;/body&gt;&lt;/html&gt;</HTMLBody><ReceivedTime>2026-12-01T10:05:00</ReceivedTime>" +
                string.Concat(recipients.Split(' ').Select(r => "<Recipient Name='" + r + "' Address='" + r + "'/>")) + attachment + "</MailItem>";
        }

        /// <summary>A record related to the user; fields are name/value pairs.</summary>
        public static string Record(string module, string id, params string[] fields)
        {
            // fields alternate names and values; an odd count throws at fields[i + 1]. For
            // example, Record("Contacts", "c1", "first_name", "Ali") gives a Contacts element with
            // id c1, first_name Ali and a fixed date_modified, plus a Relationships row r-c1 that
            // links Users u1 to it.
            string values = "";
            for (int i = 0; i < fields.Length; i += 2)
                values += "<" + fields[i] + ">" + fields[i + 1] + "</" + fields[i] + ">";
            return "<" + module + "><id>" + id + "</id>" + values + "<date_modified>2026-01-01T00:00:00</date_modified></" + module + ">" +
                "<Relationships><id>r-" + id + "</id><module1>Users</module1><module1_id>u1</module1_id><module2>" + module + "</module2><module2_id>" + id + "</module2_id><deleted>0</deleted></Relationships>";
        }

        public Core.CommandBar Bar(string name) { return Outlook.ActiveExplorer().CommandBars[name]; }
        public Core.CommandBarPopup CrmMenu { get { return (Core.CommandBarPopup)Bar("Menu Bar").Controls["CRM"]; } }

        /// <summary>Clicks a control of the CRM toolbar.</summary>
        public void Click(string caption) { Bar("CRM Toolbar").Controls[caption].Execute(); }

        public void SelectMail(int index)
        {
            Outlook.ActiveExplorer().Select(Outlook.Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox).Items[index]);
        }

        /// <summary>The open form of that name (Mono keeps closed forms in OpenForms).</summary>
        public static Form Form(string name) { return Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Name == name && !f.IsDisposed); }
        /// <summary>
        /// Single throws when no control has that name or when more than one does.
        /// </summary>
        public static T Control<T>(Form form, string name) where T : Control { return (T)form.Controls.Find(name, true).Single(); }

        public static void WaitFor(Func<bool> condition)
        {
            // A condition that still fails after 60 seconds ends the test with a TimeoutException.
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!Holds(condition))
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Beklenen durum oluşmadı.");
                // DoEvents pumps this UI thread's messages, so timers, the message closer and form
                // events keep running while the test waits.
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private static bool Holds(Func<bool> condition)
        {
            // IO and XML errors count as "not yet", since a file can be caught while it is still
            // being written.
            try { return condition(); }
            catch (IOException) { return false; }
            catch (System.Xml.XmlException) { return false; }
        }

        /// <summary>Waits until the CRM server has had no call for a second: the add-in's background work has ended.</summary>
        public void WaitUntilCrmIdle() { WaitFor(() => DateTime.Now - lastAnswer > TimeSpan.FromSeconds(1)); }

        /// <summary>The add-in's automatic sync timer.</summary>
        public System.Windows.Forms.Timer SyncTimer
        {
            // Reads the add-in's private tTimer field through reflection; this throws if the field
            // is missing.
            get { return (System.Windows.Forms.Timer)AddIn.GetType().GetField("tTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AddIn); }
        }

        /// <summary>The items of a folder as the store file holds them.</summary>
        public XElement[] Stored(string folder)
        {
            // FileShare.ReadWrite lets this read succeed while the store's writer still holds the
            // file open.
            using (FileStream file = new FileStream(StoreFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return XElement.Load(file).Elements(folder).Elements().ToArray();
        }
        public static string Property(XElement item, string name) { return (string)item.Elements("UserProperty").Single(p => (string)p.Attribute("Name") == name).Attribute("Value"); }

        /// <summary>The records of a module as the CRM server's data file holds them.</summary>
        public XElement[] Records(string module) { return XElement.Load(DataFile).Elements(module).ToArray(); }

        /// <summary>Changes a record in the CRM, as a CRM user would.</summary>
        public void Change(string module, string id, params string[] fields)
        {
            TalvavanCRMSoap crm = new TalvavanCRMSoap { Url = Url + "soap.asmx" };
            string session = crm.login(new user_auth { user_name = "ayse", password = PasswordHash }, "test").id;
            // One slot for the id, then one per name/value pair: four strings in fields give three
            // slots.
            name_value[] values = new name_value[fields.Length / 2 + 1];
            values[0] = new name_value { name = "id", value = id };
            for (int i = 0; i < fields.Length; i += 2)
                values[i / 2 + 1] = new name_value { name = fields[i], value = fields[i + 1] };
            crm.set_entry(session, module, values);
        }

        public void Dispose()
        {
            messageCloser.Dispose();
            // A copy, because disposing forms changes OpenForms during the loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                form.Dispose();
            if (listener != null)
                listener.Close();
            // The recursive delete removes the data file and the store file along with the folder.
            Directory.Delete(Folder, true);
        }
    }
}
