/*
 * Describes one script reference of a skin, with Type, Src and Defer written and read by
 * XmlSerializer as XML attributes, not as child elements.
 */
using System;
using System.Xml.Serialization;
namespace Selvavex.Framework.SkinManager
{
    /// <summary>
    /// 这是模板五全局动态脚本, 用于配置js文件.
    /// Define the javascript of Skin file.
    /// </summary>
    [Serializable]
    public class Script 
    {
        /// <summary>
        /// An element without a type attribute keeps text/javascript, because XmlSerializer sets
        /// only the attributes that are present. Defer defaults to false in the same way.
        /// </summary>
        private String _type = "text/javascript";

        private String _src;

        private Boolean defer;

        [XmlAttribute()]
        public String Type
        {
            get
            {
                return this._type;
            }
            set
            {
                this._type = value;
            }
        }

        [XmlAttribute()]
        public String Src
        {
            get
            {
                return this._src;
            }
            set
            {
                this._src = value;
            }
        }

        [XmlAttribute()]
        public Boolean Defer
        {
            get
            {
                return this.defer;
            }
            set
            {
                this.defer = value;
            }
        }
    }
}
