using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Xml.Serialization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI.SilverlightControls;

namespace Microsoft.Silverlight
{
    /// <summary>
    /// Persisted properties are serialized under this XML namespace, so changing it would stop
    /// saved instances from loading their values.
    /// </summary>
    [XmlRoot(Namespace = "Microsoft.Silverlight.MediaWebPart")]
    [ToolboxData("<{0}:MediaWebPart runat=server></{0}:MediaWebPart>")]
    public class MediaWebPartv2 : Microsoft.SharePoint.WebPartPages.WebPart
    {

        /// <summary>
        /// Every property starts as an empty string rather than null, because the tool parts and
        /// the "@" prefixing in GetRowData call string methods on them.
        /// </summary>
        public MediaWebPartv2()
        {
            this.MediaSource = string.Empty;
            this.PlaceHolderSource = string.Empty;
            this.LogoWatermarkSource = string.Empty;

            this.MediaUrlPropertyName = string.Empty;
            this.DownloadUrlPropertyName = string.Empty;
            this.ImageUrlPropertyName = string.Empty;
            this.LogoWatermarkPropertyName = string.Empty;
        }

        #region Private Properties

        private System.Web.UI.SilverlightControls.Silverlight slMediaControl;

        #endregion


        #region Web Part Properties

        /// <summary>
        /// Gets or sets the media source.
        /// </summary>
        public string MediaSource { get; set; }
        /// <summary>
        /// Gets or sets the placeholder image source.
        /// </summary>
        public string PlaceHolderSource { get; set; }
        /// <summary>
        /// Gets or sets the logo watermark source.
        /// </summary>
        public string LogoWatermarkSource { get; set; }

        /// <summary>
        /// Gets or sets the media URL propertyName (field).
        /// </summary>
        public string MediaUrlPropertyName { get; set; }
        /// <summary>
        /// Gets or sets the download URL propertyName (field).
        /// </summary>
        public string DownloadUrlPropertyName { get; set; }
        /// <summary>
        /// Gets or sets the image URL propertyName (field).
        /// </summary>
        public string ImageUrlPropertyName { get; set; }
        /// <summary>
        /// Gets or sets the logo watermark URL propertyName (field).
        /// </summary>
        public string LogoWatermarkPropertyName { get; set; }

        #endregion

        #region Control Creation/ Init/Load

