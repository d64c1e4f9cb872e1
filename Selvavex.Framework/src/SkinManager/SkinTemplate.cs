using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Selvavex.Framework.SkinManager
{
    /// <summary>
    /// One skin of skin.config: its name, the folder under ~/content/blogger.skins that holds its
    /// skin.master and style.css, and its stylesheets.
    /// </summary>
    [Serializable]
    public class SkinTemplate
    {
        private List<Style> _styles = new List<Style>();

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("templateFolder")]
        public string TemplateFolder { get; set; }

        /// <summary>
        /// An extra stylesheet of the skin folder, linked after style.css.
        /// </summary>
        [XmlAttribute("styleSheet")]
        public string StyleSheet { get; set; }

        [XmlAttribute("excludeDefaultStyle")]
        public bool ExcludeDefaultStyle { get; set; }

        [XmlAttribute("styleMergeMode")]
        public StyleMergeMode StyleMergeMode { get; set; }

        [XmlArray("Styles")]
        [XmlArrayItem("Style")]
        public List<Style> Styles
        {
            get { return _styles; }
            set { _styles = value; }
        }

        [XmlIgnore]
        public bool HasSkinStylesheet
        {
            get { return !string.IsNullOrEmpty(StyleSheet); }
        }
    }
}
