/*
 * Collects shared names used across the service: log file names, list titles, keys looked up in
 * the configuration list, an XML fragment for file entries, and the column names of the list items
 * that are read and written. All values are public static fields and are not const, so any code
 * can reassign them at run time.
 */
using System.Text;

namespace MediaEncoderService
{
    public class Constants
    {
        public Constants()
        {
        }

        /// <summary>
        /// Log file names passed as the first argument to Logger.WriteLine.
        /// </summary>
        public static string ConfigLog              = "config.log";
        public static string QueueLog               = "queue.log";
        public static string MainLog                = "encoder.log";
        
        /// <summary>
        /// Title of the auto encode list. MEConfig and MEConfigAutoEncode both use this title
        /// directly rather than a value from the application settings.
        /// </summary>
        public static string AutoEncodeList         = "Media Encoder Auto Encode";
        /// <summary>
        /// Title of the list on the monitor web that queues uploaded files with their action.
        /// </summary>
        public static string QueueList              = "Media Encoder Queue";
        public static string DefaultEncoderOutputName = "EncoderOutput.wmv";

        /// <summary>
        /// Keys looked up through MEConfigWebService.GetValueByKey. A key missing from the list
        /// yields an empty string, not null.
        /// </summary>
        public static string MediaEncoderMonitorPath = "MediaEncoder.MonitorPath";
        public static string MediaEncoderMonitorWeb = "MediaEncoder.MonitorWeb";
        public static string MediaEncoderSupportedAudio = "MediaEncoder.SupportedAudio";
        public static string MediaEncoderSupportedVideo = "MediaEncoder.SupportedVideo";
        public static string MediaEncoderConfigInterval = "MediaEncoder.ConfigInterval";
        public static string MediaEncoderWebServiceInterval = "MediaEncoder.WebServiceInterval";
        public static string MediaEncoderDefaultThumbnail = "MediaEncoder.DefaultThumbnail";
        public static string MediaEncoderFileTypeThumbnail = "MediaEncoder.FileTypeThumbnail";

        /// <summary>
        /// The fragment ends with its own closing "&lt;/Files&gt;", so callers replace the blob's
        /// existing "&lt;/Files&gt;" with it to append one File entry while keeping the element
        /// closed. RunAutoEncode also swaps "Thumbnail.jpg" for the name of an encoded file.
        /// </summary>
        public static string FileXml                = "<File IsPrimary=\"false\" FileType=\"Local\" FileAction=\"Saved\" FileSize=\"0\">Thumbnail.jpg</File></Files>";

        public static string IDFieldName            = "ID";
        public static string DurationFieldName      = "Duration";
        public static string ThumbnailFieldName     = "Thumbnail";
        public static string AuthorFieldName        = "Author";
        public static string AuthorIDFieldName      = "Author ID";
        public static string CoAuthorsFieldName     = "Co-Authors";
        public static string DurationInSecondsFieldName = "Duration in Seconds";
        public static string SizeInBytesFieldName   = "Size in Bytes";
        public static string SizeFieldName          = "Size";
        public static string NetworkFileStoreFieldName = "NFS Xml Blob";
        public static string CsIdFieldName          = "CsId";
        public static string RssFileUrlFieldName    = "RssFileUrl";
        public static string CoAuthorIdsFieldName   = "CoAuthorIds";

        /// <summary>
        /// This order is the order in which PKSListItem.addListFields creates fields. A field is
        /// created only when the target list actually has a column under that name.
        /// </summary>
        public static string[] PKSFields = new string[] { IDFieldName,
            DurationFieldName, ThumbnailFieldName, AuthorFieldName,
            AuthorIDFieldName, CoAuthorsFieldName, DurationInSecondsFieldName,
            SizeInBytesFieldName, SizeFieldName, NetworkFileStoreFieldName, 
            CsIdFieldName, RssFileUrlFieldName, CoAuthorIdsFieldName };

    }
}
