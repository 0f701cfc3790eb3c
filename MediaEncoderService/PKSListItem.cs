/*
 * Links a media file on disk to its item in an external store list. The constructor derives the
 * extension, the output folder and a server-relative URL from the path. It then uses the last
 * three folder levels to find the external store entry, fetch the list item and its column names,
 * and create one field for each column named in Constants.PKSFields. The processing methods
 * compute duration, thumbnail, size and file-blob values into those fields, which marks each one
 * as updated. Update then sends only the changed fields, together with the ID field, back to the
 * list web service. When no external store entry matches, the constructor stops early and
 * HasConfig is false.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Collections;
using System.Data;
using MediaEncoderService.Config;
using System.Xml.Serialization;
using Microsoft.Expression.Encoder;

namespace MediaEncoderService
{
    public class PKSListItem
    {
        private Recode recoder;
        private MEConfig config;
        
        private string filepath;
        private ListWebService lws;
        private XmlNode item;
        private ExternalStoreConfigElement extConfig;
        /// <summary>
        /// Keyed by the names in Constants.PKSFields. Each value is the column name, and with the
        /// "ows_" prefix it is also the item attribute that holds the column's value.
        /// </summary>
        private Hashtable listFields;

        private string serverRelativeBaseUrl;
        private string fileExt;
        private string outputPath;

        private string csId;
        /// <summary>
        /// Keyed by the PKSFields names. GetField returns null for any name whose column the list
        /// lacks.
        /// </summary>
        private Hashtable fields;

        
        /// <summary>
        /// Set by GenerateThumbnail or GetDuration. CalculateNewItemValues reads it, so if it has
        /// not been set the duration stays zero and is written as "00:00:00".
        /// </summary>
        private TimeSpan fileDuration;


        public bool HasConfig
        {
            get { return !(extConfig == null); }
        }

        /// <summary>
        /// Searches the file blob case-insensitively for isprimary="true", then takes the text
        /// between the next '&gt;' and the following '&lt;'. For example, IsPrimary="true"
        /// ...&gt;clip.mp4&lt;/File&gt; with FileName "CLIP.MP4" gives true.
        /// </summary>
        public bool IsPrimary
        {
            get
            {
                if (! HasConfig)
                    return false;

                PKSListItemField fileField = GetField(Constants.NetworkFileStoreFieldName);
                if (fileField != null)
                {
                    const string isprimary = "isprimary=\"true\"";
                    int primaryIndex = fileField.FieldValue.ToLower().IndexOf(isprimary);
                    if (primaryIndex != -1)
                    {
                        primaryIndex = fileField.FieldValue.IndexOf(">", primaryIndex);
                        if (primaryIndex != -1)
                        {
                            int fileStartIndex = primaryIndex + 1;
                            int fileEndIndex = fileField.FieldValue.IndexOf("<", fileStartIndex);

                            if (fileField.FieldValue.Substring(fileStartIndex, fileEndIndex - fileStartIndex).ToLower() == FileName.ToLower())
                            {
                                return true;
                            }

                        }
                    }
                }

                return false;
            }
        }

        public string OutputPath
        {
            get { return outputPath;}
        }

        public string ServerRelativeBaseUrl
        {
            get { return serverRelativeBaseUrl; }
        }

        /// <summary>
        /// When a Thumbnail.jpg exists in the output folder, this returns its URL under
        /// ServerRelativeBaseUrl; otherwise it returns the configured per-extension or default
        /// image. Callers check EndsWith("/Thumbnail.jpg") to tell the two cases apart.
        /// </summary>
        public string ThumbnailUrl
        {
            get {
                string thumbnailPath = string.Format("{0}{1}Thumbnail.jpg", OutputPath, Path.DirectorySeparatorChar); 
                if(File.Exists(thumbnailPath))
                    return string.Format("{0}/Thumbnail.jpg", ServerRelativeBaseUrl);

                return config.GetThumbnail(FileExt);
            }
        }

        public string FileExt
        {
            get { return fileExt; }
        }

        public string FileName
        {
            // Returns the text after the last backslash, or the whole path when there is no
            // backslash.
            get { return filepath.Substring(filepath.LastIndexOf('\\') + 1); } 
        }

        public string FileNameAsWmv
        {
            get
            {
                if (FileName.ToLower().EndsWith(".wmv"))
                    return FileName;
                
                // Only the extension is swapped, so "mp4file.mp4" becomes "mp4file.wmv".
                return Path.ChangeExtension(FileName, "wmv");
            }
        }

        public string CsId
        {
            get { return csId; }
        }

        /// <summary>
        /// Example: for path "D:\Mon\web1\list1\5\clip.mp4", the output folder is
        /// "D:\Mon\web1\list1\5", the extension is "mp4", the store key is GetKey("web1","list1"),
        /// and "5" selects the list item. The path must therefore sit at least three folders deep.
        /// </summary>
        public PKSListItem(string path, MEConfig meConfig, Recode Recoder)
        {
            filepath = path;
            config = meConfig;
            recoder = Recoder;
            fields = new Hashtable();
                        
            // The path must contain a backslash; otherwise LastIndexOf returns -1 and Substring
            // throws.
            outputPath = filepath.Substring(0, filepath.LastIndexOf('\\'));

            string[] parts = OutputPath.Split('\\');
            
            fileExt = string.Empty;
            int i = filepath.LastIndexOf('.');
            if (i != -1)
            {
                fileExt = filepath.Substring(i + 1);
            }

            serverRelativeBaseUrl = outputPath;
            // Every occurrence of the configured monitor path is removed and backslashes become
            // slashes. With monitor path "D:\Mon", this gives "/web1/list1/5". The monitor path
            // must be configured, because string.Replace throws when asked to replace an empty
            // string.
            serverRelativeBaseUrl = serverRelativeBaseUrl.Replace(config.ConfigurationList.GetValueByKey(Constants.MediaEncoderMonitorPath), string.Empty).Replace('\\', '/');

            if (!serverRelativeBaseUrl.StartsWith("/"))
                serverRelativeBaseUrl = string.Format("/{0}", serverRelativeBaseUrl);

            // Continuing the example, the result is
            // "/_layouts/NetworkFileStore/UploadFolder/web1/list1/5".
            serverRelativeBaseUrl = string.Format("/_layouts/NetworkFileStore/UploadFolder{0}", serverRelativeBaseUrl);
            

            extConfig = config.ExternalStores.GetValueByKey(MEConfig.GetKey(parts[parts.Length-3], parts[parts.Length-2]));
            if (extConfig == null)
                return;

            lws = new ListWebService(extConfig.WebUrl);
            // Wraps the two folder names in URL-encoded braces joined by an encoded '@'. For
            // example, "web1" and "list1" give "%7bweb1%7d%40%7blist1%7d".
            csId = string.Format("%7b{0}%7d%40%7b{1}%7d", parts[parts.Length-3], parts[parts.Length-2]);
            item = lws.GetListItem(parts[parts.Length-1], extConfig.ListName);

            listFields = lws.GetListColumnNames(extConfig.ListName);

            // Runs only after both the item and the column names are loaded, because each field
            // takes its value from an item attribute named after its column.
            addListFields();
        }

        public PKSListItemField GetField(string name)
        {
            if (fields.ContainsKey(name))
                return (PKSListItemField)fields[name];

            return null;
        }

        private void addListFields()
        {
            foreach (string name in Constants.PKSFields)
            {
                // The second check skips any name that already has a field, so a repeated name in
                // PKSFields never reaches Hashtable.Add, which would throw.
                if (listFields.ContainsKey(name) && !fields.ContainsKey(name))
                {
                    PKSListItemField field;
                    try
                    {
                        field = new PKSListItemField(listFields[name].ToString(), item.Attributes[string.Format("ows_{0}", listFields[name])].InnerText);
                    }
                    catch
                    {
                        // If the item or the attribute is missing, the field is created with an
                        // empty value instead of failing the constructor. Like every new field, it
                        // starts unflagged, so it is not written back unless set later.
                        field = new PKSListItemField(listFields[name].ToString(), string.Empty);
                    }
                    fields.Add(name, field);
                }
            }
        }

        /// <summary>
        /// Video files get a thumbnail written into the output folder and take their duration from
        /// the recoder. Audio files only get their duration. Other file types leave fileDuration
        /// unchanged.
        /// </summary>
        public void GenerateThumbnail()
        {
            // recode input and set values
            Logger.WriteLine(Constants.MainLog, "GenerateThumbnail() entered...");
            if (recoder.SupportedFileType(FileExt, config.ConfigurationList.GetValueByKey(Constants.MediaEncoderSupportedVideo)))
            {
                Logger.WriteLine(Constants.MainLog, "Video file type supported...");
                
                Logger.WriteLine(Constants.MainLog, "executing recoder.Thumbnail()...");
                TimeSpan duration;
                recoder.Thumbnail(filepath, OutputPath, out duration);
                Logger.WriteLine(Constants.MainLog, "Thumbnail generated...");

                fileDuration = duration;

                
            }
            else if (recoder.SupportedFileType(FileExt, config.ConfigurationList.GetValueByKey(Constants.MediaEncoderSupportedAudio)))
            {
                Logger.WriteLine(Constants.MainLog, "Audio file type supported...");
                fileDuration = GetDuration();
            }
        }

        public void RegenerateThumbnail()
        {
            if (recoder.SupportedFileType(FileExt, config.ConfigurationList.GetValueByKey(Constants.MediaEncoderSupportedVideo)))
            {
                TimeSpan duration;
                recoder.Thumbnail(filepath, OutputPath, out duration);
            }

            // The field is updated only when a real Thumbnail.jpg exists. The check for
            // ">Thumbnail.jpg<" keeps repeated calls from appending a second entry to the blob.
            if (ThumbnailUrl.EndsWith("/Thumbnail.jpg"))
            {
                // Only do these steps if a thumbnail is available
                updateField(Constants.ThumbnailFieldName, ThumbnailUrl);

                PKSListItemField field = GetField(Constants.NetworkFileStoreFieldName);
                if(field != null && !field.FieldValue.Contains(">Thumbnail.jpg<"))
                {
                    string xml = field.FieldValue;
                    xml = xml.Replace("</Files>", Constants.FileXml);
                    field.FieldValue = xml;
                }
            }
        }

        public void CalculateNewItemValues()
        {
            // Get file info
            FileInfo file = new FileInfo(filepath);
            // ThumbnailUrl is read once at the start, so the file check runs a single time and the
            // same value is used both for the field and for the blob decision below.
            string thumbnail = ThumbnailUrl;
            
            // Calculate other fields
            if (recoder.SupportedFileType(FileExt, config.ConfigurationList.GetValueByKey(Constants.MediaEncoderSupportedVideo)) || 
                recoder.SupportedFileType(FileExt, config.ConfigurationList.GetValueByKey(Constants.MediaEncoderSupportedAudio)))
            {
                // Existing properties as uploaded before being recoded
                string aDuration = fileDuration.ToString();
                // Drops the fractional seconds from the TimeSpan text. For example,
                // "00:03:25.4000000" becomes "00:03:25", while TotalSeconds stays 205.4.
                if (aDuration.LastIndexOf('.') != -1)
                {
                    aDuration = aDuration.Substring(0, aDuration.LastIndexOf('.'));
                }
                updateField(Constants.DurationFieldName, aDuration);
                updateField(Constants.DurationInSecondsFieldName, fileDuration.TotalSeconds.ToString());

            }
            else
            {
                // Default the duration to 0
                updateField(Constants.DurationFieldName, "00:00:00");
                updateField(Constants.DurationInSecondsFieldName, "0");
            }

            // Existing properties as uploaded before being recoded
            updateField(Constants.CsIdFieldName, CsId);
            updateField(Constants.SizeFieldName, formatBytes(file.Length));
            updateField(Constants.SizeInBytesFieldName, file.Length.ToString());
            updateField(Constants.ThumbnailFieldName, thumbnail);
            updateField(Constants.RssFileUrlFieldName, string.Format("{0}/{1}", ServerRelativeBaseUrl, file.Name));

            // Data saved in profile
            PKSListItemField field = GetField(Constants.AuthorFieldName);
            if (field != null)
            {
                // The author value is expected to start with an identifier followed by ';'. For
                // example, "12;#Ann" gives the Author ID "12".
                int i = field.FieldValue.IndexOf(';');
                if (i != -1)
                {
                    updateField(Constants.AuthorIDFieldName, field.FieldValue.Substring(0, i));
                }
            }

            field = GetField(Constants.CoAuthorsFieldName);
            if (field != null)
            {
                int i = field.FieldValue.IndexOf(';');
                if (i != -1)
                {
                    string[] sep = { ";#" };
                    // Splitting "12;#Ann;#15;#Bob" on ";#" gives identifiers at the even
                    // positions. The loop below therefore builds ",12,,15,", with each identifier
                    // wrapped in commas.
                    string[] authors = field.FieldValue.Split(sep, StringSplitOptions.None);
                    StringBuilder sb = new StringBuilder();
                    for (int c = 0; c < authors.Length; c += 2)
                    {
                        sb.AppendFormat(",{0},", authors[c]);
                    }

                    if(sb.Length > 0)
                        updateField(Constants.CoAuthorIdsFieldName, sb.ToString());
                }
            }

            PKSListItemField fileField = GetField(Constants.NetworkFileStoreFieldName);
            // Appends the thumbnail entry whenever a real thumbnail exists. Unlike
            // RegenerateThumbnail, this step does not first look for an entry that is already
            // there.
            if(fileField != null && thumbnail.EndsWith("/Thumbnail.jpg"))
            {
                // Update file information in fileXml
                string xml = fileField.FieldValue;
                xml = xml.Replace("</Files>", Constants.FileXml);
                fileField.FieldValue = xml;

            }
        }

        public void CalculateExistingItemValues()
        {
            // Reads the .wmv file placed beside the original. That file must exist, because
            // FileInfo.Length throws FileNotFoundException for a missing file.
            string newFile = string.Format("{0}\\{1}", outputPath, FileNameAsWmv);
            FileInfo file = new FileInfo(newFile);
            // GetDuration also stores the value in fileDuration, so later reads see the duration
            // of the .wmv file rather than the original.
            fileDuration = GetDuration(newFile);

            string aDuration = fileDuration.ToString();
            if (aDuration.LastIndexOf('.') != -1)
            {
                aDuration = aDuration.Substring(0, aDuration.LastIndexOf('.'));
            }
            updateField(Constants.DurationFieldName, aDuration);
            updateField(Constants.DurationInSecondsFieldName, fileDuration.TotalSeconds.ToString());

            updateField(Constants.SizeFieldName, formatBytes(file.Length));
            updateField(Constants.SizeInBytesFieldName, file.Length.ToString());
            updateField(Constants.RssFileUrlFieldName, string.Format("{0}/{1}", ServerRelativeBaseUrl, file.Name));

            PKSListItemField fileField = GetField(Constants.NetworkFileStoreFieldName);
            if (fileField != null)
            {
                // Update file information in fileXml
                string xml = fileField.FieldValue;
                // Renames the file entry in the blob, for example ">clip.mp4<" becomes
                // ">clip.wmv<". It matches the exact case of FileName.
                xml = xml.Replace(string.Format(">{0}<", FileName), string.Format(">{0}<", FileNameAsWmv));
                fileField.FieldValue = xml;
            }
        }

        /// <summary>
        /// Each loop pass divides by 1024 and keeps only the remainder from the last division as
        /// the fraction. For example, 1536 bytes gives one pass with remainder 512, fraction 0.5
        /// and whole part 1, so the result is "1.50 KB" under usual number formatting. Values below
        /// 1024 keep the " B" suffix, and negative input gives "0 B".
        /// </summary>
        private string formatBytes(double bytes)
        {
            if(bytes < 0)
                return "0 B";

            string[] Suffix = { " B", " KB", " MB", " GB", " TB", " PB", " EB", " ZB", " YB" };
            double dblBytes = bytes;
            decimal dblDecimal = 0;
            int i = 0;
            while ((dblBytes >= 1024))
            {                
                dblDecimal = (decimal)(dblBytes % 1024);
                dblDecimal = Math.Round(dblDecimal / 1024, 2);
                dblBytes /= 1024;
                i++;
            }
            
            if(i >= 0 && i < Suffix.Length)
                return (System.Convert.ToDecimal(System.Math.Floor(dblBytes)) + dblDecimal).ToString("F") + Suffix[i];
            return bytes.ToString() + " B";
        }

        /// <summary>
        /// The field must exist: for a name missing from the list's columns, GetField returns null
        /// and the assignment throws a NullReferenceException.
        /// </summary>
        private void updateField(string fieldName, string fieldValue)
        {
            PKSListItemField field = GetField(fieldName);
            field.FieldValue = fieldValue;
        }

        public TimeSpan GetDuration()
        {
            return GetDuration(filepath);
        }

        public TimeSpan GetDuration(string file)
        {
            // Stores the result in fileDuration as well as returning it, so callers that ignore
            // the return value still change what CalculateNewItemValues later writes.
            fileDuration = recoder.GetDuration(file);
            return fileDuration;
        }

        public void Update()
        {
            StringBuilder sb = new StringBuilder();
            foreach (PKSListItemField field in fields.Values)
            {
                if (field.Updated)
                {
                    sb.Append(field.CAML);
                }
            }

            // The ID field's CAML is appended so the web service can tell which item the batch is
            // for. Nothing is sent when no field changed. The ID field must exist in the list's
            // columns.
            if (sb.Length > 0)
            {
                PKSListItemField field = GetField(Constants.IDFieldName);
                sb.Append(field.CAML);
                lws.UpdateListItem(field.FieldValue, extConfig.ListName, sb.ToString());
            }

            // Flags are cleared even when nothing was sent. If UpdateListItem throws, this loop is
            // not reached and the fields stay flagged.
            foreach (PKSListItemField field in fields.Values)
            {
                field.Updated = false;
            }
        }

        /// <summary>
        /// Encodes the file once for each auto encode row whose ListName matches this store's list.
        /// It requires HasConfig, because the list name comes from the external store entry. A
        /// failure on one row is logged, and the next row still runs.
        /// </summary>
        public void RunAutoEncode()
        {
            PKSListItemField field = GetField(Constants.NetworkFileStoreFieldName);

            foreach (DataRow row in config.AutoEncode.GetValuesByKey(extConfig.ListName))
            {
                try
                {
                    recoder.Encode(filepath, OutputPath, row["FileNameFormat"].ToString(), row["Profile"].ToString());

                    if (field != null)
                    {
                        string xml = field.FieldValue;
                        // "[Name]" in the row's format becomes the file name without its
                        // extension. For example, "[Name]_low.wmv" with "clip.mp4" gives
                        // "clip_low.wmv", which is appended as a new File entry.
                        string filename = row["FileNameFormat"].ToString().Replace("[Name]", Path.GetFileNameWithoutExtension(FileName));
                        xml = xml.Replace("</Files>", Constants.FileXml.Replace("Thumbnail.jpg", filename));
                        field.FieldValue = xml;
                    }
                }
                catch (Exception ee)
                {
                    Logger.WriteLine(Constants.MainLog, "Error[RunAutoEncode]: {0}\r\nStackTrace:\r\n{1}\r\n", ee.Message, ee.StackTrace);
                }
            }
        }
    }
}
