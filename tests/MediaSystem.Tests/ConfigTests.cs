using System.Linq;
using System.Xml.Linq;
using MediaEncoderService;
using Xunit;

namespace MediaSystem.Tests
{
    public class ConfigTests
    {
        public ConfigTests()
        {
            Lists.Reset();
        }

        [Fact]
        public void ConfigurationIsLoadedAndReloaded()
        {
            MEConfig config = new MEConfig();

            Assert.Equal("http://127.0.0.1:8712/sites/media", config.ConfigurationList.GetValueByKey(Constants.MediaEncoderMonitorWeb));
            Assert.Equal("/_layouts/images/audio.gif", config.GetThumbnail("MP3"));
            Assert.Equal("/_layouts/images/media.gif", config.GetThumbnail("avi"));
            Assert.Equal("Videos", config.ExternalStores.GetValueByKey(MEConfig.GetKey(Lists.WebID, Lists.ListID)).ListName);
            Assert.Equal(2, config.AutoEncode.GetValuesByKey("Videos").Length);
            // Nothing has changed since the constructor loaded the lists, so Update is expected to
            // report no change.
            Assert.False(config.Update());

            // Both edits go straight to the data file; the server reloads that file on every
            // request, so the next Update sees them.
            Lists.Config(Constants.MediaEncoderFileTypeThumbnail, "mp3:/img/sound.gif");
            Lists.Edit(Constants.AutoEncodeList, l => l.Elements("Row").First().Remove());

            Assert.True(config.Update());
            Assert.Equal("/img/sound.gif", config.GetThumbnail("mp3"));
            // Removing the first auto-encode row leaves one of the two Videos values.
            Assert.Single(config.AutoEncode.GetValuesByKey("Videos"));
        }

        [Fact]
        public void FailedRequestReturnsFalseAndKeepsTheValues()
        {
            MEConfigWebService configuration = new MEConfigWebService();
            Assert.True(configuration.Update("http://127.0.0.1:8712/sites/media", "Media Encoder Configuration"));

            // A list title that has no list at that web makes the server answer with a SOAP fault;
            // this call and the update of item 9 are each expected to give false.
            Assert.False(configuration.Update("http://127.0.0.1:8712/sites/media", "No Such List"));
            Assert.False(new ListWebService("http://127.0.0.1:8712/sites/media").UpdateListItem("9", "Media Encoder Queue", "<Field Name=\"ID\">9</Field>"));

            // The values loaded by the first, successful Update are still there after the failed
            // calls.
            Assert.Equal("60", configuration.GetValueByKey(Constants.MediaEncoderConfigInterval));
        }
    }
}
