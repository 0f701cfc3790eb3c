// Stand-in for the Silverlight SDK's ASP.NET control (System.Web.UI.SilverlightControls.Silverlight):
// renders the object element that loads a Silverlight application with its size and initParams.
using System.Web;

namespace System.Web.UI.SilverlightControls
{
    public class Silverlight : System.Web.UI.WebControls.WebControl
    {
        /// <summary>
        /// The .xap package; "~/" is resolved against the application.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Comma-separated key=value pairs handed to the application at startup.
        /// </summary>
        public string InitParameters { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute("data", "data:application/x-silverlight-2,");
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "application/x-silverlight-2");
            writer.AddAttribute(HtmlTextWriterAttribute.Width, Width.ToString());
            writer.AddAttribute(HtmlTextWriterAttribute.Height, Height.ToString());
            writer.RenderBeginTag(HtmlTextWriterTag.Object);
            renderParam(writer, "source", ResolveUrl(Source));
            renderParam(writer, "initParams", InitParameters);
            writer.RenderEndTag();
        }

        private static void renderParam(HtmlTextWriter writer, string name, string value)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, name);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, value);
            writer.RenderBeginTag("param");
            writer.RenderEndTag();
        }
    }
}
