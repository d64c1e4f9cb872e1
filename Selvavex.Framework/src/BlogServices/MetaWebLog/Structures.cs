/*
 * Declares XML-RPC structs for a blog's address, id and name, and for a category's description and
 * its HTML and RSS addresses.
 */
using CookComputing.XmlRpc;

namespace Selvavex.Framework.BlogServices.MetaWebLog
{
	public struct BlogInfo
	{
		public string url;
        public string blogid;
        public string blogName;
	}

	public struct CategoryInfo
	{
		public string description;
		public string htmlUrl;
		public string rssUrl;
	}
}
