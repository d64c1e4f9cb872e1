/*
 * Wraps the list of SkinTemplate entries for XML serialization, writing it as a "Skins" array
 * element.
 */
using System;
using System.Web;
using System.Xml.Serialization;
using System.Collections.Generic;
using Selvavex.Framework.Models;

namespace Selvavex.Framework.SkinManager
{
    [Serializable()]
    public class SkinTemplates
    {
        /// <summary>
        /// Null until assigned, because the constructor does not create a list.
        /// </summary>
        private List<SkinTemplate> _skinTemplates;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor.
        /// </summary>
        public SkinTemplates()
        {

        }

        [XmlArray("Skins")]
        public List<SkinTemplate> Templates
        {

            get { return _skinTemplates; }
            set { _skinTemplates = value; }
        }

    }
}
