/*
 * Loads the skin templates listed in an XML file under the site's content folder. The static
 * constructor deserializes them once into a list that every request shares. GetSkinByName searches
 * that list ignoring case, and Empty always hands out the same blank template.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace Selvavex.Framework.SkinManager
{
    public class SkinManager
    {
        const string filePath = "~/content/blogger.skins/skin.config";

        static List<SkinTemplate> _templates;
        static public SkinTemplate GetSkinByName(string name)
        {
            // Returns null when no name matches. Both sides are lowered, so "Default" finds
            // "default".
            return _templates.Find(t => t.Name.ToLower().Equals(name.ToLower()));
        }
       
        static public List<SkinTemplate> Templates
        {
            get
            {
                return _templates;
            }
        }

        static SkinTemplate empty = new SkinTemplate();
        static public SkinTemplate Empty
        {
            get
            {
                return empty;
            }
        }

        static SkinManager()
        {
            if (_templates == null)
            {
                // This runs on the type's first use and needs HttpContext.Current, so that first
                // use must happen inside a request. If the file is missing, the exception shows up
                // as a TypeInitializationException on that access and on every later one.
                string configPath = HttpContext.Current.Server.MapPath(filePath);
                if (File.Exists(configPath))
                {
                    using (StreamReader reader = new StreamReader(configPath))
	                {
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(SkinTemplates));
                        _templates = (xmlSerializer.Deserialize(reader.BaseStream) as SkinTemplates).Templates;
	                }                        
                }
                else
                {
                    throw new ApplicationException("无法寻找到模板配置文件");
                }
            }
        }
    }
}
