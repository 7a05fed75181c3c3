/*
 * Wraps the CRM SOAP client for the add-in. Settings such as the server address, user name,
 * password and sync flag are kept in the registry under the key names below, and the methods read
 * them from there on each call. Login checks the stored credentials with create_session, then logs
 * in and keeps the returned id in the static session field, which every BL instance shares. The
 * set_ and get_ methods send that session, so Login must have succeeded first. ContactByEmail and
 * Search instead send the user name and the MD5 hex digest of the stored password with each call.
 */
using System;
using System.Text;
using Utility.ModifyRegistry;
using CrmOutlook2003Addin.CRM_Service;


namespace CrmOutlook2003Addin
{
    class BL
    {
        /// <summary>
        /// Every registry read, write and delete in this class goes through this wrapper.
        /// </summary>
        private ModifyRegistry myRegistry = new ModifyRegistry();
        private TalvavanCRMSoap _wService = new TalvavanCRMSoap();
        /// <summary>
        /// Static, so all BL instances share them; each successful Login overwrites both.
        /// </summary>
        private static user_auth auth = new user_auth();
        private static set_entry_result entry_result = new set_entry_result();
        /// <summary>
        /// Filled by Login from get_server_version and sent in the auth record.
        /// </summary>
        private static String version;

        #region constants

        /// <summary>
        /// Registry value names; other classes read and write settings through these same names.
        /// </summary>
        public String URL_key = "CRM_URL";
        public String USER_key = "CRM_USER";
        public String PASS_key = "CRM_PASS";
        public String LANG_key = "CRM_LANG";
        public String SNYC_Key = "CRM_SYNC";
        public String DATE_Key = "CRM_DATE_UPDATED";

        #endregion

        #region Registry Methods
        /// <summary>
        /// The old value is deleted before the write, so it is gone even if the write then fails;
        /// the result reports only the write.
        /// </summary>
        public bool RegistryWrite(string KeyName, string Value)
        {
            RegistryDelete(KeyName);
            return myRegistry.Write(KeyName, Value);
        }

        public string RegistryRead(string KeyName)
        {
            return myRegistry.Read(KeyName);
        }

        public bool RegistryDelete(string KeyName)
        {
            return myRegistry.DeleteKey(KeyName);
        }
        #endregion

        #region Login Method
        /// <summary>
        /// Encodes the text as UTF-8 and hashes it with MD5. The 16-byte digest always gives a
        /// 32-character lowercase hex string.
        /// </summary>
        public string HashPassword(string sPASSWORD)
        {
            System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
            byte[] bPASSword = ue.GetBytes(sPASSWORD);
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] hPASSWORD = md5.ComputeHash(bPASSword);
            return HexEncode(hPASSWORD);
        }

        public string HexEncode(byte[] aby)
        {
            // this method converts a binary array into a hex string form

            // this is used in general to obtain a string representation
            // of, for instance, hashed values
            const string HEXVALUES = "0123456789abcdef";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Each byte gives two characters, high nibble first: 0xA7 gives (0xA0 >> 4) = 10,
            // which is 'a', then 0x07, which is '7', so "a7".
            for (int x = 0; x < aby.Length; x++)
            {
                sb.Append(HEXVALUES[(aby[x] & 0xf0) >> 4]);
                sb.Append(HEXVALUES[aby[x] & 0x0f]);
            }

            return sb.ToString();
        }

        #endregion

        #region Web Servis Method

        public TalvavanCRMSoap wService
        {
            get
            {
                // The URL is rebuilt from the registry on every access, so a changed setting
                // applies to the next call. The stored address is joined directly to "soap.asmx",
                // so it must end with a path separator.
                _wService.Url = RegistryRead(URL_key) + "soap.asmx";
                return _wService;

            }
            set
            {
                _wService = value;
            }
        }

