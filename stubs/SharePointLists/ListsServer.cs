// Stand-in for SharePoint's Lists web service (<web>/_vti_bin/Lists.asmx): a small SOAP server on
// 127.0.0.1 answering GetListItems, GetList and UpdateListItems for the webs and lists held in one
// XML data file (see lists.xml), and writing changes back to that file.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace SharePointLists
{
    public class ListsServer
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Lists = "http://schemas.microsoft.com/sharepoint/soap/";
        private static readonly XNamespace Rs = "urn:schemas-microsoft-com:rowset";
        private static readonly XNamespace Z = "#RowsetSchema";

        private HttpListener listener = new HttpListener();
        private string dataFile;

        /// <summary>
        /// Usage: SharePointLists.exe PORT DATAFILE
        /// </summary>
        public static void Main(string[] args)
        {
            new ListsServer(int.Parse(args[0]), args[1]).Start();
            Console.WriteLine("Lists web service on http://127.0.0.1:{0}/ serving {1}", args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public ListsServer(int port, string dataFile)
        {
            this.dataFile = dataFile;
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public void Start()
        {
            listener.Start();
            Thread thread = new Thread(delegate ()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    answer(context);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void answer(HttpListenerContext context)
        {
            XElement body;
            try
            {
                XElement call = XDocument.Load(context.Request.InputStream).Descendants(Soap + "Body").Elements().First();
                string path = context.Request.Url.AbsolutePath;
                int end = path.IndexOf("/_vti_bin/", StringComparison.OrdinalIgnoreCase);
                string web = end < 0 ? path : path.Substring(0, end);

                XDocument data = XDocument.Load(dataFile);
                XElement list = data.Root.Elements("Web").Where(w => (string)w.Attribute("Url") == web)
                    .Elements("List").FirstOrDefault(l => (string)l.Attribute("Title") == value(call, "listName"));
                if (list == null)
                    throw new ArgumentException(string.Format("List '{0}' does not exist at '{1}'.", value(call, "listName"), web));

                XElement result = new XElement(Lists + (call.Name.LocalName + "Result"));
                switch (call.Name.LocalName)
                {
                    case "GetListItems":
                        // Real GetListItems applies the whole CAML Where, with operators such as
                        // Neq, Contains, And and Or, and honours rowLimit and ViewFields. This
                        // stub applies only the first Eq found anywhere in the call, compares it
                        // as a plain string and ignores the rest.
                        result.Add(rowset(list, find(call, "Eq")));
                        break;
                    case "GetList":
                        result.Add(new XElement(Lists + "List", new XAttribute("Title", (string)list.Attribute("Title")),
                            new XElement(Lists + "Fields", list.Elements("Field").Select(f => new XElement(Lists + "Field", f.Attributes())))));
                        break;
                    case "UpdateListItems":
                        result.Add(new XElement(Lists + "Results", all(call, "Method").Select(m => update(list, m)).ToList()));
                        data.Save(dataFile);
                        break;
                    default:
                        throw new NotSupportedException(call.Name.LocalName);
                }
                body = new XElement(Lists + (call.Name.LocalName + "Response"), result);
            }
            catch (Exception ee)
            {
                context.Response.StatusCode = 500;
                body = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", ee.Message));
            }

            byte[] bytes = Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                new XElement(Soap + "Body", body)).ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The list's rows as z:row elements, only those whose field equals the value where a CAML
        /// Eq is given.
        /// </summary>
        private static XElement rowset(XElement list, XElement eq)
        {
            var rows = list.Elements("Row");
            if (eq != null)
                rows = rows.Where(r => (string)r.Attribute(find(eq, "FieldRef").Attribute("Name").Value) == find(eq, "Value").Value);

            return new XElement(Lists + "listitems", new XAttribute(XNamespace.Xmlns + "rs", Rs), new XAttribute(XNamespace.Xmlns + "z", Z),
                new XElement(Rs + "data", new XAttribute("ItemCount", rows.Count()), rows.Select(zrow)));
        }

        private static XElement zrow(XElement row)
        {
            return new XElement(Z + "row", row.Attributes().Select(a => new XAttribute("ows_" + a.Name.LocalName, a.Value)));
        }

        /// <summary>
        /// Runs one batch method, Update or Delete, on the row whose ID the method's fields name.
        /// </summary>
        private static XElement update(XElement list, XElement method)
        {
            string cmd = (string)method.Attribute("Cmd");
            var fields = method.Elements().Where(f => f.Name.LocalName == "Field");
            string id = fields.Where(f => (string)f.Attribute("Name") == "ID").Select(f => f.Value).FirstOrDefault();
            XElement row = list.Elements("Row").FirstOrDefault(r => (string)r.Attribute("ID") == id);

            XElement result = new XElement(Lists + "Result", new XAttribute("ID", string.Format("{0},{1}", (string)method.Attribute("ID"), cmd)));
            // Real UpdateListItems also accepts Cmd="New" and adds an item with a fresh ID. Here
            // any command other than Update or Delete gets the same error as a missing row.
            if (row == null || (cmd != "Update" && cmd != "Delete"))
            {
                result.Add(new XElement(Lists + "ErrorCode", "0x81020016"), new XElement(Lists + "ErrorText", "Item does not exist."));
                return result;
            }

            if (cmd == "Delete")
            {
                row.Remove();
            }
            else
            {
                foreach (XElement field in fields)
                    row.SetAttributeValue((string)field.Attribute("Name"), field.Value);
            }
            result.Add(new XElement(Lists + "ErrorCode", "0x00000000"), zrow(row));
            return result;
        }

        private static XElement find(XElement parent, string localName)
        {
            return all(parent, localName).FirstOrDefault();
        }

        private static System.Collections.Generic.IEnumerable<XElement> all(XElement parent, string localName)
        {
            return parent.Descendants().Where(e => e.Name.LocalName == localName);
        }

        private static string value(XElement parent, string localName)
        {
            XElement element = find(parent, localName);
            return element == null ? null : element.Value;
        }
    }
}
