/*
 * Defines a name/value configuration entry, plus an extension that flattens a collection of such
 * entries into a NameValueCollection so callers can do plain string lookups by name.
 */
using System;
using System.Configuration;
using System.Collections.Specialized;

namespace Selvavex.Framework.Configurations
{
    public class PropertyConfigurationElement : ConfigurationElement
    {

        /// <summary>
        /// Marked as the key, so entries in the collection are told apart by their name.
        /// </summary>
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public String Name
        {
            get
            {
                return (String)this["name"];
            }
            set
            {
                this["name"] = value;
            }
        }

        [ConfigurationProperty("value", IsRequired = true)]
        public String Value
        {
            get
            {
                return (String)this["value"];
            }
            set
            {
                this["value"] = value;
            }
        }
    }

    public static class PropertyConfigurationCollectionExtensions
    {
        /// <summary>
        /// A null collection gives an empty result instead of an exception. The indexer assignment
        /// replaces existing keys: entries ("a","1") then ("a","2") end as a="2".
        /// </summary>
        public static NameValueCollection AsNameValueCollection( this PropertyConfigurationElementCollection propertyConfigurationCollection)
        {
            var results = new NameValueCollection();

            if (propertyConfigurationCollection != null)
            {
                foreach (PropertyConfigurationElement propertyConfiguration in propertyConfigurationCollection)
                {
                    results[propertyConfiguration.Name] = propertyConfiguration.Value;
                }
            }
            return results;
        }
    }

}
