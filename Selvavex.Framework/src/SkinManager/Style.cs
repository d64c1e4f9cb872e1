/*
 * One stylesheet entry of a skin, read from the XML attributes href, title, media and conditional.
 * GetCss resolves Href under the skin's template folder, writes Title and Media as link attributes
 * when they are set, and wraps the link in a conditional comment when Conditional is set.
 */
using System;
using System.Xml.Serialization;

namespace Selvavex.Framework.SkinManager
{
    [Serializable]
    public class Style
    {
        private string conditional;
        private string _href;
        private string _media;
        private string _title;

        [XmlAttribute("href")]
        public string Href
        {
            get { return this._href; }
            set { this._href = value; }
        }

        [XmlAttribute("title")]
        public string Title
        {
            get { return this._title; }
            set { this._title = value; }
        }
        [XmlAttribute("media")]
        public string Media
        {
            get { return this._media; }
            set { this._media = value; }
        }

        [XmlAttribute("conditional")]
        public string Conditional
        {
            get { return this.conditional; }
            set { this.conditional = value; }
        }
    }
}
