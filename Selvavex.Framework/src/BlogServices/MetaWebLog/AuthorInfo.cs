/*
 * Carries one author entry of a blogger.getAuthors reply as an XML-RPC struct, whose members the
 * XML-RPC library maps by their exact property names.
 */
using CookComputing.XmlRpc;
namespace Selvavex.Framework.BlogServices.MetaWebLog
{
    /// <summary>
    /// 对应于blogger.getAuthors
    /// </summary>
    public struct AuthorInfo
    {
        public string user_id
        {
            get;
            set;
        }
        public string user_login
        {
            get;
            set;
        }
        public string display_name
        {
            get;
            set;
        }
        public string user_email
        {
            get;
            set;
        }

        /// <summary>
        /// Ignore lets an incoming struct lack meta_value without a mapping error; the other four
        /// members carry no such marking.
        /// </summary>
        [XmlRpcMissingMapping(MappingAction.Ignore)]
        public string meta_value
        {
            get;
            set;
        }
    }
}
