/*
 * Caches external file store settings from a list web service and serves them by key. Update
 * fetches the list through ListWebService and rebuilds the Hashtable of ExternalStoreConfigElement
 * entries only when the raw response text differs from the last text stored. GetValueByKey then
 * reads from that table. Keys come from MEConfig.GetKey, so lookups must build keys the same way.
 * Before the first successful Update the table is empty and every lookup returns null.
 */
using System.Collections;
using MediaEncoderService.Config;
using System.Data;

namespace MediaEncoderService
{
    public class MEConfigExternalStorage
    {
        private string rawConfig;
        private Hashtable configValues;

        public MEConfigExternalStorage()
        {
            rawConfig = string.Empty;
            configValues = new Hashtable();
        }

        /// <summary>
        /// Returns null when no store matches the key, which PKSListItem reads through HasConfig as
        /// an unconfigured upload path.
        /// </summary>
        public ExternalStoreConfigElement GetValueByKey(string key)
        {
            ExternalStoreConfigElement element = null;

            if (configValues.ContainsKey(key))
            {
                element = (ExternalStoreConfigElement)configValues[key];
            }

            return element;
        }

        /// <summary>
        /// Rebuilds the store map keyed by WebID+ListID whenever the raw list text changes; on
        /// failure the old map stays.
        /// </summary>
        public bool Update(string url, string list)
        {
            ListWebService lws = new ListWebService(url);

            // These locals shadow the fields of the same names, so the fields are reached through
            // this. below.
            string rawConfig;
            DataTable configValues;
            bool changed = false;

            Logger.WriteLine(Constants.ConfigLog, "Loading external file stores from list web service{0}", "...");
            if (! lws.LoadExternalStores(list, out rawConfig, out configValues))
            {
                Logger.WriteLine(Constants.ConfigLog, "External file stores web service request failed.");
                return false;
            }

            // rawConfig starts as an empty string, so the first successful load counts as a change
            // unless the response text is itself empty.
            if (rawConfig != this.rawConfig)
            {
                changed = true;
                this.rawConfig = rawConfig;

                Logger.WriteLine(Constants.ConfigLog, "External File Stores web service values have changed.");
                // The old map is cleared before rows are added; of rows with the same key, the last
                // one stays.
                this.configValues.Clear();

                
                foreach (DataRow row in configValues.Rows)
                {
                    // Every row must carry each column read here; a missing column makes the
                    // DataRow indexer throw and stops the rebuild partway, after the map was
                    // cleared.
                    string key = MEConfig.GetKey(row["WebID"].ToString(), row["ListID"].ToString());
                    ExternalStoreConfigElement element = new ExternalStoreConfigElement();
                    element.BaseUrl = row["BaseUrl"].ToString();
                    element.DurationField = row["DurationField"].ToString();
                    element.DurationSecondsField = row["DurationSecondsField"].ToString();
                    element.EFSField = row["EFSField"].ToString();
                    element.ListID = row["ListID"].ToString();
                    element.ListName = row["ListName"].ToString();
                    element.WebID = row["WebID"].ToString();
                    element.WebUrl = row["WebUrl"].ToString();
                    this.configValues[key] = element;

                    Logger.WriteLine(Constants.ConfigLog, "Adding section {0}", key);
                }
            }
            else
            {
                Logger.WriteLine(Constants.ConfigLog, "External File Stores web service values are unchanged.");
            }

            return changed;
        }
    }
}
