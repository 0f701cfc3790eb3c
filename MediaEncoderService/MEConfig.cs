/*
 * Gathers the service's configuration: it reads three application settings, then uses the list web
 * service to load the configuration values, the external store entries and the auto encode rows,
 * each kept in its own object. Update refreshes all three and reports whether any of them changed.
 * The per-extension thumbnail table is rebuilt only when the configuration values change. The
 * constructor calls Update once, so a new instance is already loaded.
 */
using System;
using System.Collections;
using System.Configuration;

namespace MediaEncoderService
{
    public class MEConfig
    {
        private string configWeb;
        public string ConfigWeb
        {
            get { return configWeb; }
        }

        private string configList;
        public string ConfigList
        {
            get { return configList; }
        }

        private string externalStoresList;
        public string ExternalStoresList
        {
            get { return externalStoresList; }
        }

        /// <summary>
        /// Maps a lower-case file extension to a thumbnail URL. parseThumbnails fills it from the
        /// FileTypeThumbnail configuration value.
        /// </summary>
        private Hashtable thumbnails;
        
        private MEConfigWebService configurationList;
        public MEConfigWebService ConfigurationList
        {
            get { return configurationList; }
        }

        private MEConfigExternalStorage externalStores;
        public MEConfigExternalStorage ExternalStores
        {
            get { return externalStores; }
        }

        private MEConfigAutoEncode autoEncode;
        public MEConfigAutoEncode AutoEncode
        {
            get { return autoEncode; }
        }

        public MEConfig()
        {
            // Must run before Update, because Update passes configWeb and the list names read here
            // to the web service.
            _readWebConfig();
            thumbnails = new Hashtable();
            configurationList = new MEConfigWebService();
            externalStores = new MEConfigExternalStorage();
            autoEncode = new MEConfigAutoEncode();

            Update();
        }

        /// <summary>
        /// The extension is lower-cased before lookup, so "MP3" finds an entry stored as "mp3". An
        /// unknown extension falls back to the configured default thumbnail, which is an empty
        /// string when that key is missing.
        /// </summary>
        public string GetThumbnail(string ext)
        {
            string extension = ext.ToLower();
            if (thumbnails.ContainsKey(extension))
                return (string)thumbnails[extension];

            return ConfigurationList.GetValueByKey(Constants.MediaEncoderDefaultThumbnail);
        }

        /// <summary>
        /// Concatenates the two parts with no separator, so webID "a1" and listID "b2" give "a1b2".
        /// PKSListItem builds the same kind of key from folder names to find its external store
        /// entry.
        /// </summary>
        public static string GetKey(string webID, string listID)
        {
            return string.Format("{0}{1}", webID, listID);
        }

        /// <summary>
        /// True if the configuration list, the external stores or the auto encode list changed.
        /// </summary>
        public bool Update()
        {
            bool changed = configurationList.Update(configWeb, configList);
            if (changed)
            {
                // Configuration has changed store values
                parseThumbnails();
            }

            // The non-short-circuiting |= ensures the external stores and the auto encode list are
            // still refreshed when an earlier step has already reported a change.
            changed |= externalStores.Update(configWeb, externalStoresList);

            changed |= autoEncode.Update(configWeb, Constants.AutoEncodeList);

            return changed;
        }

        private void parseThumbnails()
        {
            // The table is cleared first so that extensions removed from the configuration do not
            // linger. An empty setting splits into a single empty entry, which the length check
            // then skips.
            thumbnails.Clear();

                // Parse thumbnails
                string thumbConfig = ConfigurationList.GetValueByKey(Constants.MediaEncoderFileTypeThumbnail);
                // Expected format is "ext:url;ext:url", for example "mp3:/img/audio.gif"; entries
                // without exactly one colon are skipped, so URLs containing a colon are dropped. A
                // repeated extension keeps its last address.
                foreach (string thumb in thumbConfig.Split(';'))
                {
                    string[] vals = thumb.Split(':');
                    if (vals.Length == 2)
                    {
                        thumbnails[vals[0].ToLower()] = vals[1];
                    }
                }
        }
        
        /// <summary>
        /// A missing application setting yields null, which is logged as is and later passed to the
        /// web service calls.
        /// </summary>
        private void _readWebConfig()
        {
            Logger.WriteLine(Constants.ConfigLog, "Reading configuration{0}", "...");

            configWeb = System.Configuration.ConfigurationManager.AppSettings["configWeb"];
            Logger.WriteLine(Constants.ConfigLog, "configWeb={0}", configWeb);
            
            configList = System.Configuration.ConfigurationManager.AppSettings["configList"];
            Logger.WriteLine(Constants.ConfigLog, "configList={0}", configList);

            externalStoresList = System.Configuration.ConfigurationManager.AppSettings["externalStoresList"];
            Logger.WriteLine(Constants.ConfigLog, "externalStoresList={0}", externalStoresList);
        }
    }
}
