using System;
using System.IO;
using Microsoft.Expression.Encoder;

namespace MediaEncoderService
{
    /// <summary>
    /// Thumbnails, durations and encodings of uploaded media files through Expression Encoder.
    /// </summary>
    public class Recode
    {
        /// <summary>
        /// True if ext is one of the ';'-separated extensions in fileTypes, ignoring case and dots.
        /// </summary>
        public bool SupportedFileType(string ext, string fileTypes)
        {
            foreach (string type in fileTypes.Split(';'))
            {
                if (string.Compare(type.Trim().TrimStart('.'), ext.TrimStart('.'), true) == 0 && ext.Length > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the frame halfway through the file as Thumbnail.jpg into outputPath.
        /// </summary>
        public void Thumbnail(string file, string outputPath, out TimeSpan duration)
        {
            MediaItem item = new MediaItem(file);
            duration = item.FileDuration;
            item.SaveThumbnail(string.Format("{0}\\Thumbnail.jpg", outputPath.TrimEnd('\\')), TimeSpan.FromTicks(duration.Ticks / 2));
        }

        public TimeSpan GetDuration(string file)
        {
            return new MediaItem(file).FileDuration;
        }

        /// <summary>
        /// Encodes file into outputPath under fileNameFormat, where "[Name]" stands for the input's
        /// name without its extension; profile is the frame size, empty for the source's.
        /// </summary>
        public void Encode(string file, string outputPath, string fileNameFormat, string profile)
        {
            MediaItem item = new MediaItem(file);
            item.OutputFileName = string.IsNullOrEmpty(fileNameFormat) ? Constants.DefaultEncoderOutputName
                : fileNameFormat.Replace("[Name]", Path.GetFileNameWithoutExtension(file));
            item.VideoSize = profile;

            using (Job job = new Job())
            {
                job.MediaItems.Add(item);
                job.OutputDirectory = outputPath;
                job.Encode();
            }
        }
    }
}
