using System;
using System.Configuration;
using System.Xml.Serialization;

namespace Selvavex.Framework.Configurations
{
    /// <summary>
    /// Represents a collection of property configuration elements.
    /// </summary>
    public class PropertyConfigurationElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Gets the type of the System.Configuration.ConfigurationElementCollection.
        /// </summary>
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
        }
        /// <summary>
        /// Creates a new System.Configuration.ConfigurationElement.(Overrides System.Configuration.ConfigurationElement.)
        /// </summary>
        /// <returns>A new System.Configuration.ConfigurationElement.</returns>
        protected override ConfigurationElement CreateNewElement()
        {
            return new PropertyConfigurationElement();
        }
        /// <summary>
        /// Gets the property element at the specified index.
        /// </summary>
        protected new PropertyConfigurationElement BaseGet(int index)
        {
            return (PropertyConfigurationElement)base.BaseGet(index);
        }
        /// <summary>
        /// Gets the element key for a specified configuration element when overridden in a derived class.
        /// </summary>
        /// <param name="element">The System.Configuration.ConfigurationElement to return the key for.</param>
        /// <returns>A System.Object that acts as the key for the specified System.Configuration.ConfigurationElement.</returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((PropertyConfigurationElement)element).Name;
        }
    }

}
