/*
 * Copies CRM calls, meetings and tasks that start between 14 days ago and two months ahead into
 * the user's default Outlook calendar and task folders. Sync logs in if needed and asks GetIds
 * which record ids have no current Outlook copy. It fetches those records and copies each one's
 * fields by position into the shared instance fields. Then it calls save_appointments or
 * save_tasks, which read those fields to build a new item. GetIds finds an existing item by its
 * APPID user property and deletes it when its stored DateModified differs from the server's, so a
 * changed record is replaced rather than edited. A last GetIds pass per module, with the deleted
 * flag set, runs only for that side effect.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using HtmlAgilityPack;
using Outlook = Microsoft.Office.Interop.Outlook;
using CrmOutlook2003Addin.CRM_Service;


namespace CrmOutlook2003Addin
{
    /// <summary>
    /// Holds one record at a time in its private fields, so each save call must come after the
    /// assignments for that record.
    /// </summary>
    class sync_Calendar
    {

        

        /// <summary>
        /// Note text for the item being built: each save method resets it, may add the relation
        /// line, then adds the description.
        /// </summary>
        private string body;
        
        /// <summary>
        /// Staging fields for the current record, filled by Sync just before each save call.
        /// _direction is assigned only for calls and _location only for meetings, which matches
        /// where save_appointments reads them. Tasks set _should_remind to "1" instead of reading
        /// it.
        /// </summary>
        private string _appid;
        private string _date_modified;
        private string _parent_id;
        private string _parent_name;
        private string _direction;
        private string _status;
        private string _subject;
        private string _date_start;
        private string _date_end;
        private string _should_remind;
        private string _reminder_time;
        private string _description;
        private string _location;

        /// <summary>
        /// Must be assigned before Sync, since every folder lookup goes through its Session. If it
        /// is null, Sync stops in its outer catch after login and nothing is copied.
        /// </summary>
        private Outlook.Application _Outlook_App = null;

        public Outlook.Application Outlook_App
        {
            get { return _Outlook_App; }
            set { _Outlook_App = value; }

        }

        /// <summary>
        /// Every server call in this class (login check, login, get_entries, get_relationships)
        /// goes through this one instance.
        /// </summary>
        BL bal = new BL();

        public void Sync()
        {
           
            try
            {
                // Login is tried only when not already logged in, and a failed login ends the sync
                // before any Outlook folder is opened.
                if (!bal.IsLoged())
                {
                    if (!bal.Login())
                    {
                        return;
                    }

                }

                Outlook.MAPIFolder fldCalendar = Outlook_App.Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar);
                Outlook.MAPIFolder tasks = Outlook_App.Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderTasks);

                // GetIds has already deleted stale Outlook copies for the ids it returns, so each
                // entry below is saved as a fresh item.
                string[] Ids = (string[]) GetIds(0, "Users", "Calls").ToArray(typeof(string));
                string[] selectfieldCalls = new string[1];
                selectfieldCalls[0] = "DELETED";
                get_entry_result gnres = bal.get_entries("Calls", Ids, selectfieldCalls);
                if (gnres != null)
                    
                {

                    for (int j = 0; j < gnres.entry_list.Length; j++)
                    {
                        try
                        {
                            // Fields are read by fixed position, and the positions differ per
                            // module: start is index 4 here, 5 for meetings and 7 for tasks. An
                            // index past the end or a null value throws, and the empty catch skips
                            // only this record.
                            _appid = gnres.entry_list[j].name_value_list[0].value.ToString();
                            _date_modified = gnres.entry_list[j].name_value_list[15].value.ToString();
                            _parent_id = gnres.entry_list[j].name_value_list[11].value.ToString();
                            _parent_name = gnres.entry_list[j].name_value_list[12].value.ToString();
                            _direction = gnres.entry_list[j].name_value_list[8].value.ToString(); //arama yönü
                            _status = gnres.entry_list[j].name_value_list[7].value.ToString();
                            _subject = gnres.entry_list[j].name_value_list[1].value.ToString();
                            _date_start = gnres.entry_list[j].name_value_list[4].value.ToString();
                            _should_remind = gnres.entry_list[j].name_value_list[25].value.ToString();
                            _date_end = gnres.entry_list[j].name_value_list[5].value.ToString();
                            _reminder_time = gnres.entry_list[j].name_value_list[10].value.ToString(); // hatırlatma zamanı
                            _description = gnres.entry_list[j].name_value_list[16].value.ToString();

                            // save_appointments reads the fields just assigned, so the assignments
                            // must come first.
                            save_appointments(fldCalendar, "Calls");
                            
                        }
                        catch
                        {

                        }
                    }
                }

                string[] Idsmeeting = (string[])GetIds(0, "Users", "Meetings").ToArray(typeof(string));
                gnres = bal.get_entries("Meetings", Idsmeeting, selectfieldCalls);
                if (gnres != null)
                {

                    for (int j = 0; j < gnres.entry_list.Length; j++)
                    {
                        try
                        {
                            _appid = gnres.entry_list[j].name_value_list[0].value.ToString();
                            _date_modified = gnres.entry_list[j].name_value_list[15].value.ToString();
                            _parent_id = gnres.entry_list[j].name_value_list[11].value.ToString();
                            _parent_name = gnres.entry_list[j].name_value_list[12].value.ToString();
                            // Meetings read status from index 8, where calls read direction, and
                            // they set no _direction.
                            _status = gnres.entry_list[j].name_value_list[8].value.ToString();
                            _subject = gnres.entry_list[j].name_value_list[1].value.ToString();
                            _date_start = gnres.entry_list[j].name_value_list[5].value.ToString();
                            _should_remind = gnres.entry_list[j].name_value_list[25].value.ToString();
                            _date_end = gnres.entry_list[j].name_value_list[6].value.ToString();
                            _reminder_time = gnres.entry_list[j].name_value_list[10].value.ToString(); // hatırlatma zamanı
                            _description = gnres.entry_list[j].name_value_list[16].value.ToString();
                            _location = gnres.entry_list[j].name_value_list[2].value.ToString();

                            save_appointments(fldCalendar,"Meetings");
                        }
                        catch
                        {

                        }
                    }
                }


                string[] IdsTask = (string[])GetIds(0, "Users", "Tasks").ToArray(typeof(string));
                gnres = bal.get_entries("Tasks", IdsTask, selectfieldCalls);
                if (gnres != null)
                {

                    for (int j = 0; j < gnres.entry_list.Length; j++)
                    {
                        try
                        {
                            _appid = gnres.entry_list[j].name_value_list[0].value.ToString();
                            _date_modified = gnres.entry_list[j].name_value_list[21].value.ToString();
                            _parent_id = gnres.entry_list[j].name_value_list[10].value.ToString();
                            _parent_name = gnres.entry_list[j].name_value_list[14].value.ToString();
                            _status = gnres.entry_list[j].name_value_list[2].value.ToString();
                            _subject = gnres.entry_list[j].name_value_list[1].value.ToString();
                            _date_start = gnres.entry_list[j].name_value_list[7].value.ToString();
                            // Tasks take no reminder setting from the server; save_tasks decides
                            // the reminder from status instead.
                            _should_remind = "1";
                            _description = gnres.entry_list[j].name_value_list[22].value.ToString();
                            save_tasks(tasks,"Tasks");
                        }
                        catch
                        {
                        }
                    }

                }

               
                // The return values are dropped. These calls run for GetIds' side effect of
                // deleting Outlook items whose DateModified no longer matches, with 1 passed as
                // the deleted flag to get_relationships.
                GetIds(1, "Users", "Calls");
                GetIds(1, "Users", "Meetings");
                GetIds(1, "Users", "Tasks");
            }
            catch
            {

            }

        }

       
        /// <summary>
        /// Builds and saves a new Outlook task from the staging fields without looking for an
        /// existing one, so it relies on GetIds having removed any stale copy.
        /// </summary>
        public void save_tasks(Outlook.MAPIFolder fldTasks, string module)
        {
            body = "";
            Outlook.MAPIFolder cnt = Outlook_App.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
            Outlook.TaskItem task = (Outlook.TaskItem)fldTasks.Items.Add(Outlook.OlItemType.olTaskItem);
            Outlook.OlUserPropertyType oUserPropertyType = Outlook.OlUserPropertyType.olText;
            // GetIds later matches items on APPID and compares DateModified; CRMSync marks the
            // item with a fixed value.
            task.ItemProperties.Add("APPID", oUserPropertyType, Type.Missing, Type.Missing);
            task.ItemProperties.Add("DateModified", oUserPropertyType, Type.Missing, Type.Missing);
            task.ItemProperties.Add("CRMSync", oUserPropertyType, Type.Missing, Type.Missing);
            task.ItemProperties["APPID"].Value = _appid;
            task.ItemProperties["DateModified"].Value = _date_modified;
            task.ItemProperties["CRMSync"].Value = "Evet";
            try
            {
                // Looks for a contact whose ContactID property equals _parent_id. If none is
                // found, or the lookup throws, the parent name goes into the body instead of a
                // recipient.
                Outlook.ContactItem relatedContact = (Outlook.ContactItem)cnt.Items.Find(string.Format("[ContactID]='{0}'", _parent_id));

                if (relatedContact != null)
                {
                    task.Recipients.Add(relatedContact.FullName.ToString());
                }
                else
                {
                    body = "İlişki: " + _parent_name + "\r\n \r\n";
                }
            }
            catch
            {
                body = "İlişki: " + _parent_name + "\r\n \r\n";
            }



            // Status strings not listed in the switch keep this not-started default.
            Outlook.OlTaskStatus olstat = Outlook.OlTaskStatus.olTaskNotStarted;

            switch (_status)
            {
                case "In Progress":
                    olstat = Outlook.OlTaskStatus.olTaskInProgress;
                    break;
                case "Completed":
                    olstat = Outlook.OlTaskStatus.olTaskComplete;
                    break;
                case "Not Started":
                    olstat = Outlook.OlTaskStatus.olTaskNotStarted;
                    break;
                case "Pending Input":
                    olstat = Outlook.OlTaskStatus.olTaskWaiting;
                    break;
                case "Deferred":
                    olstat = Outlook.OlTaskStatus.olTaskDeferred;
                    break;

            }

            task.Subject = _subject + "-" + _parent_name;
            // Convert.ToDateTime parses with the current culture and throws on an empty or
            // unparsable string. That happens before Save, so the task is not saved and Sync skips
            // the record.
            task.StartDate = Convert.ToDateTime(_date_start);
            task.Status = olstat;
            if(_status == "Not Started")
            {
                task.ReminderSet = true;
                task.ReminderPlaySound = true;
                // Example: a start of 09:00 gives a reminder at 12:00. Unlike appointments,
                // StartDate itself is not shifted.
                task.ReminderTime = Convert.ToDateTime(_date_start).AddHours(3);
            }
            else
            {
                task.ReminderSet = false;
            }
            body = body + "Açıklama: " + _description;
            task.Body = body;
            task.Categories = "CRM";
            task.Save();
            
            if(_status == "Not Started")
            {
                // Display opens the saved task in a window, so every not-started task fetched in a
                // run opens one.
                task.Display(Type.Missing);
            }
       }


        /// <summary>
        /// Builds and saves a new calendar item for a call or a meeting from the staging fields.
        /// module decides the location and the wording of the status line.
        /// </summary>
        public void save_appointments(Outlook.MAPIFolder fldCalendar, string module)
        {
            body = "";
            
            Outlook.MAPIFolder cnt = Outlook_App.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
            Outlook.AppointmentItem appointment =(Outlook.AppointmentItem)fldCalendar.Items.Add(Outlook.OlItemType.olAppointmentItem);
            Outlook.OlUserPropertyType oUserPropertyType = Outlook.OlUserPropertyType.olText;
            appointment.ItemProperties.Add("APPID", oUserPropertyType, Type.Missing, Type.Missing);
            appointment.ItemProperties.Add("DateModified", oUserPropertyType, Type.Missing, Type.Missing);
            appointment.ItemProperties.Add("CRMSync", oUserPropertyType, Type.Missing, Type.Missing);
            appointment.ItemProperties["APPID"].Value = _appid;
            appointment.ItemProperties["DateModified"].Value = _date_modified;
            appointment.ItemProperties["CRMSync"].Value = "Evet";
            
            try
            {
                Outlook.ContactItem relatedContact = (Outlook.ContactItem)cnt.Items.Find(string.Format("[ContactID]='{0}'", _parent_id));
               
                if (relatedContact != null)
                {
                    appointment.Recipients.Add(relatedContact.FullName.ToString());
                }
                else
                {
                    body = "İlişki: " + _parent_name + "\r\n \r\n";
                }
            }
            catch
            {
                body = "İlişki: " + _parent_name + "\r\n \r\n";
            }

            string strInOut;
            // Calls get a direction word and a fixed location text. Any direction other than
            // "Outbound", including an empty one, counts as incoming. Meetings use the server
            // location.
            if (module == "Calls")
            {
                if (_direction == "Outbound")
                {
                    strInOut = "Giden ";
                    appointment.Location = "Giden Telefon Araması";
                }
                else
                {
                    strInOut = "Gelen ";
                    appointment.Location = "Gelen Telefon Araması";
                }
            }
            else
            {
                strInOut = "";
                appointment.Location = _location;
            }

            
            // Statuses other than these three add nothing, leaving only the direction word or an
            // empty string.
            switch (_status)
            {
                case "Held":
                    strInOut += "Yapıldı.";
                    break;
                case "Not Held":
                    strInOut += "Yapılamadı.";
                    break;
                case "Planned":
                    strInOut += "Planlandı.";
                    break;
            }

            // Example: an outbound call with status Held gives the line "Telefon araması Giden
            // Yapıldı.". A module other than Calls or Meetings gets no status line.
            if (module == "Calls")
            {
                body = body + "Telefon araması " + strInOut + "\r\n \r\n";
            }
            else  if (module == "Meetings")
            {
                body = body + "Toplantı " + strInOut + "\r\n \r\n";
            }
            appointment.Subject = _subject;
            appointment.MeetingStatus = Outlook.OlMeetingStatus.olMeeting;
            // Both times are shifted three hours after parsing, so a start of 09:00 becomes 12:00.
            appointment.Start = Convert.ToDateTime(_date_start).AddHours(3);
            appointment.End = Convert.ToDateTime(_date_end).AddHours(3);
            if(_status == "Planned")
            {
                appointment.ReminderSet = true;
                appointment.ReminderPlaySound = true;
                // The server value is divided by 60 with integer division, so 900 gives 15 minutes
                // and 90 gives 1. A non-numeric value throws before Save.
                appointment.ReminderMinutesBeforeStart = Convert.ToInt32(_reminder_time) / 60;
            }
            else
            {
                appointment.ReminderSet = false;
            }
            body = body + "Açıklama: " + _description;
            appointment.Body = body;
            appointment.Categories = "CRM";
            appointment.Save();
        }


        /// <summary>
        /// Returns the ids of records related to ModuleName in RelatedModuleName that need to be
        /// written again, and deletes any outdated Outlook copies it finds along the way.
        /// </summary>
        public ArrayList GetIds(int deleted, string ModuleName, string RelatedModuleName)
        {

            ArrayList Ids = new ArrayList();
            try
            {
                Outlook.MAPIFolder fldCalendar = Outlook_App.Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar);
                Outlook.MAPIFolder tasks = Outlook_App.Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderTasks);
                // The window runs from 14 days back to two months ahead of the current local time,
                // and only records starting inside it are considered.
                DateTime start = DateTime.Now.AddDays(-14);
                DateTime end = DateTime.Now.AddMonths(2);
                // Invariant culture keeps the digits and separators fixed whatever the user's
                // locale, and both bounds are strict.
                string aramaKriteri = "DATE_START > '" + start.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "' AND DATE_START < '" + end.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "'";

                get_relationships_result gr = bal.get_relationships(ModuleName, RelatedModuleName, aramaKriteri, deleted);

                // If get_relationships returns null, gr.ids throws and the outer catch returns an
                // empty list.
                for (int j = 0; j < gr.ids.Length; j++)
                {
                    bool needsSync = false;

                    try
                    {
                        if (RelatedModuleName == "Tasks")
                        {
                            Outlook.TaskItem task = (Outlook.TaskItem)tasks.Items.Find(string.Format("[APPID]='{0}'", gr.ids[j].id.ToString()));
                            if (task != null)
                            {
                                // If the item has no DateModified property, Find returns null and
                                // reading Value throws. The catch below then treats the record as
                                // needing sync.
                                string _DateModified = task.UserProperties.Find("DateModified", true).Value.ToString();
                                if (_DateModified != gr.ids[j].date_modified.ToString())
                                {
                                    // The outdated copy is removed here so that Sync can add a
                                    // fresh one. An item whose DateModified matches is kept, and
                                    // its id is not returned.
                                    task.Delete();
                                    needsSync = true;
                                }
                            }
                            else
                            {
                                needsSync = true;
                            }
                        }
                        else
                        {
                            Outlook.AppointmentItem appointment = (Outlook.AppointmentItem)fldCalendar.Items.Find(string.Format("[APPID]='{0}'", gr.ids[j].id.ToString()));
                            if (appointment != null)
                            {
                                string _DateModified = appointment.UserProperties.Find("DateModified", true).Value.ToString();
                                if (_DateModified != gr.ids[j].date_modified.ToString())
                                {
                                    appointment.Delete();
                                    needsSync = true;
                                }
                            }
                            else
                            {
                                needsSync = true;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure while matching, such as a cast or a missing property, sends
                        // the id back for saving.
                        needsSync = true;
                    }
                    if (needsSync == true)
                    {
                        Ids.Add(gr.ids[j].id.ToString());
                    }
                 }
            }
            catch
            {
            }

            // Ids are added in server order, and each one appears once per listed relationship.
            return Ids;
          
        }

    }
}
