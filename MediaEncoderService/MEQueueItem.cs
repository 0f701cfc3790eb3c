/*
 * Describes a queued file by its identifier, relative path and action. The full path is built from
 * BasePath, which callers must set before reading FilePath.
 */
using System;

namespace MediaEncoderService
{
    public class MEQueueItem
    {
        private string filepath;
        public string FilePath
        {
            // Forward slashes become backslashes, and a trailing backslash on BasePath is dropped.
            // For example, BasePath "D:\Up\" with path "a/b.wmv" gives "D:\Up\a\b.wmv".
            get { return string.Format("{0}\\{1}", BasePath.TrimEnd('\\'), filepath.Replace("/","\\")); }
        }

        private string id;
        public string ID
        {
            get { return id; }
        }
        
        private string action;
        public string Action
        {
            get { return action; }
        }

        public string BasePath;

        public MEQueueItem(string itemId, string path, string itemAction)
        {
            filepath = path;
            id = itemId;
            action = itemAction;
        }
    }
}
