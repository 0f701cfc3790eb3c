/*
 * Defines a configuration collection of external store entries, each entry carrying eight required
 * string attributes read from the application's configuration file. The configuration system
 * builds entries through CreateNewElement and identifies them by the key from GetElementKey, which
 * is the list identifier. MEConfigExternalStorage exposes these entries, and PKSListItem looks one
 * up to find the web URL, list name and field names for an uploaded file.
 */
using System.Configuration;

namespace MediaEncoderService.Config
{
    public class ExternalStoreConfigElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// The setter replaces whatever sits at the position. It removes the existing element first
        /// and then inserts at the same index, so assigning to an occupied slot does not grow the
        /// collection.
        /// </summary>
        public ExternalStoreConfigElement this[int index]
        {
            get
            {
                return BaseGet(index) as ExternalStoreConfigElement;
            }
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }

                BaseAdd(index, value);
            }
        }

        /// <summary>
        /// Called by the configuration system once for each entry it reads from the section, before
        /// the attribute values are filled in.
        /// </summary>
        protected override ConfigurationElement CreateNewElement()
        {
            return new ExternalStoreConfigElement();
        }

        /// <summary>
        /// Entries are keyed by ListID alone, not by WebID, so two entries for the same list under
        /// different webs share one key in the base collection.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ExternalStoreConfigElement)element).ListID;
        }
    }

    public class ExternalStoreConfigElement : ConfigurationElement
    {
        /// <summary>
        /// The validator rejects these punctuation characters, so a value such as a GUID written
        /// with hyphens passes, but the same GUID wrapped in braces fails validation.
        /// </summary>
        [ConfigurationProperty("webId", DefaultValue = "", IsRequired = true),
            StringValidator(InvalidCharacters = "~`!@#$%^&*()_+=[]\\;',./{}|:\"<>?")]
        public string WebID
        {
            get
            {
                return (string)this["webId"];
            }
            set
            {
                this["webId"] = value;
            }
        }

        [ConfigurationProperty("listId", DefaultValue = "", IsRequired = true),
            StringValidator(InvalidCharacters = "~`!@#$%^&*()_+=[]\\;',./{}|:\"<>?")]
        public string ListID
        {
            get
            {
                return (string)this["listId"];
            }
            set
            {
                this["listId"] = value;
            }
        }

        /// <summary>
        /// Unlike webId and listId, the remaining attributes have no character validator, so URLs
        /// and column names with punctuation are accepted as written.
        /// </summary>
        [ConfigurationProperty("listName", DefaultValue = "", IsRequired = true)]
        public string ListName
        {
            get
            {
                return (string)this["listName"];
            }
            set
            {
                this["listName"] = value;
            }
        }

        [ConfigurationProperty("webUrl", DefaultValue = "", IsRequired = true)]
        public string WebUrl
        {
            get
            {
                return (string)this["webUrl"];
            }
            set
            {
                this["webUrl"] = value;
            }
        }

        [ConfigurationProperty("durationField", DefaultValue = "", IsRequired = true)]
        public string DurationField
        {
            get
            {
                return (string)this["durationField"];
            }
            set
            {
                this["durationField"] = value;
            }
        }

        [ConfigurationProperty("durationSecondsField", DefaultValue = "", IsRequired = true)]
        public string DurationSecondsField
        {
            get
            {
                return (string)this["durationSecondsField"];
            }
            set
            {
                this["durationSecondsField"] = value;
            }
        }

        [ConfigurationProperty("efsField", DefaultValue = "", IsRequired = true)]
        public string EFSField
        {
            get
            {
                return (string)this["efsField"];
            }
            set
            {
                this["efsField"] = value;
            }
        }

        [ConfigurationProperty("baseUrl", DefaultValue = "", IsRequired = true)]
        public string BaseUrl
        {
            get
            {
                return (string)this["baseUrl"];
            }
            set
            {
                this["baseUrl"] = value;
            }
        }
    }
}
