/*
 * Gives every test the same starting state. It rebuilds a temporary folder and copies the shipped
 * lists.xml into it, with the port changed from 8711 to 8712 and the upload path pointed at that
 * folder. It also makes a short test clip with ffmpeg and starts one ListsServer on that file the
 * first time it is needed. The other helpers read and rewrite the same data file, which the server
 * loads afresh on each request, so each side sees the other's edits. All tests share one folder,
 * file and port, so the assembly turns off parallel test runs.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SharePointLists;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MediaSystem.Tests
{
    /// <summary>
    /// A fresh copy of the stand-in's shipped data for each test, on the test port and with the
    /// monitor path in a temporary folder holding the queued clip.
    /// </summary>
    public static class Lists
    {
        public const string WebID = "6f1c2a5e-3b7d-4c21-9a0e-2d5b8f4e7a10";
        public const string ListID = "b2e4d6f8-1a3c-4e5f-8a7b-9c0d1e2f3a4b";
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "MediaSystemTests");
        public static readonly string Upload = Path.Combine(Root, "Upload");
        /// <summary>
        /// Upload/webID/listID/1 is the folder that holds the files of item 1 of that list.
        /// </summary>
        public static readonly string ItemFolder = Path.Combine(Upload, WebID, ListID, "1");
        private static readonly string DataFile = Path.Combine(Root, "lists.xml");
        public static readonly string LogFolder = Path.GetDirectoryName(typeof(MediaEncoderService.Logger).Assembly.Location);
        public static readonly string QueueLogFile = Path.Combine(LogFolder, MediaEncoderService.Constants.QueueLog);
        /// <summary>
        /// Created on the first Reset and kept for the life of the test process; later resets only
        /// replace the file it reads.
        /// </summary>
        private static ListsServer server;

        public static void Reset(string queueInterval = "3600")
        {
            // Deleting the whole folder first drops any encodings and thumbnails a previous test
            // left behind.
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            Directory.CreateDirectory(ItemFolder);
            // File.Delete does nothing when the log file is absent, so the first run needs no
            // check.
            File.Delete(QueueLogFile);
            // The data is copied from the lists.xml beside the test assembly; the port is changed
            // to the one this server listens on, and the shipped upload path becomes this run's
            // Upload folder.
            File.WriteAllText(DataFile, File.ReadAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "lists.xml")).Replace("127.0.0.1:8711", "127.0.0.1:8712").Replace("/tmp/MediaEncoder/Upload", Upload));
            // Tests that run the queue by hand keep the default of 3600; the timer test passes 1
            // so the started service works the queue on its own.
            Config("MediaEncoder.WebServiceInterval", queueInterval);
            // Makes a 2-second 160x120 clip at 10 frames a second with a sine tone; -shortest ends
            // the file with the shorter of the two streams.
            MakeMedia("clip.avi", "-f lavfi -i testsrc=duration=2:size=160x120:rate=10 -f lavfi -i sine=duration=2 -shortest");

            if (server == null)
            {
                server = new ListsServer(8712, DataFile);
                server.Start();
            }
        }

        public static void MakeMedia(string name, string input)
        {
            // -y overwrites an existing file and -nostdin stops ffmpeg from reading the console;
            // waiting for exit means the file is complete before the test uses it.
            Process.Start(new ProcessStartInfo("ffmpeg", string.Format("-nostdin -v error -y {0} {1}", input, Path.Combine(ItemFolder, name))) { UseShellExecute = false }).WaitForExit();
        }

        public static XElement List(string title)
        {
            // Loads the file anew on each call, so it shows what the server last saved; First
            // throws when no list has that title.
            return XDocument.Load(DataFile).Descendants("List").First(l => (string)l.Attribute("Title") == title);
        }

        public static XElement Item()
        {
            // The first row of Videos is the item the service tests check.
            return List("Videos").Element("Row");
        }

        /// <summary>
        /// Edits one list of the data file in place.
        /// </summary>
        public static void Edit(string title, System.Action<XElement> change)
        {
            XDocument data = XDocument.Load(DataFile);
            change(data.Descendants("List").First(l => (string)l.Attribute("Title") == title));
            data.Save(DataFile);
        }

        public static void Config(string key, string value)
        {
            // Sets the Value of the configuration row whose Title is the key; a key with no row
            // makes First throw.
            Edit("Media Encoder Configuration", l => l.Elements("Row").First(r => (string)r.Attribute("Title") == key).SetAttributeValue("Value", value));
        }

        /// <summary>
        /// Replaces the queue with items of the given action, each a file path under the monitor path.
        /// </summary>
        public static void Queue(string action, params string[] paths)
        {
            Edit("Media Encoder Queue", l =>
            {
                // RemoveNodes clears every existing row before the new ones are added.
                l.RemoveNodes();
                for (int i = 0; i < paths.Length; i++)
                    l.Add(new XElement("Row", new XAttribute("ID", i + 1), new XAttribute("FilePath", paths[i]), new XAttribute("Action", action)));
            });
        }

        public static void RunQueue()
        {
            var service = new MediaEncoderService.MediaEncoderService();
            service.DoStart();
            try
            {
                // One pass over the queue; DoStop runs in finally, so a pass that throws still
                // stops the service.
                service.ProcessQueue();
            }
            finally
            {
                service.DoStop();
            }
        }
    }
}
