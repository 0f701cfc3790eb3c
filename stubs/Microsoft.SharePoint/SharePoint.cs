// Plain stand-in for SharePoint (Microsoft.SharePoint): only what the Silverlight web parts call, so
// that they build and run on an ASP.NET page. The host's own work, such as connecting parts and
// applying tool parts, is left to the page that holds them.
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint.WebPartPages.Communication;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Holds the namespace that the web parts import; they call nothing in it.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// Holds the namespace that the web parts import; they call nothing in it.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPEncode
    {
        public static string HtmlEncode(string text)
        {
            return HttpUtility.HtmlEncode(text);
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    public enum ConnectionRunAt
    {
        None,
        Server,
        Client,
        ServerAndClient
    }

    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        private Hashtable registeredInterfaces = new Hashtable();

        /// <summary>
        /// Size as typed in the tool pane, such as "400" or "400px".
        /// </summary>
        public new string Width { get; set; }
        public new string Height { get; set; }

        /// <summary>
        /// Interface objects by the names given to RegisterInterface, for the host to connect.
        /// </summary>
        public IDictionary RegisteredInterfaces
        {
            get { return registeredInterfaces; }
        }

        /// <summary>
        /// SharePoint's two standard tool parts.
        /// </summary>
        public virtual ToolPart[] GetToolParts()
        {
            return new ToolPart[] { new WebPartToolPart(), new CustomPropertyToolPart() };
        }

        protected override void Render(HtmlTextWriter writer)
        {
            RenderWebPart(writer);
        }

        /// <summary>
        /// Renders the child controls one by one. Under Mono, System.Web's Part keeps a second
        /// collection behind base.Controls, which parts that add through base.Controls fill; its
        /// children follow.
        /// </summary>
        protected virtual void RenderWebPart(HtmlTextWriter output)
        {
            EnsureChildControls();
            foreach (Control child in Controls)
                child.RenderControl(output);
            if (base.Controls != Controls)
            {
                foreach (Control child in base.Controls)
                    child.RenderControl(output);
            }
        }

        public virtual void EnsureInterfaces()
        {
        }

        protected void RegisterInterface(string interfaceName, string interfaceType, int maxConnections, ConnectionRunAt runAtOptions,
            object interfaceObject, string interfaceClientReference, string menuLabel, string description)
        {
            registeredInterfaces.Add(interfaceName, interfaceObject);
        }

        public virtual ConnectionRunAt CanRunAt()
        {
            return ConnectionRunAt.Server;
        }

        public virtual InitEventArgs GetInitEventArgs(string interfaceName)
        {
            return null;
        }

        public virtual void PartCommunicationConnect(string interfaceName, WebPart connectedPart, string connectedInterfaceName, ConnectionRunAt runAt)
        {
        }

        public virtual void PartCommunicationInit()
        {
        }
    }

    /// <summary>
    /// One section of the tool pane, bound to the pane's selected web part.
    /// </summary>
    public class ToolPart : Control
    {
        public string Title { get; set; }

        public ToolPane ParentToolPane
        {
            get { return Parent as ToolPane; }
        }

        /// <summary>
        /// Called by the host to write the tool part's values to the selected web part.
        /// </summary>
        public virtual void ApplyChanges()
        {
        }
    }

    public class WebPartToolPart : ToolPart
    {
    }

    public class CustomPropertyToolPart : ToolPart
    {
    }

    /// <summary>
    /// Holds the tool parts of the web part being edited.
    /// </summary>
    public class ToolPane : Control
    {
        public WebPart SelectedWebPart { get; set; }
    }
}

namespace Microsoft.SharePoint.WebPartPages.Communication
{
    public class InitEventArgs : EventArgs
    {
    }

    public class CellConsumerInitEventArgs : InitEventArgs
    {
        public string FieldName;
        public string FieldDisplayName;
    }

    public class CellProviderInitEventArgs : InitEventArgs
    {
        public string FieldName;
        public string FieldDisplayName;
    }

    public class CellReadyEventArgs : EventArgs
    {
        public object Cell;
    }

    public delegate void CellConsumerInitEventHandler(object sender, CellConsumerInitEventArgs cellConsumerInitEventArgs);

    public interface ICellConsumer
    {
        event CellConsumerInitEventHandler CellConsumerInit;
        void CellProviderInit(object sender, CellProviderInitEventArgs cellProviderInitEventArgs);
        void CellReady(object sender, CellReadyEventArgs cellReadyEventArgs);
    }
}
