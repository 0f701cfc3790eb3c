/*
 * Holds the auto encode rows loaded through the list web service as a DataTable and lets callers
 * select the rows for a given list name. Update replaces the table only when the raw text returned
 * differs from the text stored last time, so an identical reload keeps the existing table.
 */
using System;
using System.Data;
using MediaEncoderService.Config;

namespace MediaEncoderService
{
    public class MEConfigAutoEncode
    {
        private string rawConfig;
        private DataTable configValues;

        public MEConfigAutoEncode()
        {
            rawConfig = string.Empty;
            configValues = new DataTable();
        }

        /// <summary>
        /// Before any successful load, the table has no ListName column. In that case an empty
        /// array is returned instead of calling Select on a filter that refers to a column the
        /// table lacks.
        /// </summary>
        public DataRow[] GetValuesByKey(string key)
        {
            if (configValues.Columns.Contains("ListName"))
            {
                // The key is quoted into a filter expression, with its single quotes doubled.
                string expression = string.Format("ListName='{0}'", key.Replace("'", "''"));
                return configValues.Select(expression);
            }
            return new DataRow[0];
        }

        /// <summary>
        /// When the web service request fails, this returns false and keeps the previously loaded
        /// rows and raw text, so a failed refresh is not reported as a change.
        /// </summary>
        public bool Update(string url, string list)
        {
            ListWebService lws = new ListWebService(url);

            string rawConfig;
            DataTable configValues;
            bool changed = false;

            Logger.WriteLine(Constants.ConfigLog, "Loading auto encode from list web service{0}", "...");
            if (!lws.LoadAutoEncode(Constants.AutoEncodeList, out rawConfig, out configValues))
            {
                // Unable to load from web service....
                Logger.WriteLine(Constants.ConfigLog, "Auto encode web service request failed.");
                return false;
            }

            // Change detection compares the raw response text, not the parsed rows.
            if (rawConfig != this.rawConfig)
            {
                changed = true;
                this.rawConfig = rawConfig;

                Logger.WriteLine(Constants.ConfigLog, "Auto encode web service values have changed.");
                this.configValues = configValues;
            }
            else
            {
                Logger.WriteLine(Constants.ConfigLog, "Auto encode web service values are unchanged.");
            }

            return changed;
        }
    }
}
