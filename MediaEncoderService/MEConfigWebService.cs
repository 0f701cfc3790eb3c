/*
 * Caches the key/value configuration that the list web service reads from one list and answers
 * lookups by key. Update swaps in new values only when the raw text differs from the text seen
 * last, and reports whether it did.
 */
using System.Web.Services;
using System.Collections;

namespace MediaEncoderService
{
    public class MEConfigWebService
    {
        private string rawConfig;
        private Hashtable configValues;

        public MEConfigWebService()
        {
            rawConfig = string.Empty;
            configValues = new Hashtable();
        }

        /// <summary>
        /// A missing key returns an empty string rather than null, so callers such as GetThumbnail
        /// and SupportedFileType always receive a string. A null key makes Hashtable.ContainsKey
        /// throw ArgumentNullException.
        /// </summary>
        public string GetValueByKey(string key)
        {
            string value = string.Empty;

            if (configValues.ContainsKey(key))
            {
                value = configValues[key].ToString();
            }
            return value;
        }
        
        public bool Update(string url, string list)
        {
            ListWebService lws = new ListWebService(url);

            string rawConfig;
            Hashtable configValues;
            bool changed = false;

            // Load config
            Logger.WriteLine(Constants.ConfigLog,"Loading configuration from list web service{0}", "...");
            // When the request fails, the method returns false and the previous values stay in
            // place, so a transient failure neither clears the cache nor counts as a change.
            if (! lws.LoadConfiguration(list, out rawConfig, out configValues))
            {
                Logger.WriteLine(Constants.ConfigLog, "Configuration web service for '{0}' request failed.", list);
                return false;
            }

            if (rawConfig != this.rawConfig)
            {
                changed = true;
                this.rawConfig = rawConfig;
                this.configValues = configValues;

                Logger.WriteLine(Constants.ConfigLog, "Configuration web service for '{0}' values have changed.", list);
            }
            else
            {
                Logger.WriteLine(Constants.ConfigLog, "Configuration web service for '{0}' values are unchanged.", list);
            }

            return changed;
        }
    }
}
