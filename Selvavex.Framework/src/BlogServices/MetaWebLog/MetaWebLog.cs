/*
 * Declares plain structs for the blog API. XML-RPC.NET maps them to and from XML-RPC structs by
 * member name: uploaded file data, a returned URL and category records.
 */
using CookComputing.XmlRpc;
using Selvavex.Framework;
using Selvavex.Framework.Models;
using System.Web;
using Selvavex.Framework.Models.Helper;
using Selvavex.Framework.Memberships;
using Selvavex.Framework.Controllers;

namespace Selvavex.Framework.BlogServices.MetaWebLog
{
	public struct FileData
	{
		public string name;
		public string type;
		public byte[] bits;
	}

	public struct UrlData
	{
		public string url;

	}

    public struct WordpressCategory
    {
        public string name; 
    }

	public struct NewCategoryInfo
	{
		public string name;
		/// <summary>
		/// Ignore lets an incoming struct leave out slug, parent_id and description. Name has no
		/// such attribute, so the library's default mapping expects it to be present.
		/// </summary>
		[XmlRpcMissingMapping(MappingAction.Ignore)]
		public string slug;
		[XmlRpcMissingMapping(MappingAction.Ignore)]
		public int parent_id;
		[XmlRpcMissingMapping(MappingAction.Ignore)]
		public string description;
	}

}
