/*
 * Exposes the BasicSettings configuration element as a NameValueCollection. The collection is
 * built from the element's property collection on first read and then kept for all later reads.
 */
using System.Configuration;
using System.Collections.Specialized;

namespace Selvavex.Framework.Configurations
{
    public class HostSettingsConfigurationElement : ConfigurationElement
    {
        private NameValueCollection configurationProperties;
        
        [ConfigurationProperty("BasicSettings")]
        public PropertyConfigurationElementCollection BasicSettingsInternal
        {
            get { return (PropertyConfigurationElementCollection)this["BasicSettings"]; }
            set { this["BasicSettings"] = value; }
        }

        public NameValueCollection BasicSettings
        {
            get {
                // The conversion happens once per instance. A later assignment to
                // BasicSettingsInternal does not rebuild the collection that was already returned.
                if (configurationProperties == null)
                {
                    configurationProperties = BasicSettingsInternal.AsNameValueCollection();
                }
                
                return configurationProperties;
            }
        }

    }
}
