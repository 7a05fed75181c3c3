/*
 * Drives the send-to-CRM command end to end. Each test serves CRM records, opens a mail and
 * selects it, then triggers the send command by caption or through a menu control. It then works
 * the send form and checks the messages shown and the records written back to the server. Records
 * and Mail are shared fixtures: contacts c1 and c2 and account a1 match addresses on mail m1,
 * while c3 matches none and is only found by search.
 */
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace CrmOutlook2003Addin.Tests
{
    public class SendToCrmTests
    {
        /// <summary>
        /// c1 matches the sender through email1, c2 (through email2) and a1 match recipients, so
        /// the send form lists these three; c3 matches no address on the mail.
        /// </summary>
        private static readonly string Records =
            Harness.Record("Contacts", "c1", "first_name", "Ali", "last_name", "Kaya", "email1", "ali@firma.example", "account_name", "Firma AŞ") +
            Harness.Record("Contacts", "c2", "first_name", "Veli", "last_name", "Demir", "email2", "veli@firma.example") +
            Harness.Record("Accounts", "a1", "name", "Firma AŞ", "email1", "info@firma.example") +
            Harness.Record("Contacts", "c3", "first_name", "Zeynep", "last_name", "Şahin", "email1", "zeynep@baska.example");

        /// <summary>
        /// Mail m1 has one sender, two space-separated recipients and one attachment whose content
        /// is expected back unchanged in the stored note.
        /// </summary>
        private static readonly string Mail = Harness.Mail("m1", "ali@firma.example", "Teklif", "veli@firma.example info@firma.example",
            "<Attachment FileName='teklif.txt'>VGVrbGlmOiAxMDAwIFRM</Attachment>");

        /// <summary>
        /// Joins cells 1 to 3 of each row with spaces and skips cell 0, the tick box. A null cell
        /// adds nothing, so a contact without an account ends in one space and the account row,
        /// with cells 2 and 3 empty, ends in two.
        /// </summary>
        private static string[] Rows(DataGridView grid)
        {
            return grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value + " " + r.Cells[2].Value + " " + r.Cells[3].Value).ToArray();
        }

        [Fact]
        public void Send_PutsTheMailItsRelationsAndItsAttachmentIntoTheCrm()
        {
            Harness.Run(h =>
            {
                h.Serve(Records);
                h.Open(Mail);
                h.SelectMail(1);
                h.Click("CRM'e Gönder");
                Form form = Harness.Form("CRM_SendToCRM");
                DataGridView grid = Harness.Control<DataGridView>(form, "grdResults");
                // Only the three address matches appear, in the order the records were served.
                Assert.Equal(new[] { "Kişiler Ali Kaya Firma AŞ", "Kişiler Veli Demir ", "Hesaplar Firma AŞ  " }, Rows(grid));

                Harness.Control<TextBox>(form, "txtSearch").Text = "zeynep";
                Harness.Control<Button>(form, "btnSearch").PerformClick();
                // The search result is appended as a fourth row rather than replacing the matches.
                Assert.Equal("Kişiler Zeynep Şahin ", Rows(grid)[3]);

                grid.Rows[0].Cells[0].Value = true;
                grid.Rows[2].Cells[0].Value = true;
                // Ticks the first contact row and the account row; only these two should become
                // relationships.
                Harness.Control<Button>(form, "btnSend").PerformClick();
                Assert.Equal(new[] { "Kayıt CRM'e Başarıyla Gönderildi..." }, h.Messages);
                Assert.True(form.IsDisposed);

                XElement email = h.Records("Emails").Single();
                string id = (string)email.Element("id");
                // The space-separated recipients are stored joined by a semicolon and a space, and
                // the time parts carry no zero padding.
                Assert.Equal(new[] { "Teklif", "ali@firma.example", "veli@firma.example; info@firma.example", "m1", "1.12.2026", "10:5:0", "<b>Merhaba</b>" },
                    new[] { "name", "from_addr", "to_addrs", "message_id", "DATE_START", "TIME_START", "description_html" }.Select(f => (string)email.Element(f)));
                // Relationships are picked by module2_id pointing at the new email and then
                // sorted, so insert order does not matter.
                Assert.Equal(new[] { "Accounts a1", "Contacts c1" }, h.Records("Relationships").Where(r => (string)r.Element("module2_id") == id)
                    .Select(r => r.Element("module1").Value + " " + r.Element("module1_id").Value).OrderBy(r => r));
                XElement note = h.Records("Notes").Single();
                // The attachment becomes a note whose parent is the new email, and its content is
                // the same encoded text the mail carried.
                Assert.Equal(new[] { "teklif.txt", "Emails", id, "VGVrbGlmOiAxMDAwIFRM" },
                    new[] { "filename", "parent_type", "parent_id", "file" }.Select(f => (string)note.Element(f)));
            });
        }

        [Fact]
        public void Send_WithNoRowTicked_SendsNothing()
        {
            Harness.Run(h =>
            {
                h.Serve(Records);
                h.Open(Mail);
                h.SelectMail(1);
                // Executes the CRM menu control directly instead of clicking by caption.
                h.CrmMenu.Controls["CRM'e Gönder"].Execute();
                Form form = Harness.Form("CRM_SendToCRM");
                Harness.Control<Button>(form, "btnClearList").PerformClick();
                Assert.Empty(Harness.Control<DataGridView>(form, "grdResults").Rows);
                Harness.Control<Button>(form, "btnSend").PerformClick();
                Assert.Equal(new[] { "Lütfen ilişkilendirmek istediğiniz kayıt(lar)ı seçiniz" }, h.Messages);
                // The prompt leaves the form open, and no email is written.
                Assert.False(form.IsDisposed);
                Assert.Empty(h.Records("Emails"));
            });
        }

        [Fact]
        public void Send_RefusesAMailAlreadySent()
        {
            Harness.Run(h =>
            {
                // The server already holds an email with the same message_id m1 and deleted set to
                // 0.
                h.Serve(Records + "<Emails><id>e1</id><message_id>m1</message_id><deleted>0</deleted></Emails>");
                h.Open(Mail);
                h.SelectMail(1);
                h.Bar("Context Menu").Controls["CRM'e Gönder"].Execute();
                Assert.StartsWith("Bu maili daha önce crm'e göndermişsiniz.", h.Messages.Single());
                Assert.Null(Harness.Form("CRM_SendToCRM"));
                // The single email is the one served beforehand; no second copy is written.
                Assert.Single(h.Records("Emails"));
            });
        }

        [Fact]
        public void Send_WhenTheLoginFails_OpensTheSettings()
        {
            Harness.Run(h =>
            {
                h.Serve(Records);
                // Overwrites the stored password after serving, so the login made by the send
                // command fails.
                Harness.Registry.Write("CRM_PASS", "yanlis");
                h.Open(Mail);
                h.SelectMail(1);
                h.Click("CRM'e Gönder");
                Assert.NotNull(Harness.Form("CRM_Settings"));
                Assert.Null(Harness.Form("CRM_SendToCRM"));
                Assert.Empty(h.Messages);
            });
        }

        [Fact]
        public void Send_ReportsTheLanguageNotSet()
        {
            Harness.Run(h =>
            {
                // Serves with an empty language setting, so sending a ticked row shows a language
                // error as the first message.
                h.Serve(Records, language: "");
                h.Open(Mail);
                h.SelectMail(1);
                h.Click("CRM'e Gönder");
                Form form = Harness.Form("CRM_SendToCRM");
                Harness.Control<DataGridView>(form, "grdResults").Rows[0].Cells[0].Value = true;
                Harness.Control<Button>(form, "btnSend").PerformClick();
                Assert.StartsWith("Dil Hatası:001", h.Messages.First());
            });
        }
    }
}
