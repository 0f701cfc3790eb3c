/*
 * Reads Page.xaml and its code-behind from the player's source folder and checks that they agree.
 * Each element the code reaches through this. must carry the expected x:Name and element type,
 * both sliders must span 0 to 1, and the XAML's Click and ValueChanged handlers must appear in a
 * fixed order with matching methods. It also checks the x:Class of Page and App.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace MediaSystem.Tests
{
    /// <summary>
    /// The Silverlight player is not built here, so its XAML is checked against its code-behind.
    /// </summary>
    public class XamlTests
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        /// <summary>
        /// Climbs three directories up from the test output directory, so the test depends on where
        /// the build puts its output.
        /// </summary>
        private static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "SilverlightMediaPlayer2");

        [Fact]
        public void PageXamlDeclaresEveryElementAndHandlerThatTheCodeUses()
        {
            XDocument page = XDocument.Load(Path.Combine(Folder, "Page.xaml"));
            string code = File.ReadAllText(Path.Combine(Folder, "Page.xaml.cs"));
            // Elements without x:Name are left out, and a duplicate x:Name makes ToDictionary
            // throw, which fails the test.
            Dictionary<string, XElement> named = page.Descendants().Where(e => e.Attribute(X + "Name") != null).ToDictionary(e => (string)e.Attribute(X + "Name"));

            var types = new Dictionary<string, string> {
                { "VideoWindow", "MediaElement" }, { "VideoImage", "Image" }, { "LogoImage", "Image" },
                { "ErrorText", "TextBlock" }, { "CurrentPosition", "TextBlock" }, { "CurrentDuration", "TextBlock" },
                { "ProgressSlider", "Slider" }, { "VolumeSlider", "Slider" }, { "PlayPath", "Path" }, { "PauseSymbol", "Path" },
                { "SoundWaves", "Path" }, { "DownloadProgress", "Rectangle" }, { "CenterColumn", "ColumnDefinition" } };
            // Only accesses of the form this.Name. are caught, so a name used without a following
            // dot goes unchecked.
            foreach (Match used in Regex.Matches(code, @"this\.([A-Z]\w*)\."))
                Assert.Contains(used.Groups[1].Value, types.Keys);
            foreach (var type in types)
                Assert.Equal(type.Value, named[type.Key].Name.LocalName);
            foreach (string slider in new[] { "ProgressSlider", "VolumeSlider" })
                Assert.Equal("0,1", (string)named[slider].Attribute("Minimum") + "," + (string)named[slider].Attribute("Maximum"));
            // The grandparent must be a Button, allowing one container such as a Canvas between
            // the Button and the Path.
            Assert.Equal("Button", named["PlayPath"].Parent.Parent.Name.LocalName);
            Assert.Equal("Button", named["SoundWaves"].Parent.Parent.Name.LocalName);

            string[] handlers = page.Descendants().Attributes().Where(a => a.Name == "Click" || a.Name == "ValueChanged").Select(a => a.Value).ToArray();
            // The comparison is ordered, so reordering the handlers in the XAML or adding one
            // fails the test.
            Assert.Equal(new[] { "PlayPauseButton_Click", "MuteButton_Click", "VolumeSlider_ValueChanged", "FullscreenButton_Click" }, handlers);
            foreach (string handler in handlers)
                Assert.Matches(@"void " + handler + @"\(object sender, \w+", code);

            Assert.Equal("SilverlightMediaPlayer2.Page", (string)page.Root.Attribute(X + "Class"));
            Assert.Equal("SilverlightMediaPlayer2.App", (string)XDocument.Load(Path.Combine(Folder, "App.xaml")).Root.Attribute(X + "Class"));
        }
    }
}
