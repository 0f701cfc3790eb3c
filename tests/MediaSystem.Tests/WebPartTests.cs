/*
 * Renders pages holding the media web parts through a shared PageHost and checks the HTML they
 * produce. The checks cover the initParams and source of each Silverlight player, the download
 * link for files that are not played, and one script manager per page. They also cover the tool
 * parts with their text boxes and the cell-consumer connection of MediaWebPart_Old. Helpers pull
 * initParams values and tool-part names out of the HTML with regular expressions. Show writes
 * values seen while the page is built into the page, so the assertions find them in the output.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebPartPages.Communication;
using Microsoft.Silverlight;
using WebPartsExample;
using Xunit;

namespace MediaSystem.Tests
{
    /// <summary>
    /// Each page is built inside the ASP.NET application domain, so the builds capture nothing and
    /// show what they observe in the page.
    /// </summary>
    public class WebPartTests
    {
        /// <summary>
        /// Made on the first Render and then shared by every test in this class.
        /// </summary>
        private static PageHost host;

        private static string Render(System.Action<Page> build)
        {
            if (host == null)
                host = PageHost.Create();
            return host.Render(build);
        }

        private static void Show(Page page, string text)
        {
            page.Form.Controls.Add(new LiteralControl("[" + text + "]"));
        }

        private static string InitParams(string html)
        {
            // Joins the value of every initParams param in page order with '|', so three players
            // give three values in the order they were added.
            return string.Join("|", Regex.Matches(html, "name=\"initParams\" value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        private static string ToolParts(string html)
        {
            // Takes the word in parentheses from each 'Tool part: ... (Name)' paragraph and joins
            // them with commas, giving the tool parts in render order.
            return string.Join(",", Regex.Matches(html, @"<p>Tool part: [^<]* \((\w+)\)</p>").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        private static List<TextBox> Boxes(Control toolPart)
        {
            // The result is not used; FindControl first makes the control create its children, so
            // Controls[0] exists below.
            toolPart.FindControl("none");
            List<TextBox> boxes = new List<TextBox>();
            // The first child is taken to be the table; text boxes are collected row by row and
            // cell by cell, so their order is the order of the fields on screen.
            foreach (TableRow row in ((Table)toolPart.Controls[0]).Rows)
                boxes.AddRange(row.Cells.Cast<TableCell>().SelectMany(c => c.Controls.OfType<TextBox>()));
            return boxes;
        }

        [Fact]
        public void V2PlayerTakesTheMediaFieldAndConnectedValuesOverStaticOnes()
        {
            string html = Render(page =>
            {
                // Only static values: this player gets them as they are, with an empty LogoUrl.
                MediaWebPartv2 plain = new MediaWebPartv2();
                plain.Width = "400";
                plain.Height = "300";
                plain.MediaSource = "http://portal/clip.wmv";
                plain.PlaceHolderSource = "http://portal/clip.jpg";
                page.Form.Controls.Add(plain);

                DataTable table = new DataTable();
                table.Columns.Add("@MediaUrl");
                table.Columns.Add("@DownloadUrl");
                table.Columns.Add("@ImageUrl");
                // The media and image cells hold a URL, a comma and a description; the expected
                // initParams keep only the URL.
                table.Rows.Add("http://portal/talk.mp3, Talk", "http://portal/get?talk.mp3", "http://portal/talk.jpg, Picture");
                MediaWebPartv2 connected = new MediaWebPartv2();
                connected.MediaSource = "http://portal/static.wmv";
                connected.PlaceHolderSource = "http://portal/static.jpg";
                connected.LogoWatermarkSource = "http://portal/logo.png";
                // Property names are given both with and without the '@' of the column names; the
                // expected output shows that each finds its column.
                connected.MediaUrlPropertyName = "MediaUrl";
                connected.DownloadUrlPropertyName = "@DownloadUrl";
                connected.ImageUrlPropertyName = "ImageUrl";
                // Connected values win over static ones; the logo has no property name here, so
                // its static value is kept.
                connected.SetConnectionInterface(new RowProvider(table));
                page.Form.Controls.Add(connected);

                MediaWebPartv2 noRow = new MediaWebPartv2();
                noRow.MediaSource = "http://portal/static.mp3";
                noRow.MediaUrlPropertyName = "MediaUrl";
                // Clone copies the columns but no rows, so with no row the part falls back to its
                // static media and an empty image.
                noRow.SetConnectionInterface(new RowProvider(table.Clone()));
                page.Form.Controls.Add(noRow);
            });

            Assert.Equal("MediaFileUrl=http://portal/clip.wmv,MediaImageUrl=http://portal/clip.jpg,LogoUrl=" +
                "|MediaFileUrl=http://portal/talk.mp3,MediaImageUrl=http://portal/talk.jpg,LogoUrl=http://portal/logo.png" +
                "|MediaFileUrl=http://portal/static.mp3,MediaImageUrl=,LogoUrl=", InitParams(html));
            // The .xap path is resolved against the application path /portal.
            Assert.Contains("<param name=\"source\" value=\"/portal/ClientBin/SilverlightMediaPlayer2/SilverlightMediaPlayer2.xap\">", html);
            // Width and height of 400 and 300 come out in pixels.
            Assert.Contains("width=\"400px\" height=\"300px\"", html);
        }

        [Fact]
        public void V2WithAnotherFileRendersTheDownloadLinkAtFourFifthsOfItsSize()
        {
            string html = Render(page =>
            {
                MediaWebPartv2 unsized = new MediaWebPartv2();
                // A pdf is not played; the part renders a download link around its placeholder
                // image.
                unsized.MediaSource = "http://portal/paper.pdf";
                unsized.PlaceHolderSource = "http://portal/paper.png";
                page.Form.Controls.Add(unsized);
                MediaWebPartv2 sized = new MediaWebPartv2();
                // 500 by 250 gives a link image of 400 by 200, four fifths of each side.
                sized.Width = "500";
                sized.Height = "250";
                sized.MediaSource = "http://portal/paper.pdf";
                page.Form.Controls.Add(sized);
                MediaWebPartv2 script = new MediaWebPartv2();
                // A javascript: source is expected to come out as a link to '#'.
                script.MediaSource = "javascript:void(0)";
                page.Form.Controls.Add(script);
            });

            // Without a size the link image is 320 by 240.
            Assert.Contains("<a href=\"http://portal/paper.pdf\"><image src=\"http://portal/paper.png\" alt=\"Click to Download Item\" width=\"320\" height=\"240\" /></a>", html);
            Assert.Contains("width=\"400\" height=\"200\"", html);
            Assert.Contains("<a href=\"#\">", html);
            Assert.DoesNotContain("href=\"javascript", html);
            // None of these parts renders a player object.
            Assert.DoesNotContain("<object", html);
        }

        [Fact]
        public void AfterAMissingMatchGivesTheWholeSource()
        {
            // After is looked up by reflection in the part's assembly by its three parameter
            // types: source, match and a flag.
            MethodInfo after = typeof(MediaWebPartv2).Assembly.GetType("Microsoft.Silverlight.ExtensionMethods")
                .GetMethod("After", new[] { typeof(string), typeof(string), typeof(bool) });

            // With no '://' in the source, the whole source comes back.
            Assert.Equal("clip.wmv", after.Invoke(null, new object[] { "clip.wmv", "://", true }));
            // With the match present, the text after it comes back.
            Assert.Equal("wmv", after.Invoke(null, new object[] { "clip.wmv", ".", false }));
        }

        [Fact]
        public void V2AddsAScriptManagerOnlyWhereThePageHasNone()
        {
            string withoutOwn = Render(page =>
            {
                page.Form.Controls.Add(new MediaWebPartv2());
                page.Form.Controls.Add(new MediaWebPartv2());
            });
            string withOwn = Render(page =>
            {
                page.Form.Controls.Add(new ScriptManager());
                page.Form.Controls.Add(new MediaWebPartv2());
            });

            // Either way the page holds exactly one Sys.Application.initialize script: two parts
            // do not add a second one, and a page's own ScriptManager gets no extra one beside it.
            Assert.Single(Regex.Matches(withoutOwn, "Sys.Application.initialize"));
            Assert.Equal(2, Regex.Matches(withoutOwn, "<object").Count);
            Assert.Single(Regex.Matches(withOwn, "Sys.Application.initialize"));
            Assert.Single(Regex.Matches(withOwn, "<object"));
        }

        [Fact]
        public void MediaWebPartRendersThePlayerFromItsToolPartValues()
        {
            string html = Render(page =>
            {
                MediaWebPart part = new MediaWebPart();
                part.MediaSource = "http://portal/old.wmv";
                // AddWithToolPane places the part with its tool pane and returns the tool parts,
                // the part's own first.
                ToolPart[] toolParts = Program.AddWithToolPane(page, part);
                List<TextBox> boxes = Boxes(toolParts[0]);
                // Before anything is typed, the boxes show the part's current MediaSource and an
                // empty image URL.
                Show(page, string.Join(",", boxes.Select(b => b.Text)));

                boxes[0].Text = "http://portal/new.wmv";
                boxes[1].Text = "http://portal/new.jpg";
                // ApplyChanges copies the typed URLs into the part, which then renders them in its
                // initParams.
                toolParts[0].ApplyChanges();
            });

            Assert.Equal("MediaToolPart,WebPartToolPart,CustomPropertyToolPart", ToolParts(html));
            Assert.Contains("[http://portal/old.wmv,]", html);
            // This part's initParams carry only the file and image keys, with no LogoUrl.
            Assert.Equal("MediaFileUrl=http://portal/new.wmv,MediaImageUrl=http://portal/new.jpg", InitParams(html));
        }

        [Fact]
        public void V2ToolPartsShowThePartsValuesAndApplyTypedOnes()
        {
            string html = Render(page =>
            {
                MediaWebPartv2 part = new MediaWebPartv2();
                part.MediaSource = "a.wmv";
                part.PlaceHolderSource = "a.jpg";
                part.LogoWatermarkSource = "logo.png";
                part.MediaUrlPropertyName = "@Media";
                part.ImageUrlPropertyName = "Image";
                ToolPart[] toolParts = Program.AddWithToolPane(page, part);
                // The two tool parts together hold seven boxes: MediaSource, PlaceHolderSource and
                // LogoWatermarkSource, then the four property names, MediaUrl, DownloadUrl,
                // ImageUrl and LogoWatermark.
                List<TextBox> boxes = Boxes(toolParts[0]).Concat(Boxes(toolParts[1])).ToList();
                Show(page, string.Join(",", boxes.Select(b => b.Text)));

                for (int i = 0; i < boxes.Count; i++)
                    boxes[i].Text = "typed" + i;
                toolParts[0].ApplyChanges();
                toolParts[1].ApplyChanges();
                Show(page, string.Join(",", part.MediaSource, part.PlaceHolderSource, part.LogoWatermarkSource,
                    part.MediaUrlPropertyName, part.DownloadUrlPropertyName, part.ImageUrlPropertyName, part.LogoWatermarkPropertyName));
            });

            Assert.Equal("MediaStaticToolPart,MediaConnectionToolPart,WebPartToolPart,CustomPropertyToolPart", ToolParts(html));
            // The boxes show the part's values as set, '@' included, with empty text for unset
            // names.
            Assert.Contains("[a.wmv,a.jpg,logo.png,@Media,,Image,]", html);
            // Each typed value lands in the property of its own box.
            Assert.Contains("[typed0,typed1,typed2,typed3,typed4,typed5,typed6]", html);
        }

        [Fact]
        public void OldPartConnectsAsCellConsumerAndTakesTheCell()
        {
            string html = Render(page =>
            {
                MediaWebPart_Old part = new MediaWebPart_Old();
                page.Form.Controls.Add(part);
                // EnsureInterfaces registers the part itself under MyCellConsumerInterface.
                part.EnsureInterfaces();
                Show(page, "registered " + (part.RegisteredInterfaces["MyCellConsumerInterface"] == part));
                CellConsumerInitEventArgs init = (CellConsumerInitEventArgs)part.GetInitEventArgs("MyCellConsumerInterface");
                // The init arguments name the field MediaURL, shown as Media URL; an interface the
                // part does not have gives null.
                Show(page, init.FieldName + "/" + init.FieldDisplayName + "/" + (part.GetInitEventArgs("OtherInterface") == null));

                CellProvider early = new CellProvider();
                part.CellConsumerInit += early.CellConsumerInit;
                // Before any connection PartCommunicationInit raises no CellConsumerInit, so the
                // handler attached above is not called.
                part.PartCommunicationInit();
                Show(page, "before connecting: " + (early.ConsumerFieldDisplayName ?? "no init"));

                CellProvider provider = new CellProvider();
                provider.Title = "Links & Media";
                part.RegisteredInterfaces.Clear();
                // The path is passed with backslashes; the part is expected to store it with
                // forward slashes.
                provider.Connect(part, "MyCellConsumerInterface", @"media\clips\talk.wmv");
                Show(page, "connected: " + provider.ConsumerFieldDisplayName);
                foreach (string field in new[] { "_connectedWebPartTitle", "_connectedField", "_connectedValue" })
                    Show(page, field + "=" + typeof(MediaWebPart_Old).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(part));
            });

            Assert.Contains("[registered True]", html);
            Assert.Contains("[MediaURL/Media URL/True]", html);
            Assert.Contains("[before connecting: no init]", html);
            Assert.Contains("[connected: Media URL]", html);
            Assert.Contains("[_connectedWebPartTitle=Links &amp; Media]", html);
            Assert.Contains("[_connectedField=Media URL]", html);
            Assert.Contains("[_connectedValue=media/clips/talk.wmv]", html);
        }
    }
}