        /// <summary>
        /// Tests the given credentials against the given URL on a separate client, without touching
        /// the registry or the shared session. It logs in only when create_session answers
        /// "Success", and the login result is discarded. Any exception or any other answer gives
        /// false.
        /// </summary>
        public bool LoginTest(String UserName, String Password,String URL)
        {
            try
            {
                TalvavanCRMSoap testService = new TalvavanCRMSoap();
                testService.Url = URL + "soap.asmx?wsdl";
                // Local variable, so the static version field is not changed by a test.
                String version = testService.get_server_version();

                try
                {
                    if (testService.create_session(UserName, HashPassword(Password)) == "Success")
                    {
                        user_auth auth = new user_auth();
                        auth.password = HashPassword(Password);
                        auth.user_name =UserName;
                        auth.version = version;
                        testService.login(auth, "Outlook");
                        return true;
                    }

                }
                catch
                {
                    return false;
                }

            }
            catch
            {
                return false;
            }
            return false;
        }

        public Boolean Login()
        {
            try
            {
                // Each access to wService rereads the URL from the registry, so this call and the
                // ones below all use the current setting.
                version = wService.get_server_version();

                String UserName = RegistryRead(USER_key);
                String Password = RegistryRead(PASS_key);
                if (wService.create_session(UserName, HashPassword(Password)) == "Success")
                {

                    auth.password = HashPassword(Password);
                    auth.user_name = UserName;
                    auth.version = version;

                    // The login result is kept so that its id can become the shared session.
                    entry_result = wService.login(auth, "Outlook");
                    // Every later set_/get_ call sends this id.
                    session = entry_result.id; return true;

                }

            }
            catch
            {
                return false;
            }
            return false;

        }

        public bool IsLoged()
        {
            try
            {
                // A null or empty session returns false without a network call. Otherwise the
                // server's seamless_login must answer 1.
                if (session != "" && session != null)
                {

                    if (wService.seamless_login(session) == 1)
                    {
                        return true;
                    }
                    
                    return false;
                    
                }
                return false;
            }
            catch
            {
                return false;
            }
          
        }

        public contact_detail[] ContactByEmail(string Email)
            {
            // Sends the credentials instead of the session, so this works without a prior Login.
            string UserName = RegistryRead(USER_key);
            string Password = HashPassword(RegistryRead(PASS_key));
               return wService.contact_by_email(UserName, Password, Email);

            }

        public contact_detail[] Search(string name)
        {
            string UserName = RegistryRead(USER_key);
            string Password = HashPassword(RegistryRead(PASS_key));
            return wService.search(UserName, Password, name);
        }

        /// <summary>
        /// Static and public: set by Login and read by every session-based call in any BL instance.
        /// </summary>
        public static string session;

        public set_entry_result set_entry(string module_name, name_value[] name_value_list)
            {
                return wService.set_entry(session, module_name, name_value_list);
            }

        public set_relationship_list_result set_relationships(set_relationship_value[] set_relationship_list)
            {
                return wService.set_relationships(session, set_relationship_list);
            }

        public set_entry_result set_note_attachment(note_attachment note_attachment)
            {
                return wService.set_note_attachment(session, note_attachment);
            }

        public get_entry_list_result get_entry_list(string module_name, string query, string order_by, int offset, string[] select_fields, int max_results, int deleted)
            {
                // The paging and filter arguments (offset, max_results, deleted) are passed to the
                // service unchanged.
                return wService.get_entry_list(session, module_name, query, order_by, offset, select_fields, max_results, deleted);
            }

        public get_relationships_result get_relationships(string module_name, string related_module, string related_module_query, int deleted)
            {

                // Each call makes an extra get_user_id round trip to get the current user's id for
                // the session.
                return wService.get_relationships(session, module_name, wService.get_user_id(session), related_module, related_module_query, deleted);
            }

        public get_entry_result get_entries(string module_name, string[] ids, string[] select_fields)
            {
                return wService.get_entries(session, module_name, ids, select_fields);
            }
        #endregion
    }
}
