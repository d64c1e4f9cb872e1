/*
 * Reads an XML settings file once and keeps the deserialized object in a static field, which
 * Current returns on every later call. The settings hold a master enabled flag and several
 * CodeSnipper slots, each with its own enabled flag and a Value string. The first call to Current
 * needs a live HttpContext, because the path is resolved through Server.MapPath.
 */
using System;
using System.Web;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Selvavex.Framework.Extensions;
using Selvavex.Framework.CacheManger;
using System.Web.Hosting;

namespace Selvavex.Framework.CodeSnipper
{
    [Serializable()]
    public class CodeSnipperSettings
    {
        /// <summary>
        /// App-relative path, resolved against the site root by MapPath on first load.
        /// </summary>
        private const string filePath = "~/content/codesnipper.config";

        /// <summary>
        /// Stays null until a load succeeds, so each call to Current tries again until one does.
        /// </summary>
        private static CodeSnipperSettings _snipper = null;
        public static CodeSnipperSettings Current
        {

            get
            {
                if (_snipper == null)
                {
                    string path = HttpContext.Current.Server.MapPath(filePath);
                    // A missing file throws on every call rather than caching an empty result.
                    if (File.Exists(path))
                    {
                        using (StreamReader reader = new StreamReader(path))
                        {
                            XmlSerializer xs = new XmlSerializer(typeof(CodeSnipperSettings));
                            // The "as" cast gives null if the root element does not deserialize to
                            // this type, and the next call to Current then reloads.
                            _snipper = xs.Deserialize(reader.BaseStream) as CodeSnipperSettings;
                        }
                    }
                    else
                    {
                        throw new ApplicationException("无法寻找到模板配置文件");
                    }
                }
                return _snipper;
            }
        }

        /// <summary>
        /// 获取或者设置是否打开代码回嵌权限
        /// </summary>
        [XmlAttribute("enabled")]
        public bool Enabled
        {
            get;
            set;
        }
        public CodeSnipper AdvertisingOfSidebar
        {
            get;
            set;
        }
        public CodeSnipper AdvertisingOfHeader
        {
            get;
            set;
        }
        public CodeSnipper AdvertisingOfFooter
        {
            get;
            set;
        }
        public CodeSnipper AdvertisingOfPost
        {
            get;
            set;
        }
        public CodeSnipper AdvertisingOfComment
        {
            get;
            set;
        }
        public CodeSnipper AdvertisingOfErrorPage
        {
            get;
            set;
        }
        public CodeSnipper SiteTrackingSnipper
        {
            get;
            set;
        }

    }

    /// <summary>
    /// Each slot serializes Enabled as an "enabled" attribute and Value as a child element.
    /// </summary>
    [Serializable()]
    public class CodeSnipper
    {
        /// <summary>
        /// 获取或者设置是否打开代码回嵌权限
        /// </summary>
        [XmlAttribute("enabled")]
        public bool Enabled
        {
            get;
            set;
        }
        public string Value
        {
            get;
            set;
        }

    }
}
