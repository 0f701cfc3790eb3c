/*
 * Acts as a web part that consumes one cell value through SharePoint's older part-to-part
 * connection interface. EnsureInterfaces registers a single server-side consumer interface.
 * PartCommunicationConnect marks the part connected and records the provider's encoded title.
 * PartCommunicationInit then announces the wanted field through CellConsumerInit, but only when
 * the part is connected. The provider answers with its field name through CellProviderInit and its
 * value through CellReady. Rendering shows an error message in place of the normal output when
 * registration failed.
 */
namespace Microsoft.Silverlight
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;
    using Microsoft.SharePoint.WebPartPages;
    using Microsoft.SharePoint.WebPartPages.Communication;
    using System;
    using System.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    public class MediaWebPart_Old : WebPart, ICellConsumer
    {
        private string _cellDisplayName = "Media URL";
        /// <summary>
        /// The field name and display name are sent to the provider in both GetInitEventArgs and
        /// PartCommunicationInit.
        /// </summary>
        private string _cellName = "MediaURL";
        private bool _connected = false;
        private string _connectedField = string.Empty;
        private string _connectedValue = string.Empty;
        private string _connectedWebPartTitle = string.Empty;
        private string _registrationErrorMsg = "An error has occurred trying to register your connection interfaces.";
        private bool _registrationErrorOccurred = false;

        public event CellConsumerInitEventHandler CellConsumerInit;

        public void CellProviderInit(object sender, CellProviderInitEventArgs cellProviderInitEventArgs)
        {
            // The provider's display name is HTML-encoded before it is stored, as is the connected
            // part's title.
            this._connectedField = SPEncode.HtmlEncode(cellProviderInitEventArgs.FieldDisplayName);
        }

        public void CellReady(object sender, CellReadyEventArgs cellReadyEventArgs)
        {
            // Child controls are created before the value is stored.
            this.EnsureChildControls();
            if (cellReadyEventArgs.Cell != null)
            {
                this._connectedValue = cellReadyEventArgs.Cell.ToString();
                // Backslashes become forward slashes, so a UNC path such as \\server\media\a.wmv
                // is stored as //server/media/a.wmv; a null cell leaves the previous value in
                // place.
                if (this._connectedValue.Contains(@"\"))
                {
                    this._connectedValue = this._connectedValue.Replace('\\', '/');
                }
            }
        }

        public override ConnectionRunAt CanRunAt()
        {
            return ConnectionRunAt.Server;
        }

        public override void EnsureInterfaces()
        {
            try
            {
                // The interface allows at most one connection and runs only on the server, which
                // matches CanRunAt.
                base.RegisterInterface("MyCellConsumerInterface", "ICellConsumer", 1, ConnectionRunAt.Server, this, string.Empty, "Consume Cell From", "Consumes a single value from another Web Part.");
            }
            catch (SecurityException)
            {
                // A SecurityException is swallowed here and only sets a flag, which RenderWebPart
                // turns into the error message.
                this._registrationErrorOccurred = true;
            }
        }

        public override InitEventArgs GetInitEventArgs(string interfaceName)
        {
            // Any other interface name gets null, so only the registered consumer interface
            // supplies init arguments.
            if (interfaceName != "MyCellConsumerInterface")
            {
                return null;
            }
            CellConsumerInitEventArgs e = new CellConsumerInitEventArgs();
            e.FieldName = this._cellName;
            e.FieldDisplayName = this._cellDisplayName;
            return e;
        }

        public override void PartCommunicationConnect(string interfaceName, WebPart connectedPart, string connectedInterfaceName, ConnectionRunAt runAt)
        {
            if (interfaceName == "MyCellConsumerInterface")
            {
                this._connected = true;
                // A null connected part leaves the title empty rather than failing.
                this._connectedWebPartTitle = (connectedPart == null) ? string.Empty : SPEncode.HtmlEncode(connectedPart.Title);
            }
        }

        public override void PartCommunicationInit()
        {
            // The event is raised only after a connection is made and a handler has subscribed;
            // otherwise nothing is announced.
            if (this._connected && this.CellConsumerInit != null)
            {
                CellConsumerInitEventArgs e = new CellConsumerInitEventArgs();
                e.FieldName = this._cellName;
                e.FieldDisplayName = this._cellDisplayName;
                this.CellConsumerInit(this, e);
            }
        }

        protected override void RenderWebPart(HtmlTextWriter output)
        {
            if (this._registrationErrorOccurred)
            {
                output.Write(this._registrationErrorMsg);
            }
            else
            {
                base.RenderWebPart(output);
            }
        }
    }
}
