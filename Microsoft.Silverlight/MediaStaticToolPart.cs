/*
 * Builds the tool pane section where an editor types the fixed media, placeholder image and logo
 * addresses for the media web part, and saves them back. OnInit finds the web part being edited,
 * CreateChildControls shows one box per address filled from the current value, and ApplyChanges
 * copies the boxes back. At render time each saved address is used only when the connected row
 * gives no value for it.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;

namespace Microsoft.Silverlight
{
    /// <summary>
    ///  ToolPart for the static media values
    /// </summary>
    public class MediaStaticToolPart : Microsoft.SharePoint.WebPartPages.ToolPart
    {
        #region Private Variables

        /// <summary>
        /// The web part under edit, set in OnInit and used by the two later overrides; the as cast
        /// leaves it null for any other web part type.
        /// </summary>
        private MediaWebPartv2 mediaWebPart;
        private TextBox txtMediaSource;
        private TextBox txtPlaceHolderSource;
        private TextBox txtLogoWatermarkSource;

        #endregion

        #region Overrides
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            
            this.Title = "Static Media Values";

            // Get the currently selected WebPart and typecast to MediaWebPartv2
            mediaWebPart = this.ParentToolPane.SelectedWebPart as MediaWebPartv2;
        }

        protected override void CreateChildControls()
        {
            // set up the local controls for the toolpart
            TableCell cell;
            Table tbl = new Table();
            tbl.Width = Unit.Percentage(100);

            TableRow newRow = new TableRow();
            cell = new TableCell();
            var lblMediaSource = new Label(); lblMediaSource.Text = "Media Source";
            cell.Controls.Add(lblMediaSource);
            newRow.Cells.Add(cell);
            tbl.Rows.Add(newRow);

            newRow = new TableRow();
            cell = new TableCell();
            txtMediaSource = new TextBox();
            // The text after the media address's last "." picks the output. Case-insensitively,
            // wmv, mpa or mp3 get the Silverlight player, and anything else gets the placeholder
            // image linked for download: "talk.mp4" gives "mp4" and so the link. An empty address
            // counts as wmv.
            txtMediaSource.Text = (string.IsNullOrEmpty(mediaWebPart.MediaSource)) ? string.Empty : mediaWebPart.MediaSource;
            cell.Controls.Add(txtMediaSource);
            newRow.Cells.Add(cell);
            tbl.Rows.Add(newRow);

            newRow = new TableRow();
            cell = new TableCell();
            var lblPlaceHolderSource = new Label(); lblPlaceHolderSource.Text = "Placeholder Source";
            cell.Controls.Add(lblPlaceHolderSource);
            newRow.Cells.Add(cell);
            tbl.Rows.Add(newRow);

            newRow = new TableRow();
            cell = new TableCell();
            txtPlaceHolderSource = new TextBox();
            // The placeholder is passed to the player as its media image. Without the player, it
            // is the image inside the download link.
            txtPlaceHolderSource.Text = (string.IsNullOrEmpty(mediaWebPart.PlaceHolderSource)) ? string.Empty : mediaWebPart.PlaceHolderSource;
            cell.Controls.Add(txtPlaceHolderSource);
            newRow.Cells.Add(cell);
            tbl.Rows.Add(newRow);

            newRow = new TableRow();
            cell = new TableCell();
            var lblLogoWatermarkSource = new Label(); lblLogoWatermarkSource.Text = "Logo Watermark Source";
            cell.Controls.Add(lblLogoWatermarkSource);
            newRow.Cells.Add(cell);
            tbl.Rows.Add(newRow);

            newRow = new TableRow();
            cell = new TableCell();
            txtLogoWatermarkSource = new TextBox();
            txtLogoWatermarkSource.Text = (string.IsNullOrEmpty(mediaWebPart.LogoWatermarkSource)) ? string.Empty : mediaWebPart.LogoWatermarkSource;
            cell.Controls.Add(txtLogoWatermarkSource);
            newRow.Cells.Add(cell);
            tbl.Rows.Add(newRow);

            // finally, add the table to the local Controls container
            this.Controls.Add(tbl);
        }

        /// <summary>
        /// Blank boxes store empty strings, which Render treats the same as unset, so the connected
        /// or default value applies.
        /// </summary>
        public override void ApplyChanges()
        {
            base.ApplyChanges();

            mediaWebPart.MediaSource = txtMediaSource.Text;
            mediaWebPart.PlaceHolderSource = txtPlaceHolderSource.Text;
            mediaWebPart.LogoWatermarkSource = txtLogoWatermarkSource.Text;
        }
        #endregion
    }
}
