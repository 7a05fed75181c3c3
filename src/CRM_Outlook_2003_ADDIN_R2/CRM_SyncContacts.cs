/*
 * Shows a progress window while the current user's CRM contacts are copied into Outlook's default
 * Contacts folder on a BackgroundWorker. Loading the form starts the worker, whose Sync logs in,
 * asks GetIds(0) which CRM ids need fetching, creates a new Outlook contact for each fetched
 * entry, then calls GetIds(1) for a second relationship list. The worker thread adds lines to the
 * shared LastStatus list and calls ReportProgress. The ProgressChanged handler runs on the form's
 * thread, copies that list into the text box and moves the bar. The close button appears only once
 * the worker has finished.
 */
using CrmOutlook2003Addin.CRM_Service;
using System;
using System.Linq;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace CrmOutlook2003Addin
{
    public class CRM_SyncContacts : Form
    {
        //Property to retrieve Outlook Application instance
        private Outlook.Application _Outlook_App = null;
        /// <summary>
        /// One BL instance handles the login check, the entry fetch and the relationship queries
        /// for this form.
        /// </summary>
        BL bal = new BL();
        public Outlook.Application Outlook_App
        {
            get
            {
                return _Outlook_App;
            }
            set
            {
                _Outlook_App = value;
            }
        }
        public CRM_SyncContacts()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Name of the last entry whose FullName was set. The per-entry catch reports it, so a
        /// failure before the name is assigned shows the previous entry's name.
        /// </summary>
        string LastContact;
        /// <summary>
        /// The worker thread writes this status log and ProgressChanged reads it on the form's
        /// thread, rewriting the whole text box from it each time.
        /// </summary>
        System.Collections.ArrayList LastStatus = new System.Collections.ArrayList();
        /// <summary>
        /// No progress event has fired yet, so the first line is pushed to the text box directly
        /// before Sync starts on the worker.
        /// </summary>
        private void CRM_SyncContacts_Load(object sender, EventArgs e)
        {
            LastStatus.Add("Senkronizasyon işlemi başlatılıyor...");
            txtStatus.Lines = LastStatus.ToArray(typeof(string)) as string[];
            backgroundWorker1.RunWorkerAsync();
        }



        /// <summary>
        /// Runs on the worker thread. An exception outside the per-entry try ends the run silently,
        /// and RunWorkerCompleted still shows the close button.
        /// </summary>
        public void Sync()
        {
            try
            {
                LastStatus.Add("CRM ile bağlantı kuruluyor");
                // ReportProgress(0) only refreshes the text box and clears the percent label and
                // bar. It follows each status line in this way.
                backgroundWorker1.ReportProgress(0);
                // Blocks the worker, not the form's thread, for two seconds before the login
                // check.
                System.Threading.Thread.Sleep(2000);
                //Check whether User is logged on CRM System

                bool IsLoged;
                IsLoged = bal.IsLoged();

                if (IsLoged == false)
                {
                    //Login to CRM System
                    IsLoged = bal.Login();
                    if (IsLoged == false)
                    {
                        //Login Not Successful exit
                        //Sync runs on the background worker: the forms are opened and closed on the form's own thread
                        this.Invoke(new MethodInvoker(delegate
                        {
                            CRM_Settings frm = new CRM_Settings();
                            frm.Show();
                            this.Close();
                        }));
                        return;
                    }
                }
                LastStatus.Add("Bağlantı kuruldu...");
                backgroundWorker1.ReportProgress(0);
                Outlook.MAPIFolder contactsFolder;
                //Get Outlook's Contacts Folder
                contactsFolder = Outlook_App.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);

                //New,Modified and Deleted Contact Ids
                string[] ids = GetIds(0).ToArray(typeof(string)) as string[];
                string[] select_array = new string[1] { "NAME" };
                // GetIds(0) returns the ids with no matching Outlook item, with a changed
                // modification value, or whose lookup threw. Stale matching items are already
                // deleted by then, so each returned entry becomes a new item.
                get_entry_result res = bal.get_entries("Contacts", ids, select_array);
                LastStatus.Add("Yeni yada değiştirilmiş kişi kayıtları düzenleniyor...");
                backgroundWorker1.ReportProgress(0);
                int sync_item = 0;
                // Each entry's name_value_list is read by fixed position (0 into ContactID, 38
                // into DateModified, 2 into the name). The returned field order must match these
                // indexes, and a missing position throws into the catch below.
                for (int i = 0; i < res.entry_list.Length; i++)
                {
                    try
                    {
                        Outlook.ContactItem contactItem = (Microsoft.Office.Interop.Outlook.ContactItem)contactsFolder.Items.Add(Outlook.OlItemType.olContactItem);

                        Outlook.OlUserPropertyType textType = Outlook.OlUserPropertyType.olText;
                        // ContactID and DateModified are the user properties GetIds later finds
                        // the item by and compares as strings on the next run.
                        contactItem.UserProperties.Add("CRMSync", textType, System.Type.Missing, System.Type.Missing);
                        contactItem.UserProperties.Add("DateModified", textType, System.Type.Missing, System.Type.Missing);
                        contactItem.UserProperties.Add("ContactID", textType, System.Type.Missing, System.Type.Missing);
                        contactItem.UserProperties["CRMSync"].Value = "Evet";
                        contactItem.UserProperties["DateModified"].Value = res.entry_list[i].name_value_list[38].value.ToString();
                        contactItem.UserProperties["ContactID"].Value = res.entry_list[i].name_value_list[0].value.ToString();
                        contactItem.Suffix = res.entry_list[i].name_value_list[1].value.ToString();
                        contactItem.FullName = res.entry_list[i].name_value_list[2].value.ToString();
                        LastContact = contactItem.FullName = res.entry_list[i].name_value_list[2].value.ToString();
                        contactItem.FirstName = res.entry_list[i].name_value_list[3].value.ToString();
                        contactItem.LastName = res.entry_list[i].name_value_list[4].value.ToString();
                        contactItem.Title = res.entry_list[i].name_value_list[6].value.ToString();

                        contactItem.MobileTelephoneNumber = res.entry_list[i].name_value_list[13].value.ToString();
                        contactItem.BusinessTelephoneNumber = res.entry_list[i].name_value_list[14].value.ToString();
                        contactItem.Business2TelephoneNumber = res.entry_list[i].name_value_list[15].value.ToString();
                        contactItem.BusinessFaxNumber = res.entry_list[i].name_value_list[16].value.ToString();
                        contactItem.Email1Address = res.entry_list[i].name_value_list[17].value.ToString();
                        contactItem.Email2Address = res.entry_list[i].name_value_list[18].value.ToString();
                        contactItem.BusinessAddress = res.entry_list[i].name_value_list[23].value.ToString() + " " + res.entry_list[i].name_value_list[24].value.ToString() + " " + res.entry_list[i].name_value_list[25].value.ToString(); ;
                        contactItem.CompanyName = res.entry_list[i].name_value_list[48].value.ToString();
                        contactItem.Categories = "CRM";

                        contactItem.Save();
                        // The count rises only after Save returns, so it reports saved items, not
                        // attempted ones.
                        sync_item++;
                        LastStatus.Add(sync_item + ") " + res.entry_list[i].name_value_list[2].value.ToString());
                    }
                    catch
                    {
                        LastStatus.Add("Kişi kaydı yapılamadı!!! Kayıt ismi = " + LastContact);
                        backgroundWorker1.ReportProgress(0);
                    }
                    // Percent is computed for every entry, even a failed one. For example, entry 3
                    // of 8 gives 300/8 = 37 after integer division. When the list is empty the
                    // body never runs, so there is no division by zero.
                    int j = i + 1;
                    int percent = (j * 100) / res.entry_list.Length;
                    backgroundWorker1.ReportProgress(percent);
                }
                LastStatus.Add("Outlook kişilerinizde toplam değiştirilen/eklenen kayıt = " + sync_item.ToString());
                backgroundWorker1.ReportProgress(100);
                // The returned list is ignored. The call matters for deleting Outlook items whose
                // stored DateModified differs from this relationship list, and for its summary
                // line.
                GetIds(1);
                LastStatus.Add("İşlemler tamamlandı...");
                backgroundWorker1.ReportProgress(0);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Walks the CRM relationship ids for the given flag, looks each one up in Outlook by its
        /// ContactID user property, and returns the ids that need fetching. An item found with a
        /// different DateModified is deleted before its id is returned. A missing item or any
        /// exception during the lookup also returns the id. If the folder or the relationship query
        /// fails, whatever was collected so far is returned, possibly empty.
        /// </summary>
        public System.Collections.ArrayList GetIds(int deleted)
        {
            System.Collections.ArrayList ids = new System.Collections.ArrayList();
            try
            {
                Outlook.MAPIFolder contactsFolder;
                contactsFolder = Outlook_App.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                get_relationships_result rres = bal.get_relationships("Users", "Contacts", "", deleted);
                // in_progress counts returned ids and Deleted counts removed Outlook items, each
                // feeding one of the two summary lines below.
                int in_progress = 0;
                int Deleted = 0;

                if (deleted == 0)
                {
                    LastStatus.Add("CRM'deki yeni yada değiştirilmiş kişiler bulunuyor...");
                    backgroundWorker1.ReportProgress(0);
                }

                else
                {
                    LastStatus.Add("CRM'de silinmiş kişi kayıtları bulunuyor...");
                    backgroundWorker1.ReportProgress(0);
                }

                for (int i = 0; i < rres.ids.Length; i++)
                {
                    bool needsSync = false;
                    Outlook.ContactItem contactItem;
                    try
                    {
                        contactItem = contactsFolder.Items.Find(string.Format("[ContactID]='{0}'", rres.ids[i].id.ToString())) as Outlook.ContactItem;
                        if (contactItem != null)
                        {
                            // If Find returns null for DateModified, reading Value throws and the
                            // catch marks the id as needing sync.
                            string DateModified = contactItem.UserProperties.Find("DateModified", true).Value.ToString();
                            if (DateModified != rres.ids[i].date_modified.ToString())
                            {
                                contactItem.Delete();
                                needsSync = true;
                                Deleted++;
                            }
                        }
                        else
                        {
                            needsSync = true;
                        }

                    }
                    catch (Exception)
                    {
                        needsSync = true;
                    }
                    if (needsSync != false)
                    {
                        in_progress++;
                        ids.Add(rres.ids[i].id.ToString());
                    }
                    int j = i + 1;
                    // j runs from 1 to the count, so the last id reports 100.
                    int percent = (j * 100) / rres.ids.Length;
                    backgroundWorker1.ReportProgress(percent);
                }
                if (deleted == 0)
                {
                    LastStatus.Add("Yeni yada değiştirilmiş toplam kayıt = " + in_progress);
                    backgroundWorker1.ReportProgress(100);

                }
                else
                {
                    LastStatus.Add("Toplam " + Deleted + " adet kayıt Outlook kişi listenizden silindi...");
                    backgroundWorker1.ReportProgress(100);
                }
            }
            catch
            {
            }
            return ids;
        }

        private void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Sync();
        }

        /// <summary>
        /// Runs on the form's thread. A percentage of 0 clears the label and empties the bar, so
        /// status-only reports also reset the bar.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 0)
            {
                lblProggress.Text = "";
            }
            else
            {
                lblProggress.Text = "%" + e.ProgressPercentage.ToString();
            }
            txtStatus.Lines = LastStatus.ToArray(typeof(string)) as string[];
            progressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Moves the caret to the end after each rewrite so the newest status line stays in view.
        /// </summary>
        private void txtStatus_TextChanged(object sender, EventArgs e)
        {

            txtStatus.SelectionStart = txtStatus.Text.Length;
            txtStatus.ScrollToCaret();

        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Dispose();
            this.Close();
        }

        /// <summary>
        /// With ControlBox off and the button hidden in the designer, this is the only way a normal
        /// run makes the form closable.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            btnClose.Visible = true;
        }

        #region Designer

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblProggress;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.TextBox txtStatus;
        private System.Windows.Forms.Button btnClose;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// WorkerReportsProgress must stay true, because every ReportProgress call in Sync and
        /// GetIds depends on it.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblProggress = new System.Windows.Forms.Label();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.txtStatus = new System.Windows.Forms.TextBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblProggress
            // 
            this.lblProggress.AutoSize = true;
            this.lblProggress.Location = new System.Drawing.Point(12, 374);
            this.lblProggress.Name = "lblProggress";
            this.lblProggress.Size = new System.Drawing.Size(0, 13);
            this.lblProggress.TabIndex = 0;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 348);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(446, 23);
            this.progressBar1.TabIndex = 1;
            // 
            // txtStatus
            // 
            this.txtStatus.BackColor = System.Drawing.Color.White;
            this.txtStatus.Location = new System.Drawing.Point(12, 12);
            this.txtStatus.Multiline = true;
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.ReadOnly = true;
            this.txtStatus.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtStatus.Size = new System.Drawing.Size(446, 330);
            this.txtStatus.TabIndex = 100;
            this.txtStatus.TabStop = false;
            this.txtStatus.TextChanged += new System.EventHandler(this.txtStatus_TextChanged);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(188, 379);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 101;
            this.btnClose.Text = "KAPAT";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Visible = false;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // CRM_SyncContacts
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(470, 414);
            this.ControlBox = false;
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.txtStatus);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.lblProggress);
            this.Name = "CRM_SyncContacts";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CRM Kişileri Senkronizasyon İşlemi";
            this.Load += new System.EventHandler(this.CRM_SyncContacts_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
