// Stand-in for Expression Encoder (Microsoft.Expression.Encoder): only the members that the media
// encoder service's Recode class calls, doing the work through ffprobe and ffmpeg.
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Microsoft.Expression.Encoder
{
    /// <summary>
    /// One source file: its duration, a frame taken as a picture, and the output it is encoded to.
    /// </summary>
    public class MediaItem
    {
        private string sourceFileName;
        public string SourceFileName
        {
            get { return sourceFileName; }
        }

        private TimeSpan fileDuration;
        public TimeSpan FileDuration
        {
            get { return fileDuration; }
        }

        /// <summary>
        /// Name of the encoded file inside the job's output directory; its extension picks the format.
        /// </summary>
        public string OutputFileName { get; set; }

        /// <summary>
        /// Frame size of the output as "WIDTHxHEIGHT"; empty keeps the source size.
        /// </summary>
        public string VideoSize { get; set; }

        public MediaItem(string fileName)
        {
            sourceFileName = fileName;
            string seconds = Tool.Run("ffprobe", "-v error -show_entries format=duration -of csv=p=0 " + Tool.Quote(fileName)).Trim();
            double value;
            if (double.TryParse(seconds, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                fileDuration = TimeSpan.FromSeconds(value);
        }

        /// <summary>
        /// Writes the frame at the given position as a JPEG picture.
        /// </summary>
        public void SaveThumbnail(string fileName, TimeSpan position)
        {
            Tool.Run("ffmpeg", string.Format(CultureInfo.InvariantCulture, "-nostdin -y -v error -ss {0:0.###} -i {1} -frames:v 1 {2}",
                position.TotalSeconds, Tool.Quote(sourceFileName), Tool.Quote(fileName)));
        }
    }

    /// <summary>
    /// Encodes each of its media items into the output directory.
    /// </summary>
    public class Job : IDisposable
    {
        private Collection<MediaItem> mediaItems = new Collection<MediaItem>();
        public Collection<MediaItem> MediaItems
        {
            get { return mediaItems; }
        }

        public string OutputDirectory { get; set; }

        public void Encode()
        {
            foreach (MediaItem item in mediaItems)
            {
                string size = string.IsNullOrEmpty(item.VideoSize) ? string.Empty : "-s " + item.VideoSize + " ";
                Tool.Run("ffmpeg", string.Format("-nostdin -y -v error -i {0} {1}{2}", Tool.Quote(item.SourceFileName), size,
                    Tool.Quote(OutputDirectory.TrimEnd('\\', '/') + "\\" + item.OutputFileName)));
            }
        }

        public void Dispose()
        {
        }
    }

    internal static class Tool
    {
        /// <summary>
        /// Quotes a path for the tool's command line, with backslashes turned into this system's
        /// separator, since the tools get real paths.
        /// </summary>
        public static string Quote(string path)
        {
            return "\"" + path.Replace('\\', Path.DirectorySeparatorChar) + "\"";
        }

        public static string Run(string tool, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(tool, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process process = Process.Start(info))
            {
                System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(string.Format("{0} failed: {1}", tool, error.Result.Trim()));
                return output;
            }
        }
    }
}
