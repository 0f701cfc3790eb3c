/*
 * Builds the tool pane section where an editor names the provider fields that feed the connected
 * media web part, and saves those names back onto it. OnInit finds the web part being edited,
 * CreateChildControls fills one text box per field from its current name, and ApplyChanges copies
 * the four boxes back into the web part's property-name settings. At render time the web part adds
 * a leading "@" to each name if it lacks one and looks it up in the connected row's schema,
 * ignoring case. A non-empty value found there wins over the matching static setting.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;

namespace Microsoft.Silverlight
{
    /// <summary>
    ///  ToolPart for the web part connection field names
    /// </summary>
    public class MediaConnectionToolPart : Microsoft.SharePoint.WebPartPages.ToolPart
    {
        #region Private Variables

        /// <summary>
        /// The web part under edit, shared by all three overrides; the as cast leaves it null when
        /// the selected web part is of another type.
        /// </summary>
        private MediaWebPartv2 mediaWebPart;
        /// <summary>
        /// One box per property-name setting. CreateChildControls creates them and ApplyChanges
        /// reads them back, so the controls must be built before changes are applied.
        /// </summary>
        private TextBox txtMediaUrlProp;
        private TextBox txtDownloadUrlProp;
        private TextBox txtImageUrlProp;
        private TextBox txtLogoUrlProp;


        #endregion

        #region Overrides
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            this.Title = "Web Part Connection Data";

            // Get the currently selected WebPart and typecast to MediaWebPartv2
            mediaWebPart = this.ParentToolPane.SelectedWebPart as MediaWebPartv2;
        }

        /// <summary>
        /// Lays out a single-column table of alternating rows, a label and then its text box, in
        /// the order media, download, image, logo.
        /// </summary>
        protected override void CreateChildControls()
        {
            // set up the local controls for the toolpart
            TableCell cell;
            Table tbl = new Table();
            tbl.Width = Unit.Percentage(100);

            TableRow newRow = new TableRow();
            cell = new TableCell();
            var lblMediaUrlProp = new Label(); lblMediaUrlProp.Text = "Media URL Field";
            cell.Controls.Add(lblMediaUrlProp);
            newRow.Cells.Add(cell);
            tbl.Rows.Add(newRow);

            newRow = new TableRow();
            cell = new TableCell();
            txtMediaUrlProp = new TextBox();
            // A null or empty setting shows as an empty box, so saving it unchanged stores an
            // empty string rather than null. For that field GetRowData then looks up "@" alone,
            // and the field's connected value is left as it was.
            txtMediaUrlProp.Text = (string.IsNullOrEmpty(mediaWebPart.MediaUrlPropertyName)) ? string.Empty : mediaWebPart.MediaUrlPropertyName;
            cell.Controls.Add(txtMediaUrlProp);
            newRow.Cells.Add(cell);
            tbl.Rows.Add(newRow);

            newRow = new TableRow();
            cell = new TableCell();
            // The download field, when set, replaces the media address in the download link; the
            // player still gets the media address.
            var lblDownloadUrlProp = new Label(); lblDownloadUrlProp.Text = "Download Tracking URL Field";
            cell.Controls.Add(lblDownloadUrlProp);
            newRow.Cells.Add(cell);
            tbl.Rows.Add(newRow);

            newRow = new TableRow();
            cell = new TableCell();
            txtDownloadUrlProp = new TextBox();
            txtDownloadUrlProp.Text = (string.IsNullOrEmpty(mediaWebPart.DownloadUrlPropertyName)) ? string.Empty : mediaWebPart.DownloadUrlPropertyName;
            cell.Controls.Add(txtDownloadUrlProp);
            newRow.Cells.Add(cell);
            tbl.Rows.Add(newRow);

            newRow = new TableRow();
            cell = new TableCell();
            var lblImageUrlProp = new Label(); lblImageUrlProp.Text = "Image URL Field";
            cell.Controls.Add(lblImageUrlProp);
            newRow.Cells.Add(cell);
            tbl.Rows.Add(newRow);

            newRow = new TableRow();
            cell = new TableCell();
            txtImageUrlProp = new TextBox();
            txtImageUrlProp.Text = (string.IsNullOrEmpty(mediaWebPart.ImageUrlPropertyName)) ? string.Empty : mediaWebPart.ImageUrlPropertyName;
            cell.Controls.Add(txtImageUrlProp);
            newRow.Cells.Add(cell);
            tbl.Rows.Add(newRow);

            newRow = new TableRow();
            cell = new TableCell();
            var lblLogoUrlProp = new Label(); lblLogoUrlProp.Text = "Logo Watermark URL Field";
            cell.Controls.Add(lblLogoUrlProp);
            newRow.Cells.Add(cell);
            tbl.Rows.Add(newRow);

            newRow = new TableRow();
            cell = new TableCell();
            txtLogoUrlProp = new TextBox();
            txtLogoUrlProp.Text = (string.IsNullOrEmpty(mediaWebPart.LogoWatermarkPropertyName)) ? string.Empty : mediaWebPart.LogoWatermarkPropertyName;
            cell.Controls.Add(txtLogoUrlProp);
            newRow.Cells.Add(cell);
            tbl.Rows.Add(newRow);

            // finally, add the table to the local Controls container
            this.Controls.Add(tbl);
        }

        /// <summary>
        /// Runs the base handling first, then writes each box's text over its matching setting,
        /// blank boxes included.
        /// </summary>
        public override void ApplyChanges()
        {
            base.ApplyChanges();

            mediaWebPart.MediaUrlPropertyName = txtMediaUrlProp.Text;
            mediaWebPart.DownloadUrlPropertyName = txtDownloadUrlProp.Text;
            mediaWebPart.ImageUrlPropertyName = txtImageUrlProp.Text;
            mediaWebPart.LogoWatermarkPropertyName = txtLogoUrlProp.Text;

        }
        #endregion
    }
}
