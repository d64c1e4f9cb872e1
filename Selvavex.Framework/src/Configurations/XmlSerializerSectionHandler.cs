/*
 * Turns a configuration section into an object: it reads the section's type attribute, builds an
 * XmlSerializer for that type and deserializes the whole section element into an instance of it.
 */
using System;
using System.Configuration;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
namespace Selvavex.Framework.Configurations
{
    public class XmlSerializerSectionHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            if (section == null)
            {

                throw new ArgumentNullException("section");
            }

            string typeName;
            XPathNavigator nav;
            XmlSerializer xs;
			Type t;

			nav = section.CreateNavigator();
			// The XPath string() function gives an empty string when the type attribute is absent.
			typeName = (string)nav.Evaluate("string(@type)");
			t = Type.GetType(typeName); 
            xs = new XmlSerializer(t);
		    return xs.Deserialize(new XmlNodeReader(section));
        }
    }
}
