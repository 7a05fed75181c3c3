/*
 * Runs the same CRM-to-Outlook contact sync as the progress form, without a UI and at most once
 * per calendar day. Sync logs in if needed and compares today's short date string with the one
 * stored in the registry. Only when they differ does it call SyncContacts and then store today's
 * date. SyncContacts gets the ids to fetch from GetIds(0), creates an Outlook contact for each
 * fetched entry, then calls GetIds(1) for a second relationship list. Errors inside SyncContacts
 * are swallowed, so a failed run still records the date.
 */
using CrmOutlook2003Addin.CRM_Service;
using System;
using System.Linq;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace CrmOutlook2003Addin
{
    class sync_Contacts
    {
        //Property to retrieve Outlook Application instance
        private Outlook.Application _Outlook_App = null;
        /// <summary>
        /// Shared BL instance used for login, registry access and CRM queries.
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
        string LastContact;

        public void Sync()
        {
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
                    return;
                }
            }
            // Both sides are short date strings for the current culture, so a sync runs whenever
            // the stored text differs from today's, including after a change of date format.
            if (bal.RegistryRead(bal.DATE_Key) != DateTime.Now.ToShortDateString())
            {
                // Sync Contacts With CRM's Contacts
                SyncContacts();
                // Write Current Date To Registry As Last Sync Date
                bal.RegistryWrite(bal.DATE_Key, DateTime.Now.ToShortDateString());
            }
        }

        /// <summary>
        /// Same steps as the progress form's Sync, without status or progress output. A failing
        /// entry is skipped silently and the loop goes on.
        /// </summary>
        private void SyncContacts()
        {
            try
            {


                Outlook.MAPIFolder contactsFolder;
                //Get Outlook's Contacts Folder
                contactsFolder = Outlook_App.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);

                //New,Modified and Deleted Contact Ids
                string[] ids = GetIds(0).ToArray(typeof(string)) as string[];
                string[] select_array = new string[1] { "NAME" };
                get_entry_result res = bal.get_entries("Contacts", ids, select_array);

                // Fields are read by fixed position in name_value_list, such as 0 into ContactID
                // and 38 into DateModified. These match the positions the progress form uses, so
                // both write items that GetIds can compare.
                for (int i = 0; i < res.entry_list.Length; i++)
                {
                    try
                    {
                        Outlook.ContactItem contactItem = (Microsoft.Office.Interop.Outlook.ContactItem)contactsFolder.Items.Add(Outlook.OlItemType.olContactItem);

                        Outlook.OlUserPropertyType textType = Outlook.OlUserPropertyType.olText;
                        // These user properties let GetIds find this item again by ContactID and
                        // decide whether it is stale.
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
                    }
                    catch
                    {
                    }
                }

                // The return value is ignored. The call deletes Outlook items whose stored
                // DateModified differs from the second relationship list.
                GetIds(1);

            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Returns the relationship ids that need fetching: those with no Outlook item matching
        /// ContactID, those whose item had a different DateModified (that item is deleted first),
        /// and those whose lookup threw. A failure before or during the loop returns what was
        /// collected so far.
        /// </summary>
        public System.Collections.ArrayList GetIds(int deleted)
        {
            System.Collections.ArrayList ids = new System.Collections.ArrayList();
            try
            {
                Outlook.MAPIFolder contactsFolder;
                contactsFolder = Outlook_App.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                get_relationships_result rres = bal.get_relationships("Users", "Contacts", "", deleted);
                for (int i = 0; i < rres.ids.Length; i++)
                {
                    bool needsSync = false;
                    Outlook.ContactItem contactItem;
                    try
                    {
                        contactItem = contactsFolder.Items.Find(string.Format("[ContactID]='{0}'", rres.ids[i].id.ToString())) as Outlook.ContactItem;
                        if (contactItem != null)
                        {
                            // A missing DateModified property makes this throw. The id is then
                            // treated as needing sync, and the existing item is kept.
                            string DateModified = contactItem.UserProperties.Find("DateModified", true).Value.ToString();
                            if (DateModified != rres.ids[i].date_modified.ToString())
                            {
                                contactItem.Delete();
                                needsSync = true;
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
                        ids.Add(rres.ids[i].id.ToString());
                    }
                }
            }
            catch
            {
            }
            return ids;
        }
    }
}
