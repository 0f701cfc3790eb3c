/*
 * Talks to the SharePoint Lists SOAP service with one HTTP POST per operation. Each public method
 * builds its parameter or CAML XML, and the private call wraps it in a SOAP envelope, posts it
 * with the process's Windows credentials and parses the method's Result element from the reply.
 * Reads go through LoadListItems or GetListItem into getRows, which asks GetListItems for row
 * elements. UpdateListItem and DeleteListItem share updateListItems, which sends a one-method
 * batch and checks each returned ErrorCode. The only state is the service URL set at construction,
 * so calls don't depend on one another.
 */
using System;
using System.Collections;
using System.Data;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace MediaEncoderService
{
    /// <summary>
    /// Client of SharePoint's Lists web service at url/_vti_bin/Lists.asmx. A failed call is logged
    /// and gives false, null or an empty table.
    /// </summary>
    public class ListWebService
    {
        /// <summary>
        /// Used three ways: as the xmlns of the method element, as the prefix of the SOAPAction
        /// header, and to find the Result, Field and ErrorCode elements in replies.
        /// </summary>
        private const string ListsNamespace = "http://schemas.microsoft.com/sharepoint/soap/";
        private string serviceUrl;

        public ListWebService(string url)
        {
            // A trailing slash is trimmed, so ".../site/" and ".../site" give the same service URL
            // with no double slash.
            serviceUrl = string.Format("{0}/_vti_bin/Lists.asmx", url.TrimEnd('/'));
        }

        /// <summary>
        /// Title and Value of each configuration row.
        /// </summary>
        public bool LoadConfiguration(string list, out string rawConfig, out Hashtable configValues)
        {
            DataTable table;
            // Created before the load, so on failure the caller still gets an empty table rather
            // than null.
            configValues = new Hashtable();
            if (!LoadListItems(list, new string[] { "Title", "Value" }, out rawConfig, out table))
                return false;

            foreach (DataRow row in table.Rows)
                configValues[row["Title"].ToString()] = row["Value"].ToString();
            return true;
        }

        public bool LoadExternalStores(string list, out string rawConfig, out DataTable configValues)
        {
            return LoadListItems(list, new string[] { "WebID", "ListID", "ListName", "WebUrl", "BaseUrl",
                "DurationField", "DurationSecondsField", "EFSField" }, out rawConfig, out configValues);
        }

        public bool LoadAutoEncode(string list, out string rawConfig, out DataTable configValues)
        {
            return LoadListItems(list, new string[] { "ListName", "FileNameFormat", "Profile" }, out rawConfig, out configValues);
        }

        public bool LoadQueue(string list, out DataTable queue)
        {
            string rawQueue;
            return LoadListItems(list, new string[] { "ID", "FilePath", "Action" }, out rawQueue, out queue);
        }

        /// <summary>
        /// All rows of the list with the given columns, a missing value read as an empty string;
        /// raw is the whole response text.
        /// </summary>
        public bool LoadListItems(string list, string[] columns, out string raw, out DataTable table)
        {
            // Every column is a string column, and this setup runs outside the try, so a column
            // name given twice throws DuplicateNameException to the caller instead of being
            // logged.
            table = new DataTable(list);
            StringBuilder viewFields = new StringBuilder("<ViewFields>");
            foreach (string column in columns)
            {
                table.Columns.Add(column);
                // The same names build the ViewFields element, so the reply is asked for just the
                // columns the table holds.
                viewFields.AppendFormat("<FieldRef Name=\"{0}\" />", column);
            }
            viewFields.Append("</ViewFields>");

            try
            {
                // An empty query sends no Where clause, so no row is filtered out.
                foreach (XmlElement row in getRows(list, string.Empty, viewFields.ToString(), out raw))
                {
                    DataRow dataRow = table.NewRow();
                    foreach (string column in columns)
                        dataRow[column] = row.GetAttribute(string.Format("ows_{0}", column));
                    table.Rows.Add(dataRow);
                }
                return true;
            }
            catch (Exception ee)
            {
                // raw has to be assigned on this path too, since the exception may come before
                // getRows set it.
                raw = string.Empty;
                Logger.WriteLine(Constants.MainLog, "Error[GetListItems] '{0}' at {1}: {2}", list, serviceUrl, ee.Message);
                return false;
            }
        }

        /// <summary>
        /// The z:row node of the item, its values in ows_ attributes; null if it is not found.
        /// </summary>
        public XmlNode GetListItem(string id, string list)
        {
            try
            {
                string raw;
                // The id is escaped and compared as a Counter, the type of the list's ID field,
                // and no ViewFields element is sent.
                XmlNodeList rows = getRows(list, string.Format("<Query><Where><Eq><FieldRef Name=\"ID\" /><Value Type=\"Counter\">{0}</Value></Eq></Where></Query>", SecurityElement.Escape(id)), string.Empty, out raw);
                return rows.Count > 0 ? rows[0] : null;
            }
            catch (Exception ee)
            {
                Logger.WriteLine(Constants.MainLog, "Error[GetListItem] {0} in '{1}' at {2}: {3}", id, list, serviceUrl, ee.Message);
                return null;
            }
        }

        /// <summary>
        /// Display name to internal name of each column of the list.
        /// </summary>
        public Hashtable GetListColumnNames(string list)
        {
            Hashtable names = new Hashtable();
            try
            {
                string raw;
                foreach (XmlElement field in call("GetList", parameter("listName", list), out raw).GetElementsByTagName("Field", ListsNamespace))
                {
                    // Two fields can share a display name; the first one seen is kept, and this
                    // check stops Add from throwing on the second.
                    if (!names.ContainsKey(field.GetAttribute("DisplayName")))
                        names.Add(field.GetAttribute("DisplayName"), field.GetAttribute("Name"));
                }
            }
            catch (Exception ee)
            {
                Logger.WriteLine(Constants.MainLog, "Error[GetList] '{0}' at {1}: {2}", list, serviceUrl, ee.Message);
            }
            return names;
        }

        /// <summary>
        /// fieldsCaml holds a Field element for each value, the ID field included.
        /// </summary>
        public bool UpdateListItem(string id, string list, string fieldsCaml)
        {
            return updateListItems(id, list, "Update", fieldsCaml);
        }

        public bool DeleteListItem(string id, string list)
        {
            // A Delete needs only the ID field. The id is escaped here, whereas UpdateListItem
            // passes its fieldsCaml through unchanged.
            return updateListItems(id, list, "Delete", string.Format("<Field Name=\"ID\">{0}</Field>", SecurityElement.Escape(id)));
        }

        private bool updateListItems(string id, string list, string cmd, string fieldsCaml)
        {
            try
            {
                string raw;
                // One batch holding a single method numbered 1. fieldsCaml is markup and goes in
                // unescaped, for example Cmd Delete with <Field Name="ID">7</Field>.
                string updates = string.Format("<updates><Batch OnError=\"Continue\"><Method ID=\"1\" Cmd=\"{0}\">{1}</Method></Batch></updates>", cmd, fieldsCaml);
                foreach (XmlElement code in call("UpdateListItems", parameter("listName", list) + updates, out raw).GetElementsByTagName("ErrorCode", ListsNamespace))
                {
                    // Any code other than 0x00000000 counts as a failure. Throwing here sends it
                    // to the same log line and false result as a transport error.
                    if (code.InnerText != "0x00000000")
                        throw new InvalidOperationException(string.Format("error code {0}", code.InnerText));
                }
                return true;
            }
            catch (Exception ee)
            {
                Logger.WriteLine(Constants.MainLog, "Error[UpdateListItems] {0} {1} in '{2}' at {3}: {4}", cmd, id, list, serviceUrl, ee.Message);
                return false;
            }
        }

        private XmlNodeList getRows(string list, string query, string viewFields, out string raw)
        {
            // Only listName is escaped; query and viewFields are CAML markup and must stay
            // unescaped inside their wrapper elements.
            string parameters = parameter("listName", list) + string.Format("<query>{0}</query><viewFields>{1}</viewFields>", query, viewFields);
            // An empty list gives an empty node list rather than an error, so LoadListItems
            // returns an empty table and true.
            return call("GetListItems", parameters, out raw).GetElementsByTagName("row", "#RowsetSchema");
        }

        private static string parameter(string name, string value)
        {
            // SecurityElement.Escape turns &, <, >, quote and apostrophe into entities, so a list
            // named "A&B" is sent as <listName>A&amp;B</listName>.
            return string.Format("<{0}>{1}</{0}>", name, SecurityElement.Escape(value));
        }

        /// <summary>
        /// Posts one SOAP call and gives its result element; a fault or an HTTP error throws.
        /// </summary>
        private XmlElement call(string method, string parameters, out string raw)
        {
            // The method name is both the body element's tag and, with Result appended, the
            // element looked for in the reply.
            string envelope = string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><{0} xmlns=\"{1}\">{2}</{0}></soap:Body></soap:Envelope>", method, ListsNamespace, parameters);
            using (WebClient client = new WebClient())
            {
                // The request authenticates as the account the process runs under.
                client.UseDefaultCredentials = true;
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                client.Headers["SOAPAction"] = ListsNamespace + method;
                // WebClient throws WebException for an error status, which is how an HTTP error
                // reaches the callers' catch blocks.
                raw = client.UploadString(serviceUrl, envelope);
            }

            XmlDocument response = new XmlDocument();
            response.LoadXml(raw);
            // If the reply has no such element, the indexer gives null, and the caller's next call
            // on it throws and lands in that caller's catch.
            return (XmlElement)response.GetElementsByTagName(method + "Result", ListsNamespace)[0];
        }
    }
}
