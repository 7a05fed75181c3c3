/*
 * Edits the CRM connection settings (address, user, password, language and automatic sync) that BL
 * keeps under registry keys. Load fills each field from its key. Save first tries a CRM login with
 * the typed address, user and password. Only when that login succeeds does it write all five
 * values and close the dialog; otherwise it shows a Turkish error and stays open. Cancel closes
 * without writing anything.
 */
using System;
using System.Windows.Forms;

namespace CrmOutlook2003Addin
{
    public class CRM_Settings : Form
    {
        BL bal = new BL();

        public CRM_Settings()
        {
            InitializeComponent();
        }

        private void CRM_Settings_Load(object sender, EventArgs e)
        {
            txtURL.Text = bal.RegistryRead(bal.URL_key);
            txtUser.Text = bal.RegistryRead(bal.USER_key);
            txtPass.Text = bal.RegistryRead(bal.PASS_key);
            // SelectedItem ignores a value that is not in the list (TR or EN), and null clears the
            // selection, so any other stored language leaves the box empty.
            cmbLang.SelectedItem = bal.RegistryRead(bal.LANG_key);
            // Only the exact text "1" checks the box; a missing or any other stored value leaves
            // it unchecked. Save writes back "1" or "0" to match.
            chkSync.Checked = bal.RegistryRead(bal.SNYC_Key) == "1";
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            //bilgiler kaydedilmeden once CRM ile baglanti deneniyor
            if (bal.LoginTest(txtUser.Text, txtPass.Text, txtURL.Text))
            {
                bal.RegistryWrite(bal.URL_key, txtURL.Text);
                bal.RegistryWrite(bal.USER_key, txtUser.Text);
                bal.RegistryWrite(bal.PASS_key, txtPass.Text);
                // With the DropDownList style, Text is empty while no item is selected, so an
                // empty language is stored in that case.
                bal.RegistryWrite(bal.LANG_key, cmbLang.Text);
                bal.RegistryWrite(bal.SNYC_Key, chkSync.Checked ? "1" : "0");
                this.Close();
            }
            else
            {
                MessageBox.Show("CRM ile bağlantı kurulamadı. Lütfen CRM adresini, kullanıcı adınızı ve şifrenizi kontrol ediniz.", "DİKKAT", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #region Designer

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblURL;
        private System.Windows.Forms.Label lblUser;
        private System.Windows.Forms.Label lblPass;
        private System.Windows.Forms.Label lblLang;
        private System.Windows.Forms.TextBox txtURL;
        private System.Windows.Forms.TextBox txtUser;
        private System.Windows.Forms.TextBox txtPass;
        private System.Windows.Forms.ComboBox cmbLang;
        private System.Windows.Forms.CheckBox chkSync;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblURL = new System.Windows.Forms.Label();
            this.lblUser = new System.Windows.Forms.Label();
            this.lblPass = new System.Windows.Forms.Label();
            this.lblLang = new System.Windows.Forms.Label();
            this.txtURL = new System.Windows.Forms.TextBox();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.txtPass = new System.Windows.Forms.TextBox();
            this.cmbLang = new System.Windows.Forms.ComboBox();
            this.chkSync = new System.Windows.Forms.CheckBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblURL
            // 
            this.lblURL.AutoSize = true;
            this.lblURL.Location = new System.Drawing.Point(12, 15);
            this.lblURL.Name = "lblURL";
            this.lblURL.Text = "CRM Adresi";
            // 
            // txtURL
            // 
            this.txtURL.Location = new System.Drawing.Point(110, 12);
            this.txtURL.Name = "txtURL";
            this.txtURL.Size = new System.Drawing.Size(250, 20);
            this.txtURL.TabIndex = 1;
            // 
            // lblUser
            // 
            this.lblUser.AutoSize = true;
            this.lblUser.Location = new System.Drawing.Point(12, 41);
            this.lblUser.Name = "lblUser";
            this.lblUser.Text = "Kullanıcı Adı";
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(110, 38);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(150, 20);
            this.txtUser.TabIndex = 2;
            // 
            // lblPass
            // 
            this.lblPass.AutoSize = true;
            this.lblPass.Location = new System.Drawing.Point(12, 67);
            this.lblPass.Name = "lblPass";
            this.lblPass.Text = "Şifre";
            // 
            // txtPass
            // 
            this.txtPass.Location = new System.Drawing.Point(110, 64);
            this.txtPass.Name = "txtPass";
            this.txtPass.PasswordChar = '*';
            this.txtPass.Size = new System.Drawing.Size(150, 20);
            this.txtPass.TabIndex = 3;
            // 
            // lblLang
            // 
            this.lblLang.AutoSize = true;
            this.lblLang.Location = new System.Drawing.Point(12, 93);
            this.lblLang.Name = "lblLang";
            this.lblLang.Text = "Dil";
            // 
            // cmbLang
            // 
            this.cmbLang.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLang.Items.AddRange(new object[] {
            "TR",
            "EN"});
            this.cmbLang.Location = new System.Drawing.Point(110, 90);
            this.cmbLang.Name = "cmbLang";
            this.cmbLang.Size = new System.Drawing.Size(60, 21);
            this.cmbLang.TabIndex = 4;
            // 
            // chkSync
            // 
            this.chkSync.AutoSize = true;
            this.chkSync.Location = new System.Drawing.Point(110, 117);
            this.chkSync.Name = "chkSync";
            this.chkSync.TabIndex = 5;
            this.chkSync.Text = "Otomatik senkronizasyon";
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(204, 148);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 6;
            this.btnSave.Text = "Kaydet";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(285, 148);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "İptal";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // CRM_Settings
            // 
            this.AcceptButton = this.btnSave;
            this.CancelButton = this.btnCancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(372, 183);
            this.Controls.Add(this.lblURL);
            this.Controls.Add(this.txtURL);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.txtUser);
            this.Controls.Add(this.lblPass);
            this.Controls.Add(this.txtPass);
            this.Controls.Add(this.lblLang);
            this.Controls.Add(this.cmbLang);
            this.Controls.Add(this.chkSync);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CRM_Settings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CRM Ayarları";
            this.Load += new System.EventHandler(this.CRM_Settings_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
