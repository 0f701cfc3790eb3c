/*
 * Provides the tool pane editor for a MediaWebPart, letting a page editor set its media and
 * placeholder addresses. OnInit takes the web part selected in the parent tool pane and must run
 * before CreateChildControls, which reads that part's values. CreateChildControls builds a two-row
 * table of labelled text boxes prefilled from the part. ApplyChanges writes the box text back to
 * the part.
 */
namespace Microsoft.Silverlight
{
    using Microsoft.SharePoint.WebControls;
    using Microsoft.SharePoint.WebPartPages;
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public class MediaToolPart : ToolPart
    {
        private MediaWebPart mediaWebPart;
        private TextBox txtMediaSource;
        /// <summary>
        /// Kept as fields so ApplyChanges can read what the editor typed after CreateChildControls
        /// has built the boxes.
        /// </summary>
        private TextBox txtPlaceHolderSource;

        protected override void CreateChildControls()
        {
            Table table = new Table();
            table.Width = Unit.Percentage(100.0);
            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            Label label = new Label();
            label.Text = "Media Source";
            cell.Controls.Add(label);
            row.Cells.Add(cell);
            cell = new TableCell();
            this.txtMediaSource = new TextBox();
            // A null source shows as an empty box, so saving without edits stores "" rather than
            // null.
            this.txtMediaSource.Text = string.IsNullOrEmpty(this.mediaWebPart.MediaSource) ? string.Empty : this.mediaWebPart.MediaSource;
            cell.Controls.Add(this.txtMediaSource);
            row.Cells.Add(cell);
            table.Rows.Add(row);
            row = new TableRow();
            cell = new TableCell();
            label = new Label();
            label.Text = "Placeholder Source";
            cell.Controls.Add(label);
            row.Cells.Add(cell);
            cell = new TableCell();
            this.txtPlaceHolderSource = new TextBox();
            this.txtPlaceHolderSource.Text = string.IsNullOrEmpty(this.mediaWebPart.PlaceHolderSource) ? string.Empty : this.mediaWebPart.PlaceHolderSource;
            cell.Controls.Add(this.txtPlaceHolderSource);
            row.Cells.Add(cell);
            table.Rows.Add(row);
            this.Controls.Add(table);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.Title = "Silverlight Media Player";
            // The selected part must be a MediaWebPart; otherwise the cast gives null and the
            // later reads of this field fail.
            this.mediaWebPart = base.ParentToolPane.SelectedWebPart as MediaWebPart;
        }

        public override void ApplyChanges()
        {
            // Both text boxes are copied without checks, so an emptied box clears the stored
            // address.
            base.ApplyChanges();
            this.mediaWebPart.MediaSource = this.txtMediaSource.Text;
            this.mediaWebPart.PlaceHolderSource = this.txtPlaceHolderSource.Text;
        }
    }
}
