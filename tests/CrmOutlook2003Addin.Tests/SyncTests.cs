/*
 * Checks that contacts and calendar entries are brought from the CRM into Outlook's stores,
 * triggered from the toolbar commands or from the sync timer. The helpers build CRM records
 * relative to today: Day gives a sortable timestamp, Call and Task fill one call or task with
 * fixed details, and Item picks the single stored item carrying a given user property. Most tests
 * sync once, change or delete records on the server, and sync again. They then check that changes
 * arrive, deletions are removed and untouched items keep their EntryID. Separate tests cover a
 * failed login, the date window and the timer's once-a-day contact sync.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace CrmOutlook2003Addin.Tests
{
    public class SyncTests
    {
        /// <summary>
        /// Adds days and hours to today and formats with the sortable pattern; Day(1) is tomorrow
        /// at 09:00:00 and Day(1, 10) is tomorrow at 10:00:00.
        /// </summary>
        private static string Day(int days, int hour = 9)
        {
            return DateTime.Today.AddDays(days).AddHours(hour).ToString("s");
        }

        /// <summary>
        /// Builds a one-hour call from 09:00 to 10:00 on the given day, with reminder_time 900
        /// seconds and should_remind set to 1.
        /// </summary>
        private static string Call(string id, string name, int day, string status = "Planned", string direction = "Outbound")
        {
            return Harness.Record("Calls", id, "name", name, "date_start", Day(day), "date_end", Day(day, 10), "status", status, "direction", direction,
                "reminder_time", "900", "parent_name", "Firma AŞ", "description", "Fiyat", "should_remind", "1");
        }

        /// <summary>
        /// Builds a task starting at 09:00 on the given day, in progress unless another status is
        /// given.
        /// </summary>
        private static string Task(string id, string name, int day, string status = "In Progress")
        {
            return Harness.Record("Tasks", id, "name", name, "status", status, "date_start", Day(day), "parent_name", "Firma AŞ", "description", "Hazırla");
        }

        /// <summary>
        /// Single throws unless exactly one item carries the value, so each lookup also checks for
        /// duplicates.
        /// </summary>
        private static XElement Item(XElement[] items, string property, string id)
        {
            return items.Single(i => Harness.Property(i, property) == id);
        }

        private static void SyncContacts(Harness h)
        {
            h.Click("Kişileri senkronize et");
            Form form = Harness.Form("CRM_SyncContacts");
            Button close = Harness.Control<Button>(form, "btnClose");
            // Waits for the close button to become visible, because the sync is still running when
            // the click returns.
            Harness.WaitFor(() => close.Visible);
            close.PerformClick();
        }

        [Fact]
        public void SyncContacts_BringsNewAndChangedContactsAndRemovesDeletedOnes()
        {
            Harness.Run(h =>
            {
                h.Serve(Harness.Record("Contacts", "c1", "first_name", "Ali", "last_name", "Kaya", "full_name", "Ali Kaya", "title", "Müdür", "phone_mobile", "555 1",
                        "email1", "ali@firma.example", "primary_address_street", "Cadde 1", "primary_address_city", "İstanbul", "primary_address_state", "TR", "account_name", "Firma AŞ") +
                    Harness.Record("Contacts", "c2", "first_name", "Veli", "full_name", "Veli Demir") +
                    Harness.Record("Contacts", "c3", "first_name", "Can", "full_name", "Can Er"));
                h.Open();
                SyncContacts(h);
                XElement ali = Item(h.Stored("Contacts"), "ContactID", "c1");
                // BusinessAddress joins street, city and state with spaces, and each synced
                // contact gets the CRM category.
                Assert.Equal(new[] { "Ali Kaya", "Ali", "Kaya", "Müdür", "555 1", "ali@firma.example", "Cadde 1 İstanbul TR", "Firma AŞ", "CRM" },
                    new[] { "FullName", "FirstName", "LastName", "Title", "MobileTelephoneNumber", "Email1Address", "BusinessAddress", "CompanyName", "Categories" }.Select(f => (string)ali.Element(f)));
                // The CRMSync and DateModified user properties are written beside the standard
                // fields.
                Assert.Equal(new[] { "Evet", "2026-01-01 00:00:00" }, new[] { "CRMSync", "DateModified" }.Select(p => Harness.Property(ali, p)));
                // Keeps the EntryID of a contact that is not changed, to show that the second sync
                // leaves it in place.
                string can = (string)Item(h.Stored("Contacts"), "ContactID", "c3").Element("EntryID");

                h.Change("Contacts", "c1", "title", "Genel Müdür");
                h.Change("Contacts", "c2", "deleted", "1");
                SyncContacts(h);
                XElement[] contacts = h.Stored("Contacts");
                // The deleted contact c2 is removed from Outlook, while c1 and c3 remain.
                Assert.Equal(new[] { "c1", "c3" }, contacts.Select(c => Harness.Property(c, "ContactID")).OrderBy(c => c));
                Assert.Equal("Genel Müdür", (string)Item(contacts, "ContactID", "c1").Element("Title"));
                // c3 was not changed on the server, so it keeps its EntryID instead of being
                // recreated.
                Assert.Equal(can, (string)Item(contacts, "ContactID", "c3").Element("EntryID"));
            });
        }

        [Fact]
        public void SyncContacts_WhenTheLoginFails_OpensTheSettingsOnTheOutlookThread()
        {
            Harness.Run(h =>
            {
                h.Serve(Harness.Record("Contacts", "c1", "first_name", "Ali", "full_name", "Ali Kaya"));
                Harness.Registry.Write("CRM_PASS", "yanlis");
                h.Open();
                h.Click("Kişileri senkronize et");
                // The sync form closes itself when the login fails.
                Harness.WaitFor(() => Harness.Form("CRM_SyncContacts") == null);
                Form settings = Harness.Form("CRM_Settings");
                // InvokeRequired being false shows that the settings form belongs to the test's
                // own thread and not to background work.
                Assert.False(settings.InvokeRequired);
                Assert.True(settings.Visible);
                h.WaitUntilCrmIdle();
                // Nothing is stored after the failed login.
                Assert.Empty(h.Stored("Contacts"));
            });
        }

        [Fact]
        public void SyncCalendar_BringsCallsMeetingsAndTasks_ReplacesChangedAndRemovesDeleted()
        {
            Harness.Run(h =>
            {
                // Two calls with opposite direction and status, one meeting without a parent, and
                // two tasks of which one is completed.
                h.Serve(Call("k1", "Teklif araması", 1) + Call("k2", "Destek", 2, "Held", "Inbound") +
                    Harness.Record("Meetings", "t1", "name", "Toplantı", "location", "Ofis", "date_start", Day(3), "date_end", Day(3, 10), "status", "Not Held",
                        "reminder_time", "600", "description", "Görüşme", "should_remind", "0") +
                    Task("g1", "Rapor", 4) + Task("g2", "Fatura", 5, "Completed"));
                h.Open();
                h.Click("Takvimi senkronize et");
                // The calendar is read straight after the click, without waiting.
                XElement[] calendar = h.Stored("Calendar");
                Assert.Equal(new[] { "k1", "k2", "t1" }, calendar.Select(a => Harness.Property(a, "APPID")).OrderBy(a => a));
                XElement call = Item(calendar, "APPID", "k1");
                // The start served at 09:00 is expected at 12:00 and the end at 13:00, three hours
                // later. The 900-second reminder becomes 15 minutes. Body gives the parent, then
                // the call's direction and status, then the description.
                Assert.Equal(new[] { "Teklif araması", "Giden Telefon Araması", Day(1, 12), Day(1, 13), "True", "15", "İlişki: Firma AŞ\n \nTelefon araması Giden Planlandı.\n \nAçıklama: Fiyat" },
                    new[] { "Subject", "Location", "Start", "End", "ReminderSet", "ReminderMinutesBeforeStart", "Body" }.Select(f => (string)call.Element(f)));
                Assert.Equal("Gelen Telefon Araması", (string)Item(calendar, "APPID", "k2").Element("Location"));
                // With no parent_name, the meeting's Body keeps an empty relation line, and its
                // location is taken as served.
                Assert.Equal(new[] { "Ofis", "İlişki: \n \nToplantı Yapılamadı.\n \nAçıklama: Görüşme" },
                    new[] { "Location", "Body" }.Select(f => (string)Item(calendar, "APPID", "t1").Element(f)));
                XElement task = Item(h.Stored("Tasks"), "APPID", "g1");
                // The task subject joins name and parent with a hyphen; in progress maps to status
                // 1 and completed to 2.
                Assert.Equal(new[] { "Rapor-Firma AŞ", Day(4), "1" }, new[] { "Subject", "StartDate", "Status" }.Select(f => (string)task.Element(f)));
                Assert.Equal("2", (string)Item(h.Stored("Tasks"), "APPID", "g2").Element("Status"));
                // Kept to show that an unchanged meeting is not recreated.
                string meeting = (string)Item(calendar, "APPID", "t1").Element("EntryID");

                h.Change("Calls", "k1", "name", "Yeni teklif araması");
                h.Change("Tasks", "g2", "deleted", "1");
                h.Click("Takvimi senkronize et");
                calendar = h.Stored("Calendar");
                Assert.Equal(new[] { "k1", "k2", "t1" }, calendar.Select(a => Harness.Property(a, "APPID")).OrderBy(a => a));
                // The changed call now has the new subject, and k1 still appears only once.
                Assert.Equal("Yeni teklif araması", (string)Item(calendar, "APPID", "k1").Element("Subject"));
                Assert.Equal(meeting, (string)Item(calendar, "APPID", "t1").Element("EntryID"));
                // The deleted task is removed, and g1 stays.
                Assert.Equal(new[] { "g1" }, h.Stored("Tasks").Select(t => Harness.Property(t, "APPID")));
            });
        }

        [Fact]
        public void SyncCalendar_BringsOnlyFrom14DaysBackTo2MonthsAhead()
        {
            Harness.Run(h =>
            {
                // Taking today as day 0: days -15 and -20 fall before the 14-day window and day 70
                // after two months, while -13 and 50 fall inside.
                h.Serve(Call("k-old", "Eski", -15) + Call("k-in", "Yakın", -13) + Call("k-far", "Uzak", 70) + Task("g-old", "Eski", -20) + Task("g-in", "Yakın", 50));
                h.Open();
                System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("tr-TR"); // a Turkish user's dates
                try
                {
                    h.Click("Takvimi senkronize et");
                }
                finally
                {
                    // The culture is restored even if the sync throws, so later code runs under
                    // the original culture.
                    System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                }
                Assert.Equal(new[] { "k-in" }, h.Stored("Calendar").Select(a => Harness.Property(a, "APPID")));
                Assert.Equal(new[] { "g-in" }, h.Stored("Tasks").Select(t => Harness.Property(t, "APPID")));
            });
        }

        [Fact]
        public void AutomaticSync_TimerTickBringsContactsOnceADayAndTheCalendar()
        {
            Harness.Run(h =>
            {
                // Passing sync "1" turns automatic sync on, which enables the timer.
                h.Serve(Harness.Record("Contacts", "c1", "first_name", "Ali", "full_name", "Ali Kaya") + Call("k1", "Teklif araması", 1), sync: "1");
                h.Open();
                Timer timer = h.SyncTimer;
                Assert.True(timer.Enabled);
                // 300000 ms, that is five minutes.
                Assert.Equal(5 * 60 * 1000, timer.Interval);
                // OnTick is protected on the Windows Forms timer, so reflection fires a tick at
                // once instead of waiting for the interval.
                MethodInfo tick = typeof(Timer).GetMethod("OnTick", BindingFlags.NonPublic | BindingFlags.Instance);

                tick.Invoke(timer, new object[] { EventArgs.Empty });
                // The first tick brings the contact and the call and records today's short date in
                // CRM_DATE_UPDATED.
                Harness.WaitFor(() => h.Stored("Contacts").Length == 1 && h.Stored("Calendar").Length == 1 && Harness.Registry.Read("CRM_DATE_UPDATED") == DateTime.Now.ToShortDateString());
                h.WaitUntilCrmIdle();

                h.Change("Contacts", "c1", "full_name", "Ali Kaya Yeni");
                h.Change("Calls", "k1", "name", "Yeni teklif araması");
                tick.Invoke(timer, new object[] { EventArgs.Empty });
                Harness.WaitFor(() => h.Stored("Calendar").Any(a => (string)a.Element("Subject") == "Yeni teklif araması"));
                h.WaitUntilCrmIdle();
                // The second tick updates the calendar but not the contact, since CRM_DATE_UPDATED
                // already holds today's date.
                Assert.Equal("Ali Kaya", (string)h.Stored("Contacts").Single().Element("FullName"));
            });
        }
    }
}
