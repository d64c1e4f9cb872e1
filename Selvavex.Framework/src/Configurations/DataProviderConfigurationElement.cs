/*
 * Describes a configuration element that holds a providers collection and the name of the default
 * provider. Both are read through the ConfigurationElement indexer under the attribute names
 * declared on the properties.
 */
using System.Configuration;

using Selvavex.Framework.Configurations;

namespace Selvavex.Framework.Configurations
{
    public class DataProviderConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            get
            {
                return (ProviderSettingsCollection)this["providers"];
            }
        }

        [ConfigurationProperty("defaultProvider")]
        public string DefaultProvider
        {
            get
            {
                return (string)this["defaultProvider"];
            }
            set
            {
                this["defaultProvider"] = value;
            }
        }
    }
}