        protected override void CreateChildControls()
        {
            // Create the Silverlight control with the new media player
            this.slMediaControl = new System.Web.UI.SilverlightControls.Silverlight();
            // Created here only; Render fills in the source, size and init parameters later, once
            // connected values are known.
            this.Controls.Add(slMediaControl);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

        }

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Setup the ScriptManager.
            ScriptManager manager = ScriptManager.GetCurrent(this.Page);
            // Only one ScriptManager may exist on a page, so one is added only when the page does
            // not already supply it.
            if (manager == null)
            {
                manager = new ScriptManager();
                this.Controls.Add(manager);
            }
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Renders the control to the specified HTML writer.
        /// </summary>
        /// <param name="writer">The <see cref="System.Web.UI.HtmlTextWriter"/> object that receives the control content.</param>
        protected override void Render(HtmlTextWriter writer)
        {
            // establish values to use for the control based on properties set by the user or 
            // by a connection to another web part
            var currentMediaSource = (string.IsNullOrEmpty(this.connectedMediaSource)) ? MediaSource : connectedMediaSource;
            // A connected value wins whenever it is non-empty; an empty connected field falls back
            // to the value typed in the tool pane.
            var currentImageSource = (string.IsNullOrEmpty(this.connectedImageSource)) ? PlaceHolderSource : connectedImageSource;
            var currentLogoSource = (string.IsNullOrEmpty(this.connectedLogoSource)) ? LogoWatermarkSource : connectedLogoSource;
            // With no download field connected, the download link uses the media address itself.
            var currentDownloadSource = (string.IsNullOrEmpty(this.connectedDownloadSource)) ? currentMediaSource : connectedDownloadSource;

            // get the media extension; from the final media path
            var MediaExtension = "wmv";
            // Takes the text after the last dot, so "a.b/clip.mp3" gives "mp3"; with no dot at
            // all, LastIndexOf returns -1 and the whole string is kept.
            if (!string.IsNullOrEmpty(currentMediaSource)) MediaExtension = currentMediaSource.After(".", false);

            // check to see the extension is either WMV, MPA or MP3
            if ("wmv mpa mp3".Split(' ').Contains(MediaExtension.ToLower()))
            {
                // set the silverlight control properties (initParams)
                this.slMediaControl.ID = "SilverlightMediaPlayer";
                // An application-relative path; the player package must be deployed at this
                // location under the site.
                this.slMediaControl.Source = "~/ClientBin/SilverlightMediaPlayer2/SilverlightMediaPlayer2.xap";
                this.slMediaControl.Width = new Unit(Width);
                this.slMediaControl.Height = new Unit(Height);
                // The player receives the media address whose extension was checked above; the
                // download address is only for the link.
                this.slMediaControl.InitParameters = string.Format("MediaFileUrl={0},MediaImageUrl={1},LogoUrl={2}",
                                                                    currentMediaSource.ToInitParam(),
                                                                    currentImageSource.ToInitParam(),
                                                                    currentLogoSource.ToInitParam());

                // render the control
                base.Render(writer);
            }
            else
            {
                // just render the default image + a download link
                this.slMediaControl.Width = new Unit(0);
                this.slMediaControl.Height = new Unit(0);
                // Removing the player keeps base rendering from emitting it; this branch writes
                // its own markup instead.
                this.Controls.Remove(slMediaControl);


                // determine proper with/height off-set from the Silverlight web part
                double webPartWidth = 0,
                       webPartHeight = 0;

                // An unset or unparsable size leaves 0 here, which the next lines replace with 400
                // by 300.
                double.TryParse(this.Width, out webPartWidth);
                double.TryParse(this.Height, out webPartHeight);

                if (webPartWidth == 0) webPartWidth = 400;
                if (webPartHeight == 0) webPartHeight = 300;

                // The preview image takes 80% of the part size, e.g. 400 by 300 gives 320 by 240.
                var imageWidth = (int)(webPartWidth * .8);
                var imageHeight = (int)(webPartHeight * .8);

                // The link keeps an http or https address, or one without a scheme; any other
                // scheme, such as a script one, is replaced by "#". Browsers skip spaces and
                // control characters in a scheme, so this check skips them too.
                var linkScheme = new string(currentDownloadSource.Where(c => c > ' ').ToArray());
                var downloadLink = (Regex.IsMatch(linkScheme, "^[a-z][a-z0-9+.-]*:", RegexOptions.IgnoreCase) && !Regex.IsMatch(linkScheme, "^https?:", RegexOptions.IgnoreCase)) ? "#" : currentDownloadSource;

                writer.WriteLine("<a href=\"" + HttpUtility.HtmlAttributeEncode(downloadLink) + "\"><image src=\"" + HttpUtility.HtmlAttributeEncode(currentImageSource) + "\" alt=\"Click to Download Item\" width=\"" + imageWidth.ToString() + "\" height=\"" + imageHeight.ToString() + "\" /></a>");
                writer.WriteBreak();
                writer.WriteLine("Click the image to download the file.");
            }
        }

        #endregion

        #region Custom Tool Parts

        /// <summary>
        /// Gets the tool parts to display in the tool pane.
        /// </summary>
        /// <returns>
        /// An array of <see cref="T:Microsoft.SharePoint.WebPartPages.ToolPart"/> objects.
        /// </returns>
        public override ToolPart[] GetToolParts()
        {
            // Only the first two base tool parts are kept, after the two custom ones, so this
            // assumes the base returns at least two.
            ToolPart[] toolparts = base.GetToolParts();

            ToolPart[] myToolParts = new ToolPart[4];
            myToolParts[0] = new MediaStaticToolPart();
            myToolParts[1] = new MediaConnectionToolPart();
            myToolParts[2] = toolparts[0];
            myToolParts[3] = toolparts[1];

            return myToolParts;
        }

