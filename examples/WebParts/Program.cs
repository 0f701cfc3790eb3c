/*
 * Builds one page in an ASP.NET host, puts four media web parts on it, each set up a different
 * way, and writes the rendered HTML to the console. Build runs while the page initializes, and
 * each part goes through AddWithToolPane. One connected part is fed from a RowProvider over a
 * one-row table and another from a CellProvider.
 */
using System;
using System.Data;
using System.Web.UI;
using Microsoft.Silverlight;
using Microsoft.SharePoint.WebPartPages;

namespace WebPartsExample
{
    /// <summary>
    /// Prints the HTML of a page holding each web part, followed by each part's tool parts.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Console.WriteLine(PageHost.Create().Render(Build));
        }

        private static void Build(Page page)
        {
            MediaWebPartv2 staticPlayer = new MediaWebPartv2();
            staticPlayer.Width = "400";
            staticPlayer.Height = "300";
            staticPlayer.MediaSource = "http://portal/media/clip.wmv";
            staticPlayer.PlaceHolderSource = "http://portal/media/clip.jpg";
            staticPlayer.LogoWatermarkSource = "http://portal/media/logo.png";
            AddWithToolPane(page, staticPlayer);

            // One row under '@'-prefixed columns; RowProvider hands this row to the player.
            DataTable table = new DataTable();
            table.Columns.Add("@MediaUrl");
            table.Columns.Add("@DownloadUrl");
            table.Columns.Add("@ImageUrl");
            table.Rows.Add("http://portal/media/talk.mp3, Talk", "http://portal/download.aspx?file=talk.mp3", "http://portal/media/talk.jpg");
            MediaWebPartv2 connectedPlayer = new MediaWebPartv2();
            // The property names are given both with and without the '@' that the table's columns
            // carry.
            connectedPlayer.MediaUrlPropertyName = "MediaUrl";
            connectedPlayer.DownloadUrlPropertyName = "@DownloadUrl";
            connectedPlayer.ImageUrlPropertyName = "ImageUrl";
            connectedPlayer.SetConnectionInterface(new RowProvider(table));
            AddWithToolPane(page, connectedPlayer);

            MediaWebPart player = new MediaWebPart();
            player.Width = "320";
            player.Height = "240";
            player.MediaSource = "http://portal/media/clip.wmv";
            player.PlaceHolderSource = "http://portal/media/clip.jpg";
            AddWithToolPane(page, player);

            MediaWebPart_Old oldPlayer = new MediaWebPart_Old();
            // The old part goes on the page before Connect, which calls its EnsureInterfaces and
            // looks up the interface it registered as MyCellConsumerInterface.
            AddWithToolPane(page, oldPlayer);
            CellProvider cells = new CellProvider();
            cells.Title = "Media Links";
            cells.Connect(oldPlayer, "MyCellConsumerInterface", @"media\clips\clip.wmv");
            // ConsumerFieldDisplayName stays null, and prints as empty, unless the part raised
            // CellConsumerInit during Connect.
            page.Form.Controls.Add(new LiteralControl(string.Format("<p>Old part connected to '{0}', asking for '{1}'</p>", cells.Title, cells.ConsumerFieldDisplayName)));
        }

        /// <summary>
        /// Adds the part to the form, and after it a tool pane with the part's tool parts, each
        /// followed by its title and type.
        /// </summary>
        public static ToolPart[] AddWithToolPane(Page page, Microsoft.SharePoint.WebPartPages.WebPart part)
        {
            page.Form.Controls.Add(part);
            ToolPane pane = new ToolPane();
            // SelectedWebPart is set before the tool parts are added, so each tool part's
            // ParentToolPane leads to the part being edited.
            pane.SelectedWebPart = part;
            page.Form.Controls.Add(pane);
            ToolPart[] toolParts = part.GetToolParts();
            foreach (ToolPart toolPart in toolParts)
            {
                pane.Controls.Add(toolPart);
                pane.Controls.Add(new LiteralControl(string.Format("<p>Tool part: {0} ({1})</p>", toolPart.Title, toolPart.GetType().Name)));
            }
            return toolParts;
        }
    }
}
