/*
 * A post as the MetaWeblog API carries it. A client sends title, description and categories; the
 * other members are written by the service and may be absent from an incoming struct.
 */
using System;
using CookComputing.XmlRpc;

namespace Selvavex.Framework.BlogServices.MetaWebLog
{
    public struct Post
    {
        public string title;
        public string description;
        [XmlRpcMissingMapping(MappingAction.Ignore)]
        public string[] categories;
        [XmlRpcMissingMapping(MappingAction.Ignore)]
        public DateTime dateCreated;
        [XmlRpcMissingMapping(MappingAction.Ignore)]
        public string permalink;
        [XmlRpcMissingMapping(MappingAction.Ignore)]
        public string link;
        [XmlRpcMissingMapping(MappingAction.Ignore)]
        public string mt_excerpt;
        [XmlRpcMissingMapping(MappingAction.Ignore)]
        public string mt_basename;
        [XmlRpcMissingMapping(MappingAction.Ignore)]
        public string postid;
        [XmlRpcMissingMapping(MappingAction.Ignore)]
        public string userid;
        [XmlRpcMissingMapping(MappingAction.Ignore)]
        public string wp_author;
        [XmlRpcMissingMapping(MappingAction.Ignore)]
        public string wp_author_id;
        [XmlRpcMissingMapping(MappingAction.Ignore)]
        public string wp_author_display_name;
    }
}
