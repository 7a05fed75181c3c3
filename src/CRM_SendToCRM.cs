/*
 * Lets the user archive one Outlook mail item into the CRM and link it to records they choose. On
 * load it makes sure the BL session is logged in. It then looks for an "Emails" entry whose
 * MESSAGE_ID equals the item's EntryID and closes if one is found; otherwise it looks up contacts
 * by the sender and recipient addresses. Results go into dtRelations, which backs grdResults and
 * has a checkbox column inserted in front. SendToCrm creates the Emails entry from twelve mail
 * fields, relates it to every checked row, and then uploads each attachment as a note. The caller
 * must set mlItem before the form is shown, because Load reads it at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Timers;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using HtmlAgilityPack;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;

namespace CrmOutlook2003Addin
{
    public class CRM_SendToCRM : Form
    {
        /// <summary>
        /// Backing field for mlItem. It stays null until the caller assigns it, and both Load and
        /// SendToCrm dereference it without a null check.
        /// </summary>
        Outlook.MailItem _mlItem = null;

        /// <summary>
        /// Single BL instance that this form uses for login, queries, entry writes, relationships
        /// and note attachments.
        /// </summary>
        BL bal = new BL();

        private System.ComponentModel.IContainer components = null;

        private MenuStrip ToolMenu;
        private ToolStripMenuItem dosyaToolStripMenuItem;
        private ToolStripMenuItem cikisToolStripMenuItem;
        private TextBox txtSearch;
        private DataGridView grdResults;
        private Button btnSearch;
        private Button btnClearList;
        private Button btnSend;
        private Button btnCancel;
        private Panel panel1;

        private ToolStripMenuItem dosyaToolStripMenuItem1;
        private ToolStripMenuItem cikis1ToolStripMenuItem;
        private ToolStripMenuItem pelreroCRMToolStripMenuItem;
        private ToolStripMenuItem ayarlarToolStripMenuItem;
        private ToolStripMenuItem gonderToolStripMenuItem;

        /// <summary>
        /// Result of the latest ContactByEmail or Search call. Set_dtRelations iterates it, so it
        /// must be non-null before that method runs.
        /// </summary>
        private CrmOutlook2003Addin.CRM_Service.contact_detail[] contact_detail;
        /// <summary>
        /// Table bound to grdResults. It is created once, on the first Set_dtRelations call, and
        /// later lookups append rows instead of replacing them, so repeated searches accumulate
        /// rows, duplicates included.
        /// </summary>
        private DataTable dtRelations;

        public CRM_SendToCRM()
        {
            // InitializeComponent also attaches the Load handler, so nothing is read from mlItem
            // until the form is shown.
            InitializeComponent();
        }

        private void CRM_SendToCRM_Load(object sender, EventArgs e)
        {
            try
            {
                    // If there is no session, one login attempt is made. If that also fails, the
                    // settings form opens and this form closes before any query runs.
                    bool islogged = bal.IsLoged();
                    if (!islogged)
                    {
                        islogged = bal.Login();
                        if (!islogged)
                        {
                            CRM_Settings frm = new CRM_Settings();
                            frm.Show();
                            this.Close();
                            return;
                        }
                    }

                    /* Modul taranarak maille daha once iliski kurulup kurulmadigi kontrol ediliyor */
                    string whereClause = "MESSAGE_ID = '" + mlItem.EntryID.ToString().Replace("'", "''") + "'";

                    // Only NAME is requested; the duplicate check needs only the count of matches,
                    // not the field values.
                    string[] selectfields = { "NAME" };

                    CrmOutlook2003Addin.CRM_Service.get_entry_list_result result = bal.get_entry_list("Emails", whereClause, "", 0, selectfields, 1, 0);
                    // Any match means this EntryID was stored earlier by SendToCrm as MESSAGE_ID,
                    // so sending is refused and the form closes.
                    if (result.result_count > 0)
                    {
                        MessageBox.Show("Bu maili daha önce crm'e göndermişsiniz. İlişkilerde değişiklik yapmak istiyorsanız lütfen CRM'e giriş yaparak düzeltmelerinizi yapınız", "DİKKAT", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                        this.Close();
                        return;
                    }

                    // Recipients is 1-based and includes CC and BCC. Two recipients a@x and b@y
                    // give "a@x; b@y". With none, Recipients[1] throws and the empty catch leaves
                    // null, so txtSearch becomes "sender; " because null concatenates as empty.
                    string refereceAdress = null;
                    try
                    {
                        //ELDE EDILEN ALICI BILGILERI CC VE BCC DE DAHIL EDILDIGI ICIN, BU BILGIERI INCELEMEK GEREKTI.
                        if (mlItem.Recipients.Count > 1)
                        {
                            for (int i = 1; i <= mlItem.Recipients.Count; i++)
                            {
                                if (i == 1)
                                    refereceAdress = mlItem.Recipients[i].Address.ToString();
                                else
                                    refereceAdress = refereceAdress + "; " + mlItem.Recipients[i].Address.ToString();
                            }
                        }
                        else
                        {
                            refereceAdress = mlItem.Recipients[1].Address.ToString();
                        }
                    }
                    catch { }

                    //maille iliski kurulmamis ise gönderen ve alanların emaillerini eldekontaklarda ara            
                    txtSearch.Text = mlItem.SenderEmailAddress.ToString() + "; " + refereceAdress;
                    // The whole semicolon-joined text from the search box is passed in one call,
                    // not one address at a time.
                    contact_detail = bal.ContactByEmail(txtSearch.Text);

                    Set_dtRelations();

                    grdResults.DataSource = dtRelations;
                    grdResults.Refresh();
                    setGridColumns();
                    
                    
            }
            catch
            {
                // Any exception during loading, for example a mail item lacking the accessed
                // properties, ends here and closes the form.
                MessageBox.Show("Form açılışında sorun oluştu. Göndermek istediğiniz mail desteklenmiyor olabilir. (Örn. Okundu Maili)", "DİKKAT", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                this.Close();
            }

        }

        /// <summary>
        /// Mail item to archive. Set it between construction and Show.
        /// </summary>
        public Outlook.MailItem mlItem
        {
            get { return _mlItem; }
            set { _mlItem = value; }
        }

        private void cikisToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Appends one row per contact_detail entry. The column order fixed here matters: once
        /// setGridColumns puts the checkbox at 0, grid indexes are 1 ModulTurkce, 2 Name, 3
        /// Association, 4 Module, 5 ModuleID, 6 ID, and SendToCrm reads cells 4 and 5 by position.
        /// </summary>
        private void Set_dtRelations()
        {
            if (dtRelations == null)
            {
                dtRelations = new DataTable();
                DataColumn workCol = new DataColumn();
                workCol.ColumnName = "ModulTurkce";
                workCol.Caption = "Modül";
                dtRelations.Columns.Add(workCol);

                workCol = new DataColumn();
                workCol.ColumnName = "Name";
                workCol.Caption = "İsim";
                dtRelations.Columns.Add(workCol);

                workCol = new DataColumn();
                workCol.ColumnName = "Association";
                workCol.Caption = "İlişki";
                dtRelations.Columns.Add(workCol);

                workCol = new DataColumn();
                workCol.ColumnName = "Module";
                workCol.Caption = "Modül";
                dtRelations.Columns.Add(workCol);

                workCol = new DataColumn();
                workCol.ColumnName = "ModuleID";
                workCol.Caption = "MID";
                dtRelations.Columns.Add(workCol);

                workCol = new DataColumn();
                workCol.ColumnName = "ID";
                workCol.Caption = "ID";
                dtRelations.Columns.Add(workCol);
                
            }

            DataRow dr;
            for (int i = 0; i <= contact_detail.Length - 1; i++)
            {
                dr = dtRelations.NewRow();
                dr["ID"] = contact_detail[i].id.ToString();
                dr["Module"] = contact_detail[i].type.ToString();
                // Display name is name1 and name2 joined by one space.
                dr["Name"] = contact_detail[i].name1.ToString() + " " + contact_detail[i].name2.ToString();
                dr["Association"] = contact_detail[i].association.ToString();
                // ModuleID and ID both receive the record id; SendToCrm reads it from the ModuleID
                // cell.
                dr["ModuleID"] = contact_detail[i].id.ToString();

                // Only the translated display column depends on this mapping, and any unlisted
                // type shows as "Diğer". The raw type stays in Module, which is the value later
                // sent as the relationship module.
                if (contact_detail[i].type.ToString() == "Contacts")
                    dr["ModulTurkce"] = "Kişiler";
                else if (contact_detail[i].type.ToString() == "Accounts")
                    dr["ModulTurkce"] = "Hesaplar";
                else if (contact_detail[i].type.ToString() == "Opportunities")
                    dr["ModulTurkce"] = "Hizmetler";
                else if (contact_detail[i].type.ToString() == "Prospects")
                    dr["ModulTurkce"] = "Aday Öğrenciler";
                else
                    dr["ModulTurkce"] = "Diğer";

                dtRelations.Rows.Add(dr);

            }
        }

        private void setGridColumns()
        {
            // The guard skips customisation when binding produced no columns, so indexes 1 to 6
            // below are touched only when columns exist.
            if (grdResults.ColumnCount > 0)
            {
                DataGridViewCheckBoxColumn cCol = new DataGridViewCheckBoxColumn();

                cCol.Name = "chkColumn";
                cCol.Width = 25;
                cCol.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
                cCol.ThreeState = false;
                cCol.CellTemplate = new System.Windows.Forms.DataGridViewCheckBoxCell();
                cCol.TrueValue = true;
                cCol.FalseValue = false;
                cCol.HeaderText = "";
                // Inserting at 0 shifts every bound column one place right, which is why headers
                // start at index 1.
                grdResults.Columns.Insert(0, cCol);

                grdResults.Columns[1].HeaderText = "Modül";
                grdResults.Columns[1].Width = 85;
                grdResults.Columns[1].ReadOnly = true;

                grdResults.Columns[2].ReadOnly = true;
                grdResults.Columns[2].HeaderText = "İsim";
                grdResults.Columns[2].Width = 210;

                grdResults.Columns[3].ReadOnly = true;
                grdResults.Columns[3].HeaderText = "İlişkisi";
                grdResults.Columns[3].Width = 140;

                // Hides Module, ModuleID and ID. They stay in the cells because SendToCrm reads
                // them.
                grdResults.Columns[4].Visible = false;
                grdResults.Columns[5].Visible = false;
                grdResults.Columns[6].Visible = false;
            }
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            // Search replaces contact_detail, but Set_dtRelations adds its rows after the ones
            // already shown. The table is the same one, so the column layout from Load stays in
            // place.
            contact_detail = bal.Search(txtSearch.Text);
            Set_dtRelations();

            grdResults.DataSource = dtRelations;
            grdResults.Refresh();
        }

        private void btnClearList_Click(object sender, EventArgs e)
        {
            // Only the rows are removed; the schema and the grid columns, checkbox included,
            // remain for the next search.
            dtRelations.Rows.Clear();
            grdResults.DataSource = dtRelations;
            grdResults.Refresh();
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            try
            {
                // Extra guard for failures outside SendToCrm's own catch; the menu path calls
                // SendToCrm without it.
                SendToCrm();
            }
            catch
            {
                MessageBox.Show("CRM Gönderme Başlangıç Hatası", "FendafenCRM");
            }
        }

        public void SendToCrm()
        {
            //maille iliski kurulmamis ise böyle bir mail CRM'de mevcut degildir
            //sadece secildiyse mail gönderilir

            CrmOutlook2003Addin.CRM_Service.name_value[] name_value_list = new CrmOutlook2003Addin.CRM_Service.name_value[12];
            try
            {

                int i = 0;
                // First pass counts the checked rows into i, which later sizes the relationship
                // array. Because AllowUserToAddRows is false, Rows.Count holds only data rows.
                for (int rowSayisi = 0; rowSayisi <= grdResults.Rows.Count - 1; rowSayisi++)
                {
                    bool checked_ = true;
                    try
                    {
                        // A checkbox the user never touched holds null, so the cast throws and the
                        // catch counts the row as unchecked.
                        checked_ = (Boolean)grdResults.Rows[rowSayisi].Cells[0].Value;
                    }
                    catch
                    {
                        checked_ = false;
                    }

                    if (checked_ == true)
                        i = i + 1;
                }

                // With nothing checked the method returns before anything is written to the CRM.
                if (i == 0)
                {
                    MessageBox.Show("Lütfen ilişkilendirmek istediğiniz kayıt(lar)ı seçiniz", "DİKKAT", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return;
                }

                if (grdResults.Rows.Count > 0 && i > 0)//en az bir adet kayıt olmalı
                {
                    CrmOutlook2003Addin.CRM_Service.name_value tmpName_Value = new CrmOutlook2003Addin.CRM_Service.name_value();
                    tmpName_Value.name = "ASSIGNED_USER_ID";
                    tmpName_Value.value = "";
                    name_value_list[0] = tmpName_Value;

                    tmpName_Value = new CrmOutlook2003Addin.CRM_Service.name_value();
                    tmpName_Value.name = "NAME";
                    // A null subject is stored under a placeholder title, since NAME is always
                    // sent.
                    if (mlItem.Subject == null)
                    {
                        tmpName_Value.value = "Başlıksız";
                    }
                    else
                    {
                        tmpName_Value.value = mlItem.Subject.ToString();
                    }
                    name_value_list[1] = tmpName_Value;

                    tmpName_Value = new CrmOutlook2003Addin.CRM_Service.name_value();
                    tmpName_Value.name = "DESCRIPTION";
                    try
                    {

                        // If reading Body throws, "." is stored so DESCRIPTION is never left
                        // unset.
                        tmpName_Value.value = mlItem.Body.ToString();
                    }
                    catch
                    {

                        tmpName_Value.value = ".";
                    }
                    name_value_list[2] = tmpName_Value;

                    tmpName_Value = new CrmOutlook2003Addin.CRM_Service.name_value();
                    tmpName_Value.name = "FROM_ADDR";
                    tmpName_Value.value = mlItem.SenderEmailAddress.ToString();
                    name_value_list[3] = tmpName_Value;

                    tmpName_Value = new CrmOutlook2003Addin.CRM_Service.name_value();
                    tmpName_Value.name = "FROM_NAME";
                    tmpName_Value.value = mlItem.SenderName.ToString();
                    name_value_list[4] = tmpName_Value;

                    tmpName_Value = new CrmOutlook2003Addin.CRM_Service.name_value();
                    tmpName_Value.name = "TO_ADDRS";
                    // Same recipient join as in Load, rebuilt here; if it throws, TO_ADDRS is sent
                    // as null.
                    string refereceAdress = null;
                    try
                    {
                        //ELDE EDILEN ALICI BILGILERI CC VE BCC DE DAHIL EDILDIGI ICIN, BU BILGIERI INCELEMEK GEREKTI.
                        if (mlItem.Recipients.Count > 1)
                        {
                            for (int m = 1; m <= mlItem.Recipients.Count; m++)
                            {
                                if (m == 1)
                                    refereceAdress = mlItem.Recipients[m].Address.ToString();
                                else
                                    refereceAdress = refereceAdress + "; " + mlItem.Recipients[m].Address.ToString();
                            }
                        }
                        else
                        {
                            refereceAdress = mlItem.Recipients[1].Address.ToString();
                        }
                    }
                    catch { }

                    tmpName_Value.value = refereceAdress;
                    name_value_list[5] = tmpName_Value;

                    tmpName_Value = new CrmOutlook2003Addin.CRM_Service.name_value();
                    tmpName_Value.name = "DATE_START";

                    string tarih = "";
                    string time = "";

                    // Parts are not zero-padded. Day 5 of month 3 gives "5.3.<year>" under TR and
                    // "3.5.<year>" under EN.
                    string ayMail = mlItem.ReceivedTime.Month.ToString();
                    string gunMail = mlItem.ReceivedTime.Day.ToString();
                    string yilMail = mlItem.ReceivedTime.Year.ToString();

                    // The language value is read from the registry for each comparison. Any value
                    // other than TR or EN shows a message, leaves tarih as "", and the send still
                    // continues.
                    if (bal.RegistryRead(bal.LANG_key) == "TR")
                    {
                        tarih = gunMail + "." + ayMail + "." + yilMail;
                    }
                    else if (bal.RegistryRead(bal.LANG_key) == "EN")
                    {
                        tarih = ayMail + "." + gunMail + "." + yilMail;
                    }
                    else
                    {
                        MessageBox.Show("Dil Hatası:001,Dil Hatası Lütfen www.bayhanarge.example/crm_error/default.aspx?id=0001 adresine bakınız");
                    }

                    // Also unpadded: 9 hours, 5 minutes, 7 seconds becomes "9:5:7".
                    time = mlItem.ReceivedTime.Hour.ToString() + ":" + mlItem.ReceivedTime.Minute.ToString() + ":" + mlItem.ReceivedTime.Second.ToString();

                    tmpName_Value.value = tarih;
                    name_value_list[6] = tmpName_Value;

                    tmpName_Value = new CrmOutlook2003Addin.CRM_Service.name_value();
                    tmpName_Value.name = "TIME_START";
                    tmpName_Value.value = time;
                    name_value_list[7] = tmpName_Value;

                    tmpName_Value = new CrmOutlook2003Addin.CRM_Service.name_value();
                    tmpName_Value.name = "TEAM_ID";
                    tmpName_Value.value = "";
                    name_value_list[8] = tmpName_Value;

                    tmpName_Value = new CrmOutlook2003Addin.CRM_Service.name_value();
                    tmpName_Value.name = "TYPE";
                    tmpName_Value.value = "archived";
                    name_value_list[9] = tmpName_Value;

                    tmpName_Value = new CrmOutlook2003Addin.CRM_Service.name_value();
                    tmpName_Value.name = "DESCRIPTION_HTML";

                    // Three fallbacks for DESCRIPTION_HTML. First, take the inner HTML of body. If
                    // body is missing, SelectSingleNode returns null and the access throws, so the
                    // second attempt wraps the HTML in a body element. The third sends the raw
                    // HTML. Each stage rewrites the dotless-ı tag spellings "<ımg", "<ı>" and
                    // "</ı>" back to img and i tags.
                    try
                    {
                        try
                        {
                            HtmlAgilityPack.HtmlDocument doc = new HtmlDocument();
                            doc.LoadHtml(mlItem.HTMLBody.Replace("<ımg", "<img").Replace("<ı>", "<i>").Replace("</ı>", "</i>"));
                            HtmlNode body = doc.DocumentNode.SelectSingleNode("//body");
                            tmpName_Value.value = body.InnerHtml.Replace("<ımg", "<img").Replace("<ı>", "<i>").Replace("</ı>", "</i>");
                        }
                        catch
                        {
                            try
                            {
                                HtmlAgilityPack.HtmlDocument doc = new HtmlDocument();
                                string html = mlItem.HTMLBody.Replace("<ımg", "<img").Replace("<ı>", "<i>").Replace("</ı>", "</i>");
                                html = "<body>" + html + "</body>";
                                doc.LoadHtml(html);
                                HtmlNode body = doc.DocumentNode.SelectSingleNode("//body");
                                tmpName_Value.value = body.InnerHtml.Replace("<ımg", "<img").Replace("<ı>", "<i>").Replace("</ı>", "</i>");
                            }
                            catch
                            {
                                tmpName_Value.value = mlItem.HTMLBody.ToString().Replace("<ımg", "<img").Replace("<ı>", "<i>").Replace("</ı>", "</i>");
                            }
                        }
                        name_value_list[10] = tmpName_Value;
                    }
                    catch
                    {
                        // Reached when the last fallback also throws, for instance when HTMLBody
                        // is null; "." keeps slot 10 filled.
                        tmpName_Value.value = ".";
                        name_value_list[10] = tmpName_Value;
                    }

                    tmpName_Value = new CrmOutlook2003Addin.CRM_Service.name_value();
                    tmpName_Value.name = "MESSAGE_ID";
                    // EntryID is stored as MESSAGE_ID, the value Load queries to detect mails that
                    // were already sent.
                    tmpName_Value.value = mlItem.EntryID.ToString();
                    name_value_list[11] = tmpName_Value;

                    // The id returned here links both the relationships and the attachment notes
                    // to this mail.
                    CrmOutlook2003Addin.CRM_Service.set_entry_result setEntresult = bal.set_entry("Emails", name_value_list);

                    // Sized by the count from the first pass. sayaciM starts at -1, so the first
                    // checked row fills index 0. This pass must select exactly the same rows.
                    CrmOutlook2003Addin.CRM_Service.set_relationship_value[] setMultipleRelation = new CrmOutlook2003Addin.CRM_Service.set_relationship_value[i];

                    int sayaciM = -1;
                    for (int row = 0; row <= grdResults.Rows.Count - 1; row++)
                    {
                        bool checked_ = true;
                        try
                        {
                            checked_ = (Boolean)grdResults.Rows[row].Cells[0].Value;
                        }
                        catch
                        {
                            checked_ = false;
                        }

                        if (checked_ == true)
                        {
                            sayaciM = sayaciM + 1;
                            CrmOutlook2003Addin.CRM_Service.set_relationship_value srlv = new CrmOutlook2003Addin.CRM_Service.set_relationship_value();
                            // Cell 4 is the raw Module type and cell 5 the ModuleID, following the
                            // shifted layout set by setGridColumns.
                            srlv.module1 = (string)grdResults.Rows[row].Cells[4].Value;
                            srlv.module1_id = (string)grdResults.Rows[row].Cells[5].Value;
                            srlv.module2 = "Emails";
                            srlv.module2_id = setEntresult.id.ToString();

                            setMultipleRelation[sayaciM] = srlv;
                        }

                    }
                    // All selected records are related in one call, after the email entry exists.
                    bal.set_relationships(setMultipleRelation);
                    
                    if (mlItem.Attachments.Count > 0)
                    {
                        // Attachments is 1-based. For each one, a NOTES entry parented to the
                        // email is created first, and its id then receives the file content.
                        for (int a = 1; a <= mlItem.Attachments.Count; a++)
                        {
                            CrmOutlook2003Addin.CRM_Service.name_value[] name_value_list_notes = new CrmOutlook2003Addin.CRM_Service.name_value[4];
                            CrmOutlook2003Addin.CRM_Service.name_value tmpName_Value_notes = new CrmOutlook2003Addin.CRM_Service.name_value();
                            tmpName_Value_notes.name = "NAME";
                            tmpName_Value_notes.value = "E-posta ek: " + mlItem.Attachments[a].FileName;
                            name_value_list_notes[0] = tmpName_Value_notes;

                            tmpName_Value_notes = new CrmOutlook2003Addin.CRM_Service.name_value();
                            tmpName_Value_notes.name = "FILENAME";
                            tmpName_Value_notes.value = mlItem.Attachments[a].FileName.ToString();
                            name_value_list_notes[1] = tmpName_Value_notes;

                            tmpName_Value_notes = new CrmOutlook2003Addin.CRM_Service.name_value();
                            tmpName_Value_notes.name = "PARENT_TYPE";
                            tmpName_Value_notes.value = "Emails";
                            name_value_list_notes[2] = tmpName_Value_notes;

                            tmpName_Value_notes = new CrmOutlook2003Addin.CRM_Service.name_value();
                            tmpName_Value_notes.name = "PARENT_ID";
                            tmpName_Value_notes.value = setEntresult.id.ToString();
                            name_value_list_notes[3] = tmpName_Value_notes;

                            CrmOutlook2003Addin.CRM_Service.set_entry_result setAtEntresult = bal.set_entry("NOTES", name_value_list_notes);

                            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                            // The attachment is saved under its own file name in the
                            // ApplicationData folder, read back, and deleted after upload.
                            folderPath = folderPath + "/" + mlItem.Attachments[a].FileName.ToString();
                            mlItem.Attachments[a].SaveAsFile(folderPath);

                            CrmOutlook2003Addin.CRM_Service.note_attachment noteAttachment = new CrmOutlook2003Addin.CRM_Service.note_attachment();
                            noteAttachment.id = setAtEntresult.id.ToString();
                            noteAttachment.filename = mlItem.Attachments[a].FileName.ToString();

                            FileStream objfilestream = new FileStream(folderPath, FileMode.Open);
                            byte[] arrbytedata = new byte[objfilestream.Length];
                            // Reads the whole file in one call; the length is cast to int to fit
                            // the array size.
                            objfilestream.Read(arrbytedata, 0, (int)objfilestream.Length);
                            objfilestream.Close();

                            // File bytes are sent Base64-encoded in the note attachment.
                            noteAttachment.file = Convert.ToBase64String(arrbytedata);
                            bal.set_note_attachment(noteAttachment);

                            File.Delete(folderPath);
                        }
                    }

                    // Success is reported, and the form closes, only after every attachment has
                    // been uploaded.
                    MessageBox.Show("Kayıt CRM'e Başarıyla Gönderildi...", "CRM", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure shows the exception text and leaves the form open. This method
                // undoes none of the CRM calls that already completed.
                MessageBox.Show(ex.Message.ToString(),"CRM", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
            }


        }

        private void cikis1ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void gonderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Ctrl+S path into the same send logic as the Send button, but without the button's
            // outer try.
            SendToCrm();
        }

        private void ayarlarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the settings form modelessly; this form stays open alongside it.
            CRM_Settings frmOption = new CRM_Settings();
            frmOption.Show();
        }

        protected override void Dispose(bool disposing)
        {
            // components is only disposed when non-null and disposal comes from Dispose, not the
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. AcceptButton is btnSearch, so Enter runs a search. The grid disallows
        /// user-added rows, which keeps Rows.Count equal to the number of data rows. The shortcuts
        /// are Ctrl+S to send, Ctrl+O for settings and Ctrl+E to exit.
        /// </summary>
        private void InitializeComponent()
        {
            this.ToolMenu = new System.Windows.Forms.MenuStrip();
            this.dosyaToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.cikis1ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pelreroCRMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ayarlarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.gonderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dosyaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cikisToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.txtSearch = new System.Windows.Forms.TextBox();
            this.grdResults = new System.Windows.Forms.DataGridView();
            this.btnSearch = new System.Windows.Forms.Button();
            this.btnClearList = new System.Windows.Forms.Button();
            this.btnSend = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.ToolMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdResults)).BeginInit();
            this.SuspendLayout();
            // 
            // ToolMenu
            // 
            this.ToolMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dosyaToolStripMenuItem1,
            this.pelreroCRMToolStripMenuItem});
            this.ToolMenu.Location = new System.Drawing.Point(0, 0);
            this.ToolMenu.Name = "ToolMenu";
            this.ToolMenu.Size = new System.Drawing.Size(487, 24);
            this.ToolMenu.TabIndex = 1;
            this.ToolMenu.Text = "menuStrip1";
            // 
            // dosyaToolStripMenuItem1
            // 
            this.dosyaToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cikis1ToolStripMenuItem});
            this.dosyaToolStripMenuItem1.Name = "dosyaToolStripMenuItem1";
            this.dosyaToolStripMenuItem1.Size = new System.Drawing.Size(49, 20);
            this.dosyaToolStripMenuItem1.Text = "Dosya";
            // 
            // cikis1ToolStripMenuItem
            // 
            this.cikis1ToolStripMenuItem.Name = "cikis1ToolStripMenuItem";
            this.cikis1ToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.E)));
            this.cikis1ToolStripMenuItem.Size = new System.Drawing.Size(144, 22);
            this.cikis1ToolStripMenuItem.Text = "Çıkış";
            this.cikis1ToolStripMenuItem.Click += new System.EventHandler(this.cikis1ToolStripMenuItem_Click);
            // 
            // pelreroCRMToolStripMenuItem
            // 
            this.pelreroCRMToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ayarlarToolStripMenuItem,
            this.gonderToolStripMenuItem});
            this.pelreroCRMToolStripMenuItem.Name = "pelreroCRMToolStripMenuItem";
            this.pelreroCRMToolStripMenuItem.Size = new System.Drawing.Size(67, 20);
            this.pelreroCRMToolStripMenuItem.Text = "CRM";
            // 
            // ayarlarToolStripMenuItem
            // 
            this.ayarlarToolStripMenuItem.Name = "ayarlarToolStripMenuItem";
            this.ayarlarToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.ayarlarToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
            this.ayarlarToolStripMenuItem.Text = "Ayarlar";
            this.ayarlarToolStripMenuItem.Click += new System.EventHandler(this.ayarlarToolStripMenuItem_Click);
            // 
            // gonderToolStripMenuItem
            // 
            this.gonderToolStripMenuItem.Name = "gonderToolStripMenuItem";
            this.gonderToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.gonderToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
            this.gonderToolStripMenuItem.Text = "CRM'e Gönder";
            this.gonderToolStripMenuItem.Click += new System.EventHandler(this.gonderToolStripMenuItem_Click);
            // 
            // dosyaToolStripMenuItem
            // 
            this.dosyaToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cikisToolStripMenuItem});
            this.dosyaToolStripMenuItem.Name = "dosyaToolStripMenuItem";
            this.dosyaToolStripMenuItem.Size = new System.Drawing.Size(49, 20);
            this.dosyaToolStripMenuItem.Text = "&Dosya";
            // 
            // cikisToolStripMenuItem
            // 
            this.cikisToolStripMenuItem.Name = "cikisToolStripMenuItem";
            this.cikisToolStripMenuItem.Size = new System.Drawing.Size(106, 22);
            this.cikisToolStripMenuItem.Text = "&Çıkış";
            // 
            // txtSearch
            // 
            this.txtSearch.Location = new System.Drawing.Point(12, 97);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new System.Drawing.Size(232, 20);
            this.txtSearch.TabIndex = 2;
            // 
            // grdResults
            // 
            this.grdResults.AllowUserToAddRows = false;
            this.grdResults.AllowUserToDeleteRows = false;
            this.grdResults.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grdResults.Location = new System.Drawing.Point(12, 126);
            this.grdResults.Name = "grdResults";
            this.grdResults.RowHeadersVisible = false;
            this.grdResults.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.grdResults.Size = new System.Drawing.Size(463, 277);
            this.grdResults.TabIndex = 3;
            // 
            // btnSearch
            // 
            this.btnSearch.Location = new System.Drawing.Point(250, 97);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(75, 23);
            this.btnSearch.TabIndex = 4;
            this.btnSearch.Text = "Ara";
            this.btnSearch.UseVisualStyleBackColor = true;
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // btnClearList
            // 
            this.btnClearList.Location = new System.Drawing.Point(331, 97);
            this.btnClearList.Name = "btnClearList";
            this.btnClearList.Size = new System.Drawing.Size(110, 23);
            this.btnClearList.TabIndex = 5;
            this.btnClearList.Text = "Listeyi Temizle";
            this.btnClearList.UseVisualStyleBackColor = true;
            this.btnClearList.Click += new System.EventHandler(this.btnClearList_Click);
            // 
            // btnSend
            // 
            this.btnSend.Location = new System.Drawing.Point(400, 409);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(75, 23);
            this.btnSend.TabIndex = 6;
            this.btnSend.Text = "Gönder";
            this.btnSend.UseVisualStyleBackColor = true;
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(319, 409);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "İptal";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = global::CrmOutlook2003Addin.Properties.Resources.OutlookSendtoCRMTitle;
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 24);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(487, 68);
            this.panel1.TabIndex = 8;
            // 
            // CRM_SendToCRM
            // 
            this.AcceptButton = this.btnSearch;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(487, 441);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.btnClearList);
            this.Controls.Add(this.btnSearch);
            this.Controls.Add(this.grdResults);
            this.Controls.Add(this.txtSearch);
            this.Controls.Add(this.ToolMenu);
            this.Name = "CRM_SendToCRM";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CRM";
            this.Load += new System.EventHandler(this.CRM_SendToCRM_Load);
            this.ToolMenu.ResumeLayout(false);
            this.ToolMenu.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdResults)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
