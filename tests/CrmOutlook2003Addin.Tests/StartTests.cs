/*
 * Checks what the add-in builds when Outlook starts it, plus the settings and about forms. The
 * first test follows the send command's enabled state as the selection moves between a mail, a
 * task and nothing. It then loads the add-in a second time to check that its toolbar and menu are
 * not duplicated. The other tests fill the settings form, where a failed connection must keep the
 * form open and save nothing, and open the about box.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Core = Microsoft.Office.Core;

namespace CrmOutlook2003Addin.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Reads the captions of a command bar's controls in their order.
        /// </summary>
        private static string[] Captions(Core.CommandBarControls controls)
        {
            return controls.Cast<Core.CommandBarControl>().Select(c => c.Caption).ToArray();
        }

        [Fact]
        public void Start_BuildsToolbarAndMenu_SendFollowsTheSelection()
        {
            Harness.Run(h =>
            {
                h.Serve("");
                // One mail and one task item, so index 1 selects the mail and index 2 the task.
                h.Open(Harness.Mail("m1", "ali@firma.example", "Teklif", "veli@firma.example") + "<TaskItem><Subject>Görev isteği</Subject></TaskItem>");
                Assert.True(h.Bar("CRM Toolbar").Visible);
                // The toolbar holds four commands, and the CRM menu adds Hakkında as a fifth.
                Assert.Equal(new[] { "CRM'e Gönder", "Kişileri senkronize et", "Takvimi senkronize et", "Ayarlar" }, Captions(h.Bar("CRM Toolbar").Controls));
                Assert.Equal(new[] { "CRM'e Gönder", "Kişileri senkronize et", "Takvimi senkronize et", "Ayarlar", "Hakkında" }, Captions(h.CrmMenu.Controls));
                // Send stays disabled until a mail is selected, and the timer stays off because
                // Serve is called without the sync flag.
                Assert.False(h.Bar("CRM Toolbar").Controls["CRM'e Gönder"].Enabled);
                Assert.False(h.CrmMenu.Controls["CRM'e Gönder"].Enabled);
                Assert.False(h.SyncTimer.Enabled);

                // Selecting the same mail twice must still leave exactly one send entry in the
                // context menu.
                h.SelectMail(1);
                h.SelectMail(1);
                Assert.True(h.Bar("CRM Toolbar").Controls["CRM'e Gönder"].Enabled);
                Assert.True(h.CrmMenu.Controls["CRM'e Gönder"].Enabled);
                Assert.Equal(new[] { "CRM'e Gönder" }, Captions(h.Bar("Context Menu").Controls));

                h.SelectMail(2); // not a mail
                Assert.False(h.Bar("CRM Toolbar").Controls["CRM'e Gönder"].Enabled);
                Assert.False(h.CrmMenu.Controls["CRM'e Gönder"].Enabled);

                // A selection of nothing disables send again.
                h.Outlook.ActiveExplorer().Select();
                Assert.False(h.Bar("CRM Toolbar").Controls["CRM'e Gönder"].Enabled);

                // a second start removes the bars of the first
                OutlookStandIn.Host.LoadAddIn(h.Outlook, typeof(Utility.ModifyRegistry.ModifyRegistry).Assembly.Location);
                // Single fails on zero or on duplicates, so exactly one toolbar and one CRM menu
                // entry must remain.
                Assert.Single(h.Outlook.ActiveExplorer().CommandBars.Cast<Core.CommandBar>(), b => b.Name == "CRM Toolbar");
                Assert.Single(h.Bar("Menu Bar").Controls.Cast<Core.CommandBarControl>(), c => c.Caption == "CRM");
            });
        }

        [Fact]
        public void Settings_RefuseAWrongPasswordAndSaveAGoodOne()
        {
            Harness.Run(h =>
            {
                h.Serve("");
                // Blank settings are written first, so the failed save below can be seen to leave
                // CRM_URL empty.
                Harness.Settings("", "", "", "", "0");
                h.Open();
                h.Click("Ayarlar");
                Form form = Harness.Form("CRM_Settings");
                Harness.Control<TextBox>(form, "txtURL").Text = h.Url;
                Harness.Control<TextBox>(form, "txtUser").Text = "ayse";
                Harness.Control<TextBox>(form, "txtPass").Text = "yanlis";
                Harness.Control<ComboBox>(form, "cmbLang").SelectedItem = "EN";
                Harness.Control<CheckBox>(form, "chkSync").Checked = true;
                Harness.Control<Button>(form, "btnSave").PerformClick();
                // A wrong password keeps the form open and saves nothing.
                Assert.Contains(h.Messages, m => m.StartsWith("CRM ile bağlantı kurulamadı"));
                Assert.False(form.IsDisposed);
                Assert.Equal("", Harness.Registry.Read("CRM_URL"));

                Harness.Control<TextBox>(form, "txtPass").Text = Harness.Password;
                Harness.Control<Button>(form, "btnSave").PerformClick();
                Assert.True(form.IsDisposed);
                // A good password closes the form and stores all five values; the ticked sync box
                // is stored as 1.
                Assert.Equal(new[] { h.Url, "ayse", Harness.Password, "EN", "1" },
                    new[] { "CRM_URL", "CRM_USER", "CRM_PASS", "CRM_LANG", "CRM_SYNC" }.Select(Harness.Registry.Read));
            });
        }

        [Fact]
        public void About_ShowsTheNameAndVersion()
        {
            Harness.Run(h =>
            {
                h.Serve("");
                h.Open();
                // The about entry exists only on the CRM menu, not on the toolbar.
                h.CrmMenu.Controls["Hakkında"].Execute();
                Form form = Harness.Form("CRM_About");
                Assert.Equal("CRM Outlook 2003 Eklentisi", Harness.Control<Label>(form, "lblProduct").Text);
                Assert.Equal("Sürüm 1.0.0.0", Harness.Control<Label>(form, "lblVersion").Text);
                // OK closes and disposes the about form.
                Harness.Control<Button>(form, "btnOK").PerformClick();
                Assert.True(form.IsDisposed);
            });
        }
    }
}
