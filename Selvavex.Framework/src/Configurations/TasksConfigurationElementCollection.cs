/*
 * Represents a configuration collection of task elements that supports add, remove and clear
 * directives. Each element is keyed by its Name. An optional "enabled" attribute defaults to
 * false.
 */
using System;
using System.Configuration;

namespace Selvavex.Framework.Configurations
{

    public class TasksConfigurationElementCollection : ConfigurationElementCollection
    {
        [ConfigurationProperty("enabled", DefaultValue = false, IsRequired = false)]
        public bool Enabled
        {
            get
            {
                return (Boolean)this["enabled"];
            }
            set
            {
                this["enabled"] = value;
            }
        }


        public override ConfigurationElementCollectionType CollectionType
        {
            get 
            {
                // AddRemoveClearMap lets the configuration file use add, remove and clear entries,
                // matched by key.
                return ConfigurationElementCollectionType.AddRemoveClearMap;
            }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new TaskConfigurationElement();
        }

        /// <summary>
        /// Passes the element's tag name through to the TaskConfigurationElement constructor.
        /// </summary>
        protected override ConfigurationElement CreateNewElement(string elementName)
        {
            return new TaskConfigurationElement(elementName);
        }

        /// <summary>
        /// Hides the base indexer lookup with a typed version. The cast holds because
        /// CreateNewElement only produces TaskConfigurationElement.
        /// </summary>
        protected TaskConfigurationElement BaseGet(int index)
        {
            return (TaskConfigurationElement)base.BaseGet(index);
        }

        /// <summary>
        /// Name is the key, so remove entries and lookups match on it.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((TaskConfigurationElement)element).Name;
        }
    }
}
