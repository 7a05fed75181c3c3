// Stand-in for Outlook 2003 itself, the host program that can't run here: its start.
// `Outlook.exe <add-in dll> <store file>` opens the store, loads the add-in as the VSTO runtime does
// and shows a plain explorer window: the Inbox items, the menu bar, the visible toolbars and the
// "Context Menu" bar drawn from the command bars, each click raising that control's Click.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Core = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    public static class Host
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Kullanım: Outlook.exe <eklenti dll> <depo dosyası>");
                return 2;
            }
            Outlook.Application application = new Outlook.Application(args[1]);
            IStartup addIn = LoadAddIn(application, args[0]);
            System.Windows.Forms.Application.Run(new ExplorerWindow(application));
            addIn.OnShutdown();
            return 0;
        }

        /// <summary>Loads the add-in as the VSTO runtime does: the class marked StartupObject, built with the
        /// runtime's service provider, then Initialize, FinishInitialization and InitializeDataBindings.
        /// Each load gets its own copy of the assembly, as the runtime gives each add-in its own AppDomain.</summary>
        public static IStartup LoadAddIn(Outlook.Application application, string addInFile)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(addInFile));
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string file = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            Assembly assembly = Assembly.Load(File.ReadAllBytes(addInFile));
            Type type = assembly.GetTypes().First(t => t.IsDefined(typeof(StartupObjectAttribute), false));
            IStartup addIn = (IStartup)Activator.CreateInstance(type, new RuntimeServices(application));
            addIn.Initialize();
            addIn.FinishInitialization();
            addIn.InitializeDataBindings();
            return addIn;
        }

        private class RuntimeServices : IRuntimeServiceProvider, IHostItemProvider
        {
            private readonly Outlook.Application application;
            public RuntimeServices(Outlook.Application application) { this.application = application; }
            public object GetService(Type serviceType) { return serviceType == typeof(IHostItemProvider) ? this : null; }
            public void GetHostObject(string primaryType, string primaryCookie, out object hostObject) { hostObject = application; }
        }
    }

    public class ExplorerWindow : Form
    {
        private readonly Outlook.Explorer explorer;
        private readonly ListView mails = new ListView();
        private readonly ContextMenuStrip contextMenu = new ContextMenuStrip();

        public ExplorerWindow(Outlook.Application application)
        {
            explorer = application.ActiveExplorer();
            Text = "Gelen Kutusu - Microsoft Outlook";
            ClientSize = new System.Drawing.Size(760, 420);
            mails.Dock = DockStyle.Fill;
            mails.View = View.Details;
            mails.FullRowSelect = true;
            mails.HideSelection = false;
            mails.Columns.Add("Kimden", 180);
            mails.Columns.Add("Konu", 380);
            mails.Columns.Add("Alındı", 160);
            foreach (Outlook.OutlookItem item in application.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).Items)
            {
                // the Inbox may hold other items too (a task, a contact): they show with their subject alone
                Outlook.MailItem mail = item as Outlook.MailItem;
                mails.Items.Add(new ListViewItem(new[] { mail == null ? "" : mail.SenderName, item.Subject, mail == null ? "" : mail.ReceivedTime.ToString("g") }) { Tag = item });
            }
            mails.SelectedIndexChanged += (sender, e) =>
            {
                explorer.Select(mails.SelectedItems.Cast<ListViewItem>().Select(i => i.Tag).ToArray());
                Draw();
            };
            contextMenu.Opening += (sender, e) =>
            {
                contextMenu.Items.Clear();
                Core.CommandBar bar = explorer.CommandBars["Context Menu"];
                if (bar != null)
                    AddItems(contextMenu.Items, bar.Controls);
                e.Cancel = contextMenu.Items.Count == 0;
            };
            mails.ContextMenuStrip = contextMenu;
            Controls.Add(mails);
            Activated += (sender, e) => Draw();
            Draw();
        }

        /// <summary>Draws the active menu bar and each visible toolbar again, with the controls' captions and Enabled.</summary>
        private void Draw()
        {
            SuspendLayout();
            foreach (ToolStrip strip in Controls.OfType<ToolStrip>().ToArray())
            {
                Controls.Remove(strip);
                strip.Dispose();
            }
            Core.CommandBar menuBar = explorer.CommandBars.ActiveMenuBar;
            foreach (Core.CommandBar bar in explorer.CommandBars)
            {
                if (bar.Visible && bar != menuBar && bar.Position != Core.MsoBarPosition.msoBarPopup)
                {
                    ToolStrip toolbar = new ToolStrip { Text = bar.Name };
                    AddItems(toolbar.Items, bar.Controls);
                    Controls.Add(toolbar);
                }
            }
            MenuStrip menu = new MenuStrip();
            AddItems(menu.Items, menuBar.Controls);
            Controls.Add(menu);
            MainMenuStrip = menu;
            ResumeLayout();
        }

        private void AddItems(ToolStripItemCollection items, Core.CommandBarControls controls)
        {
            foreach (Core.CommandBarControl control in controls)
            {
                if (!control.Visible)
                    continue;
                if (control.BeginGroup && items.Count > 0)
                    items.Add(new ToolStripSeparator());
                ToolStripMenuItem item = new ToolStripMenuItem(control.Caption) { Enabled = control.Enabled };
                Core.CommandBarPopup popup = control as Core.CommandBarPopup;
                if (popup != null)
                    AddItems(item.DropDownItems, popup.Controls);
                else
                    item.Click += (sender, e) => BeginInvoke(new MethodInvoker(() => { control.Execute(); Draw(); }));
                items.Add(item);
            }
        }
    }
}