        #endregion

        #region Connecting to Other Web Parts

        #region Local Properties

        /// <summary>
        /// Values read from the connected row; they stay empty without a connection and then leave
        /// the static properties in effect.
        /// </summary>
        private IWebPartRow provider = null;
        private string connectedMediaSource = string.Empty;
        private string connectedImageSource = string.Empty;
        private string connectedLogoSource = string.Empty;
        private string connectedDownloadSource = string.Empty;

        #endregion

        /// <summary>
        /// Sets the connecting to a provider Web Part's interface.
        /// </summary>
        /// <param name="provider">The provider.</param>
        [System.Web.UI.WebControls.WebParts.ConnectionConsumer("Row")]
        public void SetConnectionInterface(IWebPartRow provider)
        {
            this.provider = provider;
        }

        /// <summary>
        /// Gets the row data.
        /// </summary>
        /// <param name="rowData">The row data.</param>
        private void GetRowData(object rowData)
        {
            // the rowData is a DataRowView, or null when the provider has no current row; then the
            // static properties stay in effect
            if (rowData == null) return;
            var dataRowView = (System.Data.DataRowView)rowData;
            // The row is only read through the field names found in the provider schema below.
            var row         = dataRowView.Row;

            // parse the proper URLs; ensure formatting
            var currentMediaPropertyName = this.MediaUrlPropertyName;
            var currentImagePropertyName = this.ImageUrlPropertyName;
            var currentLogoPropertyName = this.LogoWatermarkPropertyName;
            var currentDownloadPropertyName = this.DownloadUrlPropertyName;

            // Schema lookup is done with an "@" prefix on the name, so a name typed with or
            // without "@" finds the same field.
            if (currentMediaPropertyName.StartsWith("@") == false) currentMediaPropertyName = "@" + currentMediaPropertyName;
            if (currentImagePropertyName.StartsWith("@") == false) currentImagePropertyName = "@" + currentImagePropertyName;
            if (currentLogoPropertyName.StartsWith("@") == false) currentLogoPropertyName = "@" + currentLogoPropertyName;
            if (currentDownloadPropertyName.StartsWith("@") == false) currentDownloadPropertyName = "@" + currentDownloadPropertyName;
            
            // query the row for the fields in scope
            var currentMediaSource = provider.Schema.Find(currentMediaPropertyName, true);
            var currentImageSource = provider.Schema.Find(currentImagePropertyName, true);
            var currentLogoSource = provider.Schema.Find(currentLogoPropertyName, true);
            var currentDownloadSource = provider.Schema.Find(currentDownloadPropertyName, true);
            
            // parse out the values needed for the silverlight control
            if (currentMediaSource != null) this.connectedMediaSource = row[currentMediaSource.Name].ToString();
            if (currentImageSource != null) this.connectedImageSource = row[currentImageSource.Name].ToString();
            if (currentLogoSource != null) this.connectedLogoSource = row[currentLogoSource.Name].ToString();
            if (currentDownloadSource != null) this.connectedDownloadSource = row[currentDownloadSource.Name].ToString();

            if (connectedMediaSource.Contains(",")) connectedMediaSource    = connectedMediaSource.Before(",");
            if (connectedImageSource.Contains(",")) connectedImageSource    = connectedImageSource.Before(",");
            if (connectedLogoSource.Contains(",")) connectedLogoSource      = connectedLogoSource.Before(",");
            if (connectedDownloadSource.Contains(",")) connectedDownloadSource = connectedDownloadSource.Before(",");
        }

        /// <summary>
        /// Requests the row data from the connected provider before rendering.
        /// </summary>
        /// <param name="e">A container of event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Row data is fetched before Render, which reads the connected values; without a
            // provider those values stay empty.
            if (provider != null) provider.GetRowData(GetRowData);
        }

        #endregion


    }
}
