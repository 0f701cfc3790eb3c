/*
 * Renders a Silverlight media player inside a SharePoint web part and supplies its editing UI. The
 * tool pane shows MediaToolPart ahead of the first two base tool parts, and that tool part sets
 * MediaSource and PlaceHolderSource. CreateChildControls picks the media address, preferring a
 * non-empty connected value over MediaSource. It then passes both addresses to the player's .xap
 * package as init parameters, sizing the player from the web part's own width and height. The part
 * also joins web part connections as a row consumer and as a row provider whose schema is empty.
 */
namespace Microsoft.Silverlight
{
    using Microsoft.SharePoint.WebPartPages;
    using System;
    using System.ComponentModel;
    using System.Web.UI;
    using System.Web.UI.SilverlightControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Xml.Serialization;

    [ToolboxData("<{0}:MediaWebPart runat=server></{0}:MediaWebPart>"), XmlRoot(Namespace="Microsoft.Silverlight.MediaWebPart")]
    public class MediaWebPart : Microsoft.SharePoint.WebPartPages.WebPart, IWebPartRow
    {
        private string _connectedValue;
        private string _mediaSource;
        private string _placeHolderSource;

        protected override void CreateChildControls()
        {
            // For example, a null or "" connected value falls back to the configured MediaSource.
            string mediaSource = string.IsNullOrEmpty(this._connectedValue) ? this.MediaSource : this._connectedValue;
            Silverlight player = new Silverlight();
            player.ID = "SilverlightFileUploadXaml";
            player.Source = "~/ClientBin/SilverlightMediaPlayer2/SilverlightMediaPlayer2.xap";
            // The web part's width and height strings are parsed into Unit values, so the player
            // fills the part's configured size.
            player.Width = new Unit(base.Width);
            player.Height = new Unit(base.Height);
            // Both values are joined with commas, so each is escaped to keep an address containing a
            // comma or an equals sign in its place; the player decodes them.
            player.InitParameters = string.Format("MediaFileUrl={0},MediaImageUrl={1}", mediaSource.ToInitParam(), this.PlaceHolderSource.ToInitParam());
            base.Controls.Add(player);
        }

        [ConnectionConsumer("Row")]
        public void GetConnectionInterface(IWebPartRow providerPart)
        {
            // Registers ReceiveRow as the callback through which the provider hands over its row.
            providerPart.GetRowData(this.ReceiveRow);
        }

        public override ToolPart[] GetToolParts()
        {
            ToolPart[] baseToolParts = base.GetToolParts();
            // Puts the media editor first and needs the base list to hold at least two tool parts.
            return new ToolPart[] { new MediaToolPart(), baseToolParts[0], baseToolParts[1] };
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        public void ReceiveRow(object row)
        {
        }

        void IWebPartRow.GetRowData(RowCallback callback)
        {
        }

        public string MediaSource
        {
            get
            {
                return this._mediaSource;
            }
            set
            {
                this._mediaSource = value;
            }
        }

        public string PlaceHolderSource
        {
            get
            {
                return this._placeHolderSource;
            }
            set
            {
                this._placeHolderSource = value;
            }
        }

        /// <summary>
        /// The empty collection describes a row with no columns to any consumer.
        /// </summary>
        public PropertyDescriptorCollection Schema
        {
            get
            {
                return PropertyDescriptorCollection.Empty;
            }
        }
    }
}
