/*
 * Maps one task entry of the configuration to typed properties, each read and written through the
 * base ConfigurationElement indexer under its attribute name. Missing attributes take the declared
 * defaults: enabled is true, interval and timeout are 60, and actionLimited is 1. The nested
 * Settings block is exposed as a NameValueCollection, which is built on first read and then
 * reused.
 */
using System;
using System.Configuration;
using System.Collections.Specialized;

namespace Selvavex.Framework.Configurations
{
    /// <summary>
    /// One task of the Tasks collection: its name (the key), the type that runs it, whether it is
    /// enabled, its interval and timeout in seconds, how many queued actions it waits for, and its
    /// own name/value settings.
    /// </summary>
    public class TaskConfigurationElement : ConfigurationElement
    {
        private NameValueCollection settings;

        public TaskConfigurationElement()
        {
        }

        /// <summary>
        /// Sets only the key attribute, so the other properties keep their declared defaults until
        /// configuration values are loaded or assigned.
        /// </summary>
        public TaskConfigurationElement(string elementName)
        {
            Name = elementName;
        }

        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public String Name
        {
            get { return (String)this["name"]; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("type", IsRequired = true)]
        public String Type
        {
            get { return (String)this["type"]; }
            set { this["type"] = value; }
        }

        [ConfigurationProperty("enabled", DefaultValue = true)]
        public Boolean Enabled
        {
            get { return (Boolean)this["enabled"]; }
            set { this["enabled"] = value; }
        }

        [ConfigurationProperty("interval", DefaultValue = 60)]
        public int Interval
        {
            get { return (int)this["interval"]; }
            set { this["interval"] = value; }
        }

        [ConfigurationProperty("timeout", DefaultValue = 60)]
        public int Timeout
        {
            get { return (int)this["timeout"]; }
            set { this["timeout"] = value; }
        }

        [ConfigurationProperty("actionLimited", DefaultValue = 1)]
        public int ActionLimited
        {
            get { return (int)this["actionLimited"]; }
            set { this["actionLimited"] = value; }
        }

        [ConfigurationProperty("Settings")]
        public PropertyConfigurationElementCollection SettingsInternal
        {
            get { return (PropertyConfigurationElementCollection)this["Settings"]; }
            set { this["Settings"] = value; }
        }

        /// <summary>
        /// Converted once from SettingsInternal and cached in the settings field, so entries
        /// changed in SettingsInternal after the first read do not show up here. A missing key
        /// yields null from the indexer, and callers such as SendMailTask replace that with their
        /// own defaults.
        /// </summary>
        public NameValueCollection Settings
        {
            get
            {
                if (settings == null)
                {
                    settings = SettingsInternal.AsNameValueCollection();
                }
                return settings;
            }
        }
    }
}
