/*
 * Typed view of the framework's configuration section: host settings, data providers and tasks,
 * each read and written through the ConfigurationElement indexer under its declared name.
 */
using System.Configuration;

namespace Selvavex.Framework.Configurations
{
    /// <summary>
    /// Section read under the name "Selvavex.MVC"; holds host settings, data providers and task
    /// definitions.
    /// </summary>
    public class SelvavexConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Each indexer key must match its ConfigurationProperty name exactly. Otherwise the getter
        /// reads a slot the configuration system never fills, and the cast gives null.
        /// </summary>
        [ConfigurationProperty("HostSettings")]
        public HostSettingsConfigurationElement Settings
        {
            get
            {
                return base["HostSettings"]as HostSettingsConfigurationElement;
            }
            set
            {
                base["HostSettings"] = value;
            }
        }

        [ConfigurationProperty("DataProviders")]
        public DataProviderConfigurationElement Providers
        {
            get
            {
                return base["DataProviders"] as DataProviderConfigurationElement;
            }
            set
            {
                base["DataProviders"] = value;
            }
        }

        [ConfigurationProperty("Tasks")]
        public TasksConfigurationElementCollection Tasks
        {
            get
            {
                return base["Tasks"] as TasksConfigurationElementCollection;
            }
            set
            {
                base["Tasks"]=value;
            }
        }

    }
}
