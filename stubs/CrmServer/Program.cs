// Stand-in for the CRM server (the SugarCRM-style SOAP service soap.asmx that the add-in's proxy
// TalvavanCRMSoap calls), which can't be had here. `CrmServer.exe --port N --data FILE` answers the
// proxy's SOAP 1.1 calls on 127.0.0.1; its data is a DataSet read from FILE and written back after each change.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace CrmServer
{
    public class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            string data = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = args[i + 1];
            }
            if (port == 0 || data == null)
            {
                Console.Error.WriteLine("Kullanım: CrmServer.exe --port N --data DOSYA");
                return 2;
            }
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("CRM sunucusu http://127.0.0.1:" + port + "/soap.asmx adresinde, veri: " + data);
            Service service = new Service(data);
            while (true)
                service.Answer(listener.GetContext());
        }
    }

    /// <summary>The SOAP calls over the CRM data; one request at a time.</summary>
    public class Service
    {
        public static readonly XNamespace Ns = "http://www.sugarcrm.com/sugarcrm";
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private readonly CrmData data;
        /// <summary>
        /// Sessions live only in this dictionary, so they never expire and are lost when the
        /// process ends; SugarCRM keeps them as server sessions that time out.
        /// </summary>
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();

        public Service(string dataFile) { data = new CrmData(dataFile); }

        public void Answer(HttpListenerContext context)
        {
            XElement body;
            int status = 200;
            try
            {
                if (context.Request.HttpMethod != "POST" || !context.Request.Url.AbsolutePath.EndsWith("soap.asmx", StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException("Yalnızca soap.asmx adresine SOAP POST istekleri yanıtlanır.");
                XElement call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                string method = call.Name.LocalName;
                body = new XElement(Ns + (method + "Response"), new XElement(Ns + (method + "Result"), Call(method, call)));
            }
            catch (Exception ex)
            {
                status = 500;
                body = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message));
            }
            XDocument answer = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", body)));
            byte[] bytes = new UTF8Encoding(false).GetBytes(answer.ToString(SaveOptions.DisableFormatting));
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.KeepAlive = false; // Mono mixes up answers on connections kept alive for two client threads
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private object Call(string method, XElement call)
        {
            Func<string, string> arg = name => (string)call.Element(Ns + name) ?? "";
            switch (method)
            {
                // Always answers a fixed "1.0", whereas SugarCRM's get_server_version reports the
                // version installed on the server.
                case "get_server_version":
                    return "1.0";
                case "create_session":
                    return data.UserId(arg("user_name"), arg("password")) != null ? "Success" : "Failed";
                case "login":
                    {
                        XElement auth = call.Element(Ns + "user_auth");
                        string user = data.UserId((string)auth.Element(Ns + "user_name"), (string)auth.Element(Ns + "password"));
                        string session = "-1";
                        if (user != null)
                            sessions[session = Guid.NewGuid().ToString("N")] = user;
                        return Fields("id", session);
                    }
                case "seamless_login":
                    return sessions.ContainsKey(arg("session")) ? 1 : 0;
                case "get_user_id":
                    return User(arg("session"));
                case "contact_by_email":
                case "search":
                    if (data.UserId(arg("user_name"), arg("password")) == null)
                        throw new InvalidOperationException("Geçersiz kullanıcı adı veya şifre.");
                    return method == "search" ? Details(data.Search(arg("name"))) : Details(data.ByEmail(arg("email_address")));
                case "set_entry":
                    User(arg("session"));
                    return Fields("id", data.SetEntry(arg("module_name"), call.Element(Ns + "name_value_list").Elements().ToDictionary(nv => (string)nv.Element(Ns + "name"), nv => (string)nv.Element(Ns + "value") ?? "")));
                case "set_relationships":
                    {
                        User(arg("session"));
                        int created = 0, failed = 0;
                        foreach (XElement r in call.Element(Ns + "set_relationship_list").Elements())
                        {
                            if (data.Relate((string)r.Element(Ns + "module1"), (string)r.Element(Ns + "module1_id"), (string)r.Element(Ns + "module2"), (string)r.Element(Ns + "module2_id")))
                                created++;
                            else
                                failed++;
                        }
                        return Fields("created", created, "failed", failed);
                    }
                // The note's file text is stored as given in a Notes column; SugarCRM decodes the
                // base64 file and writes it to its upload directory.
                case "set_note_attachment":
                    {
                        User(arg("session"));
                        XElement note = call.Element(Ns + "note");
                        Dictionary<string, string> values = new Dictionary<string, string>();
                        values["id"] = (string)note.Element(Ns + "id");
                        values["filename"] = (string)note.Element(Ns + "filename");
                        values["file"] = (string)note.Element(Ns + "file");
                        return Fields("id", data.SetEntry("Notes", values));
                    }
                case "get_entry_list":
                    {
                        User(arg("session"));
                        // Here query and order_by use DataTable filter-expression and sort syntax,
                        // not the SQL fragments SugarCRM puts into its database query;
                        // select_fields is never read, so every column of the module comes back.
                        DataRow[] rows = data.Select(arg("module_name"), arg("query"), arg("order_by")).Where(r => CrmData.Live(r) != (arg("deleted") == "1")).ToArray();
                        int offset = int.Parse(arg("offset")), max = int.Parse(arg("max_results"));
                        IEnumerable<DataRow> page = rows.Skip(offset);
                        return Fields("result_count", rows.Length, "entry_list", Entries(max > 0 ? page.Take(max) : page));
                    }
                case "get_relationships":
                    {
                        User(arg("session"));
                        return new XElement(Ns + "ids", data.Related(arg("module_name"), arg("module_id"), arg("related_module"), arg("related_module_query"), arg("deleted") == "1")
                            .Select(r => new XElement(Ns + "id_mod", Fields("id", r["id"], "date_modified", CrmData.Text(r["date_modified"]), "deleted", arg("deleted")))));
                    }
                case "get_entries":
                    {
                        User(arg("session"));
                        string module = arg("module_name");
                        return new XElement(Ns + "entry_list", Entries(call.Element(Ns + "ids").Elements().Select(id => data.Find(module, id.Value)).Where(r => r != null)));
                    }
            }
            throw new InvalidOperationException("Bilinmeyen çağrı: " + method);
        }

        private string User(string session)
        {
            string user;
            if (!sessions.TryGetValue(session, out user))
                throw new InvalidOperationException("Oturum açılmamış.");
            return user;
        }

        private static IEnumerable<XElement> Fields(params object[] pairs)
        {
            for (int i = 0; i < pairs.Length; i += 2)
                yield return new XElement(Ns + (string)pairs[i], pairs[i + 1]);
        }

        private static IEnumerable<XElement> Details(IEnumerable<string[]> details)
        {
            return details.Select(d => new XElement(Ns + "contact_detail", Fields("id", d[0], "type", d[1], "name1", d[2], "name2", d[3], "association", d[4], "email_address", d[5])));
        }

        /// <summary>Each record as entry_value with every column of its module in schema order.</summary>
        private static IEnumerable<XElement> Entries(IEnumerable<DataRow> rows)
        {
            return rows.Select(r => new XElement(Ns + "entry_value", Fields("id", r["id"], "module_name", r.Table.TableName),
                new XElement(Ns + "name_value_list", r.Table.Columns.Cast<DataColumn>().Select(c => new XElement(Ns + "name_value", Fields("name", c.ColumnName, "value", CrmData.Text(r[c])))))));
        }
    }

    /// <summary>The CRM's modules and relationships as a DataSet, kept in the data file.</summary>
    public class CrmData
    {
        // The modules' columns in schema order: the add-in reads Contacts, Calls, Meetings and Tasks by position.
        private static readonly string[] Schema =
        {
            "Users id user_name user_hash first_name last_name status date_entered date_modified deleted",
            "Contacts id salutation full_name first_name last_name lead_source title department reports_to_id birthdate do_not_call phone_home assistant phone_mobile phone_work phone_other phone_fax email1 email2 assistant_phone email_opt_out invalid_email portal_name primary_address_street primary_address_city primary_address_state primary_address_postalcode primary_address_country alt_address_street alt_address_city alt_address_state alt_address_postalcode alt_address_country description portal_active portal_app date_entered created_by date_modified modified_user_id assigned_user_id assigned_user_name team_id deleted campaign_id report_to_name account_id opportunity_role account_name",
            "Accounts id name account_type industry phone_office phone_fax email1 billing_address_street billing_address_city billing_address_state description date_entered date_modified assigned_user_id deleted",
            "Emails id name date_entered date_modified assigned_user_id description description_html from_addr from_name to_addrs message_id type team_id parent_type parent_id deleted",
            "Notes id name filename file_mime_type parent_type parent_id contact_id description date_entered date_modified deleted file",
            "Calls id name duration_hours duration_minutes date_start date_end parent_type status direction outlook_id reminder_time parent_id parent_name date_entered created_by date_modified description modified_user_id assigned_user_id assigned_user_name team_id deleted contact_id account_id time_start should_remind",
            "Meetings id name location duration_hours duration_minutes date_start date_end parent_type status outlook_id reminder_time parent_id parent_name date_entered created_by date_modified description modified_user_id assigned_user_id assigned_user_name team_id deleted contact_id account_id time_start should_remind",
            "Tasks id name status date_due_flag date_due time_due date_start_flag date_start time_start parent_type parent_id contact_id contact_name priority parent_name date_entered created_by modified_user_id assigned_user_id assigned_user_name deleted date_modified description",
            "Relationships id module1 module1_id module2 module2_id date_modified deleted",
        };

        private readonly DataSet set = new DataSet("CrmData") { Locale = CultureInfo.InvariantCulture }; // a server reads dates in its own form, not the client's
        private readonly string file;

        public CrmData(string file)
        {
            this.file = file;
            foreach (string module in Schema)
            {
                string[] names = module.Split(' ');
                DataTable table = set.Tables.Add(names[0]);
                foreach (string name in names.Skip(1))
                {
                    DataColumn column = table.Columns.Add(name, name.StartsWith("date_") ? typeof(DateTime) : name == "deleted" ? typeof(int) : typeof(string));
                    if (column.DataType == typeof(DateTime))
                        column.DateTimeMode = DataSetDateTime.Unspecified;
                }
                table.Columns["deleted"].DefaultValue = 0;
            }
            if (File.Exists(file))
                set.ReadXml(file, XmlReadMode.InferSchema);
        }

        /// <summary>Dates go out as "yyyy-MM-dd HH:mm:ss", which Convert.ToDateTime reads back; nulls as "".</summary>
        public static string Text(object value)
        {
            return value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private DataTable Table(string module)
        {
            DataTable table = set.Tables[module];
            if (table == null)
                throw new InvalidOperationException("Bilinmeyen modül: " + module);
            return table;
        }

        private void Save() { set.WriteXml(file); }

        public string UserId(string userName, string passwordHash)
        {
            DataRow user = Table("Users").Rows.Cast<DataRow>().FirstOrDefault(r => Live(r) && string.Equals(r["user_name"] as string, userName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(r["user_hash"] as string, passwordHash, StringComparison.OrdinalIgnoreCase));
            return user == null ? null : (string)user["id"];
        }

        public static bool Live(DataRow row) { return !(row["deleted"] is int) || (int)row["deleted"] == 0; }

        public DataRow Find(string module, string id)
        {
            return Table(module).Rows.Cast<DataRow>().FirstOrDefault(r => (string)r["id"] == id);
        }

        public DataRow[] Select(string module, string query, string orderBy)
        {
            return Table(module).Select(query, orderBy);
        }

        /// <summary>Creates the record, or changes the one whose id is given; a field the module lacks becomes a new column.</summary>
        public string SetEntry(string module, Dictionary<string, string> values)
        {
            DataTable table = Table(module);
            string id;
            DataRow row = values.TryGetValue("id", out id) && !string.IsNullOrEmpty(id) ? Find(module, id) : null;
            if (row == null)
            {
                row = table.NewRow();
                row["id"] = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;
                row["date_entered"] = Now();
                table.Rows.Add(row);
            }
            foreach (KeyValuePair<string, string> value in values)
            {
                DataColumn column = table.Columns[value.Key] ?? table.Columns.Add(value.Key);
                if (column.ColumnName != "id")
                    row[column] = value.Value == "" && column.DataType != typeof(string) ? DBNull.Value : Convert.ChangeType(value.Value, column.DataType, CultureInfo.InvariantCulture);
            }
            row["date_modified"] = Now();
            Save();
            return (string)row["id"];
        }

        private static DateTime Now()
        {
            DateTime now = DateTime.Now;
            return now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
        }

        public bool Relate(string module1, string id1, string module2, string id2)
        {
            if (Find(module1, id1) == null || Find(module2, id2) == null)
                return false;
            Table("Relationships").Rows.Add(Guid.NewGuid().ToString(), Table(module1).TableName, id1, Table(module2).TableName, id2, Now(), 0);
            Save();
            return true;
        }

        /// <summary>The records of the related module linked to the given record that meet the query:
        /// the deleted ones (the record or its link marked deleted), or the others.</summary>
        public IEnumerable<DataRow> Related(string module, string id, string relatedModule, string query, bool deleted)
        {
            DataTable related = Table(relatedModule);
            HashSet<DataRow> matching = new HashSet<DataRow>(related.Select(query));
            string name = Table(module).TableName;
            foreach (DataRow link in Table("Relationships").Rows)
            {
                string other = Same(link["module1"], name) && Same(link["module1_id"], id) && Same(link["module2"], related.TableName) ? (string)link["module2_id"]
                    : Same(link["module2"], name) && Same(link["module2_id"], id) && Same(link["module1"], related.TableName) ? (string)link["module1_id"] : null;
                DataRow record = other == null ? null : Find(relatedModule, other);
                if (record != null && matching.Contains(record) && (Live(link) && Live(record)) != deleted)
                    yield return record;
            }
        }

        private static bool Same(object value, string text) { return string.Equals(value as string, text, StringComparison.OrdinalIgnoreCase); }

        /// <summary>contact_detail values (id, type, name1, name2, association, email_address) of the contacts and
        /// accounts that have one of the "; "-separated addresses.</summary>
        public IEnumerable<string[]> ByEmail(string addresses)
        {
            HashSet<string> wanted = new HashSet<string>(addresses.Split(';').Select(a => a.Trim()).Where(a => a != ""), StringComparer.OrdinalIgnoreCase);
            return Details(r => wanted.Contains(Text(r["email1"])) || (r.Table.Columns.Contains("email2") && wanted.Contains(Text(r["email2"]))));
        }

        public IEnumerable<string[]> Search(string name)
        {
            Func<DataRow, string, bool> has = (r, column) => r.Table.Columns.Contains(column) && Text(r[column]).IndexOf(name.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
            return Details(r => has(r, "first_name") || has(r, "last_name") || has(r, "full_name") || has(r, "name"));
        }

        private IEnumerable<string[]> Details(Func<DataRow, bool> match)
        {
            foreach (DataRow r in Table("Contacts").Rows)
                if (Live(r) && match(r))
                    yield return new[] { Text(r["id"]), "Contacts", Text(r["first_name"]), Text(r["last_name"]), Text(r["account_name"]), Text(r["email1"]) };
            foreach (DataRow r in Table("Accounts").Rows)
                if (Live(r) && match(r))
                    yield return new[] { Text(r["id"]), "Accounts", Text(r["name"]), "", "", Text(r["email1"]) };
        }
    }
}
