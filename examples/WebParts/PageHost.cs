using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace WebPartsExample
{
    /// <summary>
    /// Processes a page in an ASP.NET application domain on the folder above bin/, whose
    /// web.config maps Default.aspx to BuiltPage.
    /// </summary>
    public class PageHost : MarshalByRefObject
    {
        public static PageHost Create()
        {
            string folder = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            return (PageHost)ApplicationHost.CreateApplicationHost(typeof(PageHost), "/portal", folder);
        }

        /// <summary>
        /// The HTML of one request for a page whose form build fills while the page initializes.
        /// </summary>
        public string Render(Action<Page> build)
        {
            StringWriter html = new StringWriter();
            BuiltPage.Build = build;
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest("Default.aspx", string.Empty, html));
            return html.ToString();
        }
    }

    public class BuiltPage : Page
    {
        public static Action<Page> Build;

        public BuiltPage()
        {
            AppRelativeVirtualPath = "~/Default.aspx";
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            HtmlForm form = new HtmlForm();
            form.ID = "form";
            Controls.Add(form);
            Build(this);
        }
    }
}
