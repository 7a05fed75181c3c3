/*
 * Builds the add-in's Outlook interface and routes its commands. At startup it removes any CRM
 * toolbar and menu left from an earlier run, then creates a toolbar and a CRM menu whose buttons
 * share handlers for sending a mail to CRM, syncing contacts and the calendar, settings and about.
 * The send-to-CRM buttons are enabled only while the first selected item is a mail item; this is
 * rechecked on each selection change, and a matching button is added to the context menu when the
 * command bars update. When the registry sync flag is "1", a timer starts contact and calendar
 * syncs in the background. The VSTO part below gets the Outlook Application and wires Startup and
 * Shutdown.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.VisualStudio.Tools.Applications;

namespace CrmOutlook2003Addin
{
    public sealed partial class ThisAddIn
    {

        internal Outlook.Application Application;

        /// <summary>
        /// Tag of the CRM menu popup; Ers_CRM_MenuBar and EnableDisableButtons find the popup by
        /// this tag.
        /// </summary>
        private String menuTag = "CRM";
        private bool IsRun = false;

        /// <summary>
        /// The toolbar and the menu popup hold parallel buttons that share the same click handlers.
        /// </summary>
        Microsoft.Office.Core.CommandBar _obj_CRM_MenuBar = null;
        Microsoft.Office.Core.CommandBar _obj_CRM_ToolBar = null;

        Microsoft.Office.Core.CommandBarPopup _objNew_CRM_MenuBar = null;
        Microsoft.Office.Core.CommandBarButton _objBtn_Settings = null;
        Microsoft.Office.Core.CommandBarButton _objBtn_SyncContacts = null;
        Microsoft.Office.Core.CommandBarButton _objBtn_SyncContacts_MenuBar = null;
        Microsoft.Office.Core.CommandBarButton _objBtn_SyncCalendar = null;
        Microsoft.Office.Core.CommandBarButton _objBtn_SyncCalendar_MenuBar = null;
        Microsoft.Office.Core.CommandBarButton _objBtn_Settings_MenuBar = null;
        Microsoft.Office.Core.CommandBarButton _objBtn_About_MenuBar = null;

        System.Windows.Forms.Form frmSettings = null;
        Microsoft.Office.Core.CommandBarButton _objBtn_SendToCRM = null;
        Microsoft.Office.Core.CommandBarButton _objBtn_SendToCRM_MenuBar = null;


        /// <summary>
        /// Windows Forms timer, so Tick runs on the UI thread. It is started only when the sync
        /// flag is on.
        /// </summary>
        System.Windows.Forms.Timer tTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Used here only to read the sync flag from the registry.
        /// </summary>
        BL bal = new BL();

        private Microsoft.Office.Interop.Outlook.Explorer _activeExplorer;
        private Microsoft.Office.Core.CommandBar _contextMenu;
        /// <summary>
        /// Set by ChangingBar while a bar's protection is being changed.
        /// </summary>
        Boolean _isChangingBar = false;
        /// <summary>
        /// Passed for optional COM parameters that are left at their defaults.
        /// </summary>
        Object missing = Type.Missing;
        /// <summary>
        /// Used as both caption and Tag. The FindControl lookups in EnableDisableButtons and
        /// AddContextMenuButton search by this tag, so the two must stay in step.
        /// </summary>
        String btnSendCRMTagAndCaption = "CRM'e Gönder";
        /// <summary>
        /// Name of the toolbar; Ers_CRM_Toolbar and EnableDisableButtons look the bar up by it.
        /// </summary>
        String strToolBarTag = "CRM Toolbar";
        /// <summary>
        /// Timer.Interval is in milliseconds: 5 × 60 × 1000 = 300 000.
        /// </summary>
        private const int SYNC_INTERVAL = 5 * 60 * 1000; // otomatik senkronizasyon aralığı: 5 dakika

        /// <summary>
        /// The two erase calls must run before the bars are added; otherwise each start would add
        /// another CRM toolbar and menu next to the old ones.
        /// </summary>
        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            Ers_CRM_MenuBar();
            Ers_CRM_Toolbar();

            _activeExplorer = Application.ActiveExplorer();

            #region CRM Toolbar
            // The arguments create a toolbar at the top that is not a menu bar and is temporary.
            // The final true on each Controls.Add below also marks the controls as temporary.
            _obj_CRM_ToolBar = _activeExplorer.CommandBars.Add(strToolBarTag, Microsoft.Office.Core.MsoBarPosition.msoBarTop, false, true);
            _obj_CRM_ToolBar.Visible = true;

            _objBtn_SendToCRM = (Microsoft.Office.Core.CommandBarButton)_obj_CRM_ToolBar.Controls.Add(Microsoft.Office.Core.MsoControlType.msoControlButton, missing, missing, missing, true);
            _objBtn_SendToCRM.Style = Microsoft.Office.Core.MsoButtonStyle.msoButtonCaption;
            _objBtn_SendToCRM.Caption = btnSendCRMTagAndCaption;
            // The Tag is what EnableDisableButtons searches for, so this button must keep it.
            _objBtn_SendToCRM.Tag = btnSendCRMTagAndCaption;
            _objBtn_SendToCRM.Click += new Microsoft.Office.Core._CommandBarButtonEvents_ClickEventHandler(sentToCRM_Click);

            _objBtn_SyncContacts = (Microsoft.Office.Core.CommandBarButton)_obj_CRM_ToolBar.Controls.Add(Microsoft.Office.Core.MsoControlType.msoControlButton, missing, missing, missing, true);
            _objBtn_SyncContacts.Style = Microsoft.Office.Core.MsoButtonStyle.msoButtonCaption;
            _objBtn_SyncContacts.Caption = "Kişileri senkronize et";
            _objBtn_SyncContacts.Click += new Microsoft.Office.Core._CommandBarButtonEvents_ClickEventHandler(_objBtn_SyncContacts_Click);

            _objBtn_SyncCalendar = (Microsoft.Office.Core.CommandBarButton)_obj_CRM_ToolBar.Controls.Add(Microsoft.Office.Core.MsoControlType.msoControlButton, missing, missing, missing, true);
            _objBtn_SyncCalendar.Style = Microsoft.Office.Core.MsoButtonStyle.msoButtonCaption;
            _objBtn_SyncCalendar.Caption = "Takvimi senkronize et";
            _objBtn_SyncCalendar.Click += new Microsoft.Office.Core._CommandBarButtonEvents_ClickEventHandler(_objBtn_SyncCalendar_Click);

            _objBtn_Settings = (Microsoft.Office.Core.CommandBarButton)_obj_CRM_ToolBar.Controls.Add(Microsoft.Office.Core.MsoControlType.msoControlButton, missing, missing, missing, true);
            _objBtn_Settings.Style = Microsoft.Office.Core.MsoButtonStyle.msoButtonCaption;
            _objBtn_Settings.Caption = "Ayarlar";
            _objBtn_Settings.Click += new Microsoft.Office.Core._CommandBarButtonEvents_ClickEventHandler(_objBtn_Settings_Click);
            #endregion

            #region CRM Menu
            // The CRM popup is added to the explorer's existing main menu bar rather than to a new
            // bar.
            _obj_CRM_MenuBar = _activeExplorer.CommandBars.ActiveMenuBar;
            _objNew_CRM_MenuBar = (Microsoft.Office.Core.CommandBarPopup)_obj_CRM_MenuBar.Controls.Add(Microsoft.Office.Core.MsoControlType.msoControlPopup, missing, missing, missing, true);
            _objNew_CRM_MenuBar.Caption = "CRM";
            _objNew_CRM_MenuBar.Tag = menuTag;

            // This menu item gets no Tag; EnableDisableButtons finds it by its caption through the
            // Controls indexer.
            _objBtn_SendToCRM_MenuBar = (Microsoft.Office.Core.CommandBarButton)_objNew_CRM_MenuBar.Controls.Add(Microsoft.Office.Core.MsoControlType.msoControlButton, missing, missing, missing, true);
            _objBtn_SendToCRM_MenuBar.Caption = btnSendCRMTagAndCaption;
            _objBtn_SendToCRM_MenuBar.Click += new Microsoft.Office.Core._CommandBarButtonEvents_ClickEventHandler(sentToCRM_Click);

            _objBtn_SyncContacts_MenuBar = (Microsoft.Office.Core.CommandBarButton)_objNew_CRM_MenuBar.Controls.Add(Microsoft.Office.Core.MsoControlType.msoControlButton, missing, missing, missing, true);
            _objBtn_SyncContacts_MenuBar.Caption = "Kişileri senkronize et";
            _objBtn_SyncContacts_MenuBar.Click += new Microsoft.Office.Core._CommandBarButtonEvents_ClickEventHandler(_objBtn_SyncContacts_Click);

            _objBtn_SyncCalendar_MenuBar = (Microsoft.Office.Core.CommandBarButton)_objNew_CRM_MenuBar.Controls.Add(Microsoft.Office.Core.MsoControlType.msoControlButton, missing, missing, missing, true);
            _objBtn_SyncCalendar_MenuBar.Caption = "Takvimi senkronize et";
            _objBtn_SyncCalendar_MenuBar.Click += new Microsoft.Office.Core._CommandBarButtonEvents_ClickEventHandler(_objBtn_SyncCalendar_Click);

            _objBtn_Settings_MenuBar = (Microsoft.Office.Core.CommandBarButton)_objNew_CRM_MenuBar.Controls.Add(Microsoft.Office.Core.MsoControlType.msoControlButton, missing, missing, missing, true);
            _objBtn_Settings_MenuBar.Caption = "Ayarlar";
            // BeginGroup draws a separator above Settings, setting it apart from the sync
            // commands.
            _objBtn_Settings_MenuBar.BeginGroup = true;
            _objBtn_Settings_MenuBar.Click += new Microsoft.Office.Core._CommandBarButtonEvents_ClickEventHandler(_objBtn_Settings_Click);

            _objBtn_About_MenuBar = (Microsoft.Office.Core.CommandBarButton)_objNew_CRM_MenuBar.Controls.Add(Microsoft.Office.Core.MsoControlType.msoControlButton, missing, missing, missing, true);
            _objBtn_About_MenuBar.Caption = "Hakkında";
            _objBtn_About_MenuBar.Click += new Microsoft.Office.Core._CommandBarButtonEvents_ClickEventHandler(_objBtn_About_click);
            #endregion

            // Both events are hooked only on the explorer that was active at startup.
            _activeExplorer.SelectionChange += new Outlook.ExplorerEvents_10_SelectionChangeEventHandler(EnableDisableButtons);
            _activeExplorer.CommandBars.OnUpdate += new Microsoft.Office.Core._CommandBarsEvents_OnUpdateEventHandler(CommandBars_OnUpdate);
            // Called once here so the buttons start in the right state before any selection
            // change.
            EnableDisableButtons();

            // The flag is read only here, so turning sync on or off takes effect the next time the
            // add-in starts.
            if (bal.RegistryRead(bal.SNYC_Key) == "1")
            {
                tTimer.Interval = SYNC_INTERVAL;
                tTimer.Tick += new EventHandler(OnTick);
                tTimer.Start();
            }
        }

        /// <summary>
        /// Runs when the send form closes. It clears IsRun and rechecks the buttons against the
        /// current selection.
        /// </summary>
        private void active_switch()
        {
            IsRun = false;
            EnableDisableButtons();
        }



        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
        }

        #region Delete custom menu bar CRM
        /// <summary>
        /// Finds the CRM popup by tag with a recursive search and deletes it. Any exception is
        /// swallowed so that startup goes on.
        /// </summary>
        private void Ers_CRM_MenuBar()
        {
            try
            {
               Microsoft.Office.Core.CommandBarPopup bar = (Microsoft.Office.Core.CommandBarPopup )Application.ActiveExplorer().CommandBars.ActiveMenuBar.FindControl(Microsoft.Office.Core.MsoControlType.msoControlPopup, missing, menuTag, true, true);
                if (bar != null)
                {
                    bar.Delete(true);
                }
            }
            catch (Exception )
            {
            }
        }
        #endregion

        #region Delete custom Tool bar CRM
        /// <summary>
        /// Looks the toolbar up by name and deletes it. Any exception is ignored so that startup
        /// goes on.
        /// </summary>
        private void Ers_CRM_Toolbar()
        {
            try
            {
                Microsoft.Office.Core.CommandBar objToolBar = Application.ActiveExplorer().CommandBars[strToolBarTag];
                if (objToolBar != null)
                {
                    objToolBar.Delete();
                }
            }
            catch
            {
            }
        }
        #endregion
        
        #region ToolBar Setting

        /// <summary>
        /// A new settings form is created on each click, so several can be open at once.
        /// </summary>
        private void _objBtn_Settings_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref Boolean cancel)
        {
            try
            {
                frmSettings = new CRM_Settings();
                frmSettings.Show();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error " + ex.Message.ToString());
            }
        }

        #endregion

        #region ToolBar about
        private void _objBtn_About_click(Microsoft.Office.Core.CommandBarButton ctrl, ref Boolean cancel)
        {
            try
            {
                CRM_About frmAbout = new CRM_About();
                frmAbout.Show();

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Hata: " + ex.Message.ToString());
            }
        }
        #endregion

        #region ToolBar Sync Contacts
        /// <summary>
        /// Opens the contact sync form and gives it the Outlook Application; the sync runs from
        /// that form.
        /// </summary>
        private void _objBtn_SyncContacts_Click(Microsoft.Office.Core.CommandBarButton ctr, ref Boolean cancel)
        {
            try
            {

                CRM_SyncContacts sc = new CRM_SyncContacts();
                sc.Outlook_App = Application;
                sc.Show();

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Hata: " + ex.Message.ToString());
            }
        }
        #endregion

        #region ToolBar Sync calendar
        /// <summary>
        /// Unlike the timer path, this runs Sync directly on the UI thread, and the handler returns
        /// only when Sync returns.
        /// </summary>
        private void _objBtn_SyncCalendar_Click(Microsoft.Office.Core.CommandBarButton ctr, ref Boolean cancel)
        {
            try
            {

                sync_Calendar s = new sync_Calendar();
                s.Outlook_App = Application;
                s.Sync();


            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Hata: " + ex.Message.ToString());
            }
        }
        #endregion
        /// <summary>
        /// Runs on the UI thread every 300 000 ms. BeginInvoke queues each Sync on a thread-pool
        /// thread, so the two syncs run at the same time as each other and as Outlook's UI. A tick
        /// does not wait for the syncs of the previous tick.
        /// </summary>
        private void OnTick(object s, EventArgs ea)
        {

            sync_Contacts sc = new sync_Contacts();
            sc.Outlook_App = Application;

            MethodInvoker m1 = new MethodInvoker(sc.Sync);
            m1.BeginInvoke(null, null);



            sync_Calendar sCalendar = new sync_Calendar();
            sCalendar.Outlook_App = Application;
            MethodInvoker m2 = new MethodInvoker(sCalendar.Sync);
            m2.BeginInvoke(null, null);

        }

        #region Enable/Disable Button

        /// <summary>
        /// Sets the toolbar button and the menu item to the same state: enabled only when the first
        /// selected item is a mail item. An empty selection leaves the item null, which disables
        /// both.
        /// </summary>
        private void EnableDisableButtons()
        {
            Microsoft.Office.Core.CommandBar bar = Application.ActiveExplorer().CommandBars[strToolBarTag];
            if (bar != null)
            {
                Microsoft.Office.Core.CommandBarButton button = (Microsoft.Office.Core.CommandBarButton)bar.FindControl(Microsoft.Office.Core.MsoControlType.msoControlButton, missing, btnSendCRMTagAndCaption, true, true);
                Microsoft.Office.Interop.Outlook.MailItem item = null;
                // The loop reads only the first item. If that item is not a MailItem, as gives
                // null, and the button is disabled even when later items are mail.
                foreach (object mItem in Application.ActiveExplorer().Selection)
                {
                    item = mItem as Microsoft.Office.Interop.Outlook.MailItem;
                    break;
                }
                if (item != null)
                {
                    button.Enabled = true;
                }
                else
                {
                    button.Enabled = false;
                }
            }

            // The popup is found by tag, and the item inside it is then found by caption.
            Microsoft.Office.Core.CommandBarPopup crmMenuPopup =  (Microsoft.Office.Core.CommandBarPopup)Application.ActiveExplorer().CommandBars.ActiveMenuBar.FindControl(Microsoft.Office.Core.MsoControlType.msoControlPopup, missing, menuTag, true, true);
            if(crmMenuPopup != null)
            {
                Microsoft.Office.Core.CommandBarButton button = (Microsoft.Office.Core.CommandBarButton)crmMenuPopup.Controls[btnSendCRMTagAndCaption];
                Microsoft.Office.Interop.Outlook.MailItem item = null;
                foreach (object mItem in Application.ActiveExplorer().Selection)
                {
                    item = mItem as Microsoft.Office.Interop.Outlook.MailItem;
                    break;
                }
                if (item != null)
                {
                    button.Enabled = true;
                }
                else
                {
                    button.Enabled = false;
                }
            }

        }
        #endregion

        #region toolbar event

        ///Context Menu
        private void CommandBars_OnUpdate()
        {
           // OnUpdate fires whenever Office refreshes its command bars, which is often, so the bar
           // named "Context Menu" is fetched again each time. The button is added only when the
           // first selected item is a mail item.
           _contextMenu = _activeExplorer.CommandBars["Context Menu"];
            if (_contextMenu != null)
            {
                Microsoft.Office.Interop.Outlook.MailItem mailItem = null;
                foreach (object mItem in Application.ActiveExplorer().Selection)
                {
                    mailItem = mItem as Microsoft.Office.Interop.Outlook.MailItem;
                    break;
                }
                if (mailItem != null)
                {
                    AddContextMenuButton();
                } 
               
            } 
        }
       
        /// <summary>
        /// Lifts the no-customize protection around the change. The FindControl check by tag stops
        /// repeated OnUpdate calls from adding a second button.
        /// </summary>
        private void AddContextMenuButton()
        {
            ChangingBar(_contextMenu, false);
            if (_contextMenu.FindControl(Microsoft.Office.Core.MsoControlType.msoControlButton, missing, btnSendCRMTagAndCaption, missing, missing) == null)
            {
                Microsoft.Office.Core.CommandBarButton button = (Microsoft.Office.Core.CommandBarButton)_contextMenu.Controls.Add(Microsoft.Office.Core.MsoControlType.msoControlButton, missing, missing, missing, true);
                button.Caption = btnSendCRMTagAndCaption;
                button.Tag = btnSendCRMTagAndCaption;
                button.BeginGroup = true;
                button.Click += new Microsoft.Office.Core._CommandBarButtonEvents_ClickEventHandler(sentToCRM_Click);
            }
            ChangingBar(_contextMenu, true);
        }
       
        #endregion

        /// <summary>
        /// With restore false, it records whether the bar has msoBarNoCustomize, clears that bit so
        /// controls can be added, and sets _isChangingBar to true. With restore true, it sets
        /// _isChangingBar back to false, because original starts as false in each call.
        /// </summary>
        private void ChangingBar(Microsoft.Office.Core.CommandBar bar, Boolean restore)
        {
            Boolean current = false, original = false;
            if (restore == true)
            {
                _isChangingBar = original;
                if (current == true)
                {
                    bar.Protection = bar.Protection & Microsoft.Office.Core.MsoBarProtection.msoBarNoCustomize;
                }
            }
            else
            {
                original = _isChangingBar;
                _isChangingBar = true;
                // The bit is set when masking with msoBarNoCustomize leaves exactly that bit.
                current = (((bar.Protection) &
                            Microsoft.Office.Core.MsoBarProtection.msoBarNoCustomize) ==
                           Microsoft.Office.Core.MsoBarProtection.msoBarNoCustomize);
                if (current == true)
                {
                    // ANDing with the complement clears only msoBarNoCustomize and keeps the other
                    // protection bits.
                    bar.Protection = bar.Protection &
                                     ~Microsoft.Office.Core.MsoBarProtection.msoBarNoCustomize;
                }
            }
            
        }

        #region Save with CRM
        /// <summary>
        /// Hooked to each send form so that the buttons are rechecked after the form closes.
        /// </summary>
        private void CRM_SendToCRM_FormClosed(object sender, FormClosedEventArgs e)
        {
            active_switch();

        }
        /// <summary>
        /// Opens the send form for the first selected item. The cast throws for an item that is not
        /// a mail item, such as a read receipt; the catch then shows the warning and clears IsRun.
        /// </summary>
        private void sentToCRM_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref Boolean CancelDefault)
        {
        
            try{
            Outlook.MailItem mlItem = null;
            // With nothing selected, the click does nothing.
            if (Application.ActiveExplorer().Selection.Count > 0)
            {
                // Outlook collections are 1-based, so [1] is the first selected item.
                mlItem = (Outlook.MailItem)Application.ActiveExplorer().Selection[1];
                CRM_SendToCRM frmSendToCRM = new CRM_SendToCRM();
                // The close handler is attached before Show so that it is in place however soon
                // the form closes.
                frmSendToCRM.FormClosed += new FormClosedEventHandler(CRM_SendToCRM_FormClosed);
                frmSendToCRM.mlItem = mlItem;
                frmSendToCRM.Show();
            }

            }
            catch (Exception ) { System.Windows.Forms.MessageBox.Show("Form açılışında sorun oluştu. Göndermek istediğiniz mail desteklenmiyor olabilir. (Örn. Okundu Maili)", "DİKKAT", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop); IsRun = false; }
          }
        #endregion

        /// <summary>
        /// Must run before OnStartup in FinishInitialization so that ThisAddIn_Startup is
        /// subscribed when startup is signalled.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #region VSTO Generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public ThisAddIn(Microsoft.VisualStudio.Tools.Applications.Runtime.IRuntimeServiceProvider RuntimeCallback) :
            base(((Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider)(RuntimeCallback.GetService(typeof(Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider)))), RuntimeCallback, "AddIn", null, "ThisAddIn") {
            // Kept for the GetService calls in Initialize.
            this.RuntimeCallback = RuntimeCallback;
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void Initialize() {
            this.HostItemHost = ((Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider)(this.RuntimeCallback.GetService(typeof(Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider))));
            this.DataHost = ((Microsoft.VisualStudio.Tools.Applications.Runtime.ICachedDataProvider)(this.RuntimeCallback.GetService(typeof(Microsoft.VisualStudio.Tools.Applications.Runtime.ICachedDataProvider))));
            object obj1;
            // Gets the Outlook Application object from the host by name and keeps it for every
            // handler above.
            this.HostItemHost.GetHostObject("Microsoft.Office.Interop.Outlook.Application", "Application", out obj1);
            this.Application = ((Microsoft.Office.Interop.Outlook.Application)(obj1));
            // The Globals setter throws if the add-in is already registered, so only one instance
            // can be registered.
            Globals.ThisAddIn = this;
            System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeCachedData();
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
            this.BeginInitialization();
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void FinishInitialization() {
            // Startup and Shutdown are wired first, then startup is signalled.
            this.InternalStartup();
            this.OnStartup();
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeDataBindings() {
            this.BindToData();
            this.EndInitialization();
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public override void OnShutdown() {
            base.OnShutdown();
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitializeCachedData() {
            // With no cached-data provider there is nothing to fill. Otherwise data is filled only
            // when the cache is initialized.
            if ((this.DataHost == null)) {
                return;
            }
            if (this.DataHost.IsCacheInitialized) {
                this.DataHost.FillCachedData(this);
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitializeData() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void BindToData() {
        }

        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void StartCaching(string MemberName) {
            // This and the next helpers hand the member name to the cached-data provider along
            // with this instance.
            this.DataHost.StartCaching(this, MemberName);
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void StopCaching(string MemberName) {
            this.DataHost.StopCaching(this, MemberName);
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private bool IsCached(string MemberName) {
            return this.DataHost.IsCached(this, MemberName);
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void BeginInitialization() {
            this.BeginInit();
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void EndInitialization() {
            this.EndInit();
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitializeControls() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitializeComponents() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private bool NeedsFill(string MemberName) {
            return this.DataHost.NeedsFill(this, MemberName);
        }
        #endregion

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private Microsoft.VisualStudio.Tools.Applications.Runtime.IRuntimeServiceProvider RuntimeCallback;

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider HostItemHost;

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private Microsoft.VisualStudio.Tools.Applications.Runtime.ICachedDataProvider DataHost;
    }

    /// <summary>
    /// Holds the single add-in instance so that other classes can reach it.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode()]
    internal sealed class Globals {

        private static ThisAddIn _ThisAddIn;

        public Globals() {
        }

        internal static ThisAddIn ThisAddIn {
            get {
                return _ThisAddIn;
            }
            set {
                // Write-once: the first assignment stores the value, and any later one throws
                // NotSupportedException, even with the same instance.
                if ((_ThisAddIn == null)) {
                    _ThisAddIn = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
    }
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    [global::Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute(0)]
    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddIn, Microsoft.VisualStudio.Tools.Applications.Runtime.IStartup {
    }
}
