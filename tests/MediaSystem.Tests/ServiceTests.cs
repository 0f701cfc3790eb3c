using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using MediaEncoderService;
using Xunit;

namespace MediaSystem.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// The queue path of the clip that Reset makes, relative to the upload folder.
        /// </summary>
        private const string Clip = Lists.WebID + "/" + Lists.ListID + "/1/clip.avi";
        /// <summary>
        /// The URL prefix the service is expected to write for the files of item 1.
        /// </summary>
        private const string BaseUrl = "/_layouts/NetworkFileStore/UploadFolder/" + Lists.WebID + "/" + Lists.ListID + "/1";

        public ServiceTests()
        {
            Lists.Reset();
        }

        private static string Value(string attribute)
        {
            return (string)Lists.Item().Attribute(attribute);
        }

        [Fact]
        public void AddMakesThumbnailAndEncodingsAndWritesTheItem()
        {
            // No queue is set here, so the pass works the queue shipped in the data, which the
            // test expects to add the reset clip.
            Lists.RunQueue();

            foreach (string file in new[] { "Thumbnail.jpg", "clip_320x240.wmv", "clip_160x120.mp4" })
                Assert.True(File.Exists(Path.Combine(Lists.ItemFolder, file)), file);
            Assert.Equal("00:00:02", Value("Duration"));
            // A range is used because the measured length of the 2-second clip need not be exactly
            // 2.0.
            Assert.InRange(double.Parse(Value("DurationInSeconds"), System.Globalization.CultureInfo.InvariantCulture), 1.9, 2.2);
            Assert.Equal(new FileInfo(Path.Combine(Lists.ItemFolder, "clip.avi")).Length.ToString(), Value("SizeInBytes"));
            Assert.EndsWith(" KB", Value("Size"));
            Assert.Equal(BaseUrl + "/Thumbnail.jpg", Value("Thumbnail"));
            Assert.Equal(BaseUrl + "/clip.avi", Value("RssFileUrl"));
            // %7b, %7d and %40 are the URL escapes of '{', '}' and '@', so the value reads {web
            // ID}@{list ID}.
            Assert.Equal("%7b" + Lists.WebID + "%7d%40%7b" + Lists.ListID + "%7d", Value("CsId"));
            Assert.Equal("1", Value("AuthorID"));
            Assert.Equal(",2,,3,", Value("CoAuthorIds"));
            string blob = Value("NFSXmlBlob");
            Assert.Contains(">Thumbnail.jpg</File>", blob);
            Assert.Contains(">clip_320x240.wmv</File>", blob);
            // The mp4 is expected as the last File entry of the blob.
            Assert.EndsWith(">clip_160x120.mp4</File></Files>", blob);
            // A finished item is taken off the queue.
            Assert.Empty(Lists.List("Media Encoder Queue").Elements("Row"));
        }

        [Fact]
        public void AddOfAudioTakesItsDurationAndTheTypeThumbnail()
        {
            Lists.MakeMedia("song.mp3", "-f lavfi -i sine=duration=1");
            // The blob makes song.mp3 the item's primary file, so the Add below applies to it.
            Lists.Edit("Videos", l => l.Element("Row").SetAttributeValue("NFSXmlBlob", "<Files><File IsPrimary=\"true\">song.mp3</File></Files>"));
            Lists.Queue("Add", Lists.WebID + "/" + Lists.ListID + "/1/song.mp3");

            Lists.RunQueue();

            // Audio gets no frame thumbnail; the item points at the type image configured for mp3
            // instead.
            Assert.False(File.Exists(Path.Combine(Lists.ItemFolder, "Thumbnail.jpg")));
            Assert.Equal("00:00:01", Value("Duration"));
            Assert.Equal("/_layouts/images/audio.gif", Value("Thumbnail"));
            Assert.DoesNotContain(">Thumbnail.jpg<", Value("NFSXmlBlob"));
        }

        [Fact]
        public void AddOfAFileThatIsNotPrimaryLeavesTheItemAndEmptiesTheQueue()
        {
            // other.avi is not in the item's blob, so it is not the primary file.
            File.Copy(Path.Combine(Lists.ItemFolder, "clip.avi"), Path.Combine(Lists.ItemFolder, "other.avi"));
            Lists.Queue("Add", Lists.WebID + "/" + Lists.ListID + "/1/other.avi");

            Lists.RunQueue();

            // The item gets no Duration and no thumbnail is made, yet the queue row is still
            // removed.
            Assert.Null(Value("Duration"));
            Assert.False(File.Exists(Path.Combine(Lists.ItemFolder, "Thumbnail.jpg")));
            Assert.Empty(Lists.List("Media Encoder Queue").Elements("Row"));
        }

        [Fact]
        public void EncodeWritesTheWmvAndItsValues()
        {
            // The name holds 'avi' before the extension; only the extension is expected to change,
            // giving avid.wmv.
            File.Copy(Path.Combine(Lists.ItemFolder, "clip.avi"), Path.Combine(Lists.ItemFolder, "avid.avi"));
            // Two Encode items: the copy first, then the item's primary clip.
            Lists.Queue("Encode", Lists.WebID + "/" + Lists.ListID + "/1/avid.avi", Clip);

            Lists.RunQueue();

            Assert.True(File.Exists(Path.Combine(Lists.ItemFolder, "avid.wmv")));
            FileInfo wmv = new FileInfo(Path.Combine(Lists.ItemFolder, "clip.wmv"));
            Assert.True(wmv.Exists);
            // After the primary file is encoded, the item describes the wmv; its size, URL and
            // blob entry replace the avi's.
            Assert.Equal(wmv.Length.ToString(), Value("SizeInBytes"));
            Assert.Equal("00:00:02", Value("Duration"));
            Assert.Equal(BaseUrl + "/clip.wmv", Value("RssFileUrl"));
            Assert.Contains(">clip.wmv</File>", Value("NFSXmlBlob"));
            Assert.DoesNotContain(">clip.avi<", Value("NFSXmlBlob"));
            Assert.Empty(Lists.List("Media Encoder Queue").Elements("Row"));
        }

        [Fact]
        public void ThumbnailIsRegeneratedAndEnteredInTheBlobOnce()
        {
            Lists.Queue("Thumbnail", Clip);
            Lists.RunQueue();
            Lists.Queue("Thumbnail", Clip);
            Lists.RunQueue();

            Assert.True(File.Exists(Path.Combine(Lists.ItemFolder, "Thumbnail.jpg")));
            Assert.Equal(BaseUrl + "/Thumbnail.jpg", Value("Thumbnail"));
            // Splitting on the entry and skipping the first piece leaves one piece per occurrence,
            // so a single piece means the second run did not add the entry again; 0 is
            // StringSplitOptions.None.
            Assert.Single(Value("NFSXmlBlob").Split(new[] { ">Thumbnail.jpg<" }, 0).Skip(1));
            Assert.Empty(Lists.List("Media Encoder Queue").Elements("Row"));
        }

        [Fact]
        public void ItemWithoutConfigurationIsSkippedAndStaysQueued()
        {
            Lists.Queue("Add", "00000000-0000-0000-0000-000000000000/" + Lists.ListID + "/1/clip.avi");

            Lists.RunQueue();

            // The item stays queued, the Videos item is untouched and the reason goes to the queue
            // log.
            Assert.Single(Lists.List("Media Encoder Queue").Elements("Row"));
            Assert.Null(Value("Duration"));
            Assert.Contains("No external store is configured", File.ReadAllText(Lists.QueueLogFile));
        }

        [Fact]
        public void FailedItemIsLoggedAndTheNextStillRuns()
        {
            // The missing file comes first, so the test can see that the second item is still
            // processed.
            Lists.Queue("Encode", Lists.WebID + "/" + Lists.ListID + "/1/missing.avi", Clip);

            Lists.RunQueue();

            // Only the failed item is left on the queue.
            XElement left = Lists.List("Media Encoder Queue").Elements("Row").Single();
            Assert.EndsWith("missing.avi", (string)left.Attribute("FilePath"));
            Assert.True(File.Exists(Path.Combine(Lists.ItemFolder, "clip.wmv")));
            Assert.Contains("Error[Encode]", File.ReadAllText(Lists.QueueLogFile));
        }

        [Fact]
        public void StartedServiceWorksThroughTheQueueOnItsTimerUntilStopped()
        {
            // Resets with an interval of 1 so the started service's timer works the queue during
            // the test.
            Lists.Reset("1");
            var service = new MediaEncoderService.MediaEncoderService();

            service.DoStart();
            Assert.True(service.Running);
            // Polls every 200 ms until the queue is empty, giving up after 100 tries, about 20
            // seconds.
            for (int i = 0; i < 100 && Lists.List("Media Encoder Queue").Elements("Row").Any(); i++)
                Thread.Sleep(200);
            service.DoStop();

            Assert.False(service.Running);
            Assert.Empty(Lists.List("Media Encoder Queue").Elements("Row"));
            Assert.Equal("00:00:02", Value("Duration"));
        }
    }
}
