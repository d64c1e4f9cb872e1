/*
 * The XML-RPC methods a blog client calls, under their MetaWeblog, Blogger and WordPress API names.
 * SelvavexMetaWeblogService implements them; XmlRpcService finds a call's method by these names.
 */
using CookComputing.XmlRpc;

namespace Selvavex.Framework.BlogServices.MetaWebLog
{
    /// <summary>
    /// Each attribute string is the method name a client sends in its XML-RPC request; renaming one
    /// breaks clients that call the old name, while the C# method names can change freely.
    /// </summary>
    public interface IMetaWeblog
    {
        /// <summary>
        /// Returns the new post's id, or an empty string when SelvavexMetaWeblogService rejects the
        /// login.
        /// </summary>
        [XmlRpcMethod("metaWeblog.newPost")]
        string NewPost(string blogId, string username, string password, Post post, bool publish);

        [XmlRpcMethod("metaWeblog.editPost")]
        bool EditPost(string postId, string username, string password, Post post, bool publish);

        [XmlRpcMethod("metaWeblog.getPost")]
        Post GetPost(string postId, string username, string password);

        [XmlRpcMethod("metaWeblog.newMediaObject")]
        UrlData NewMediaObject(string blogId, string username, string password, FileData file);

        /// <summary>
        /// SelvavexMetaWeblogService returns null here, not an empty array, when the login is
        /// rejected.
        /// </summary>
        [XmlRpcMethod("metaWeblog.getCategories")]
        CategoryInfo[] GetCategories(string blogId, string username, string password);

        [XmlRpcMethod("metaWeblog.getRecentPosts")]
        Post[] GetRecentPosts(string blogId, string username, string password, int numberOfPosts);

        [XmlRpcMethod("blogger.getUsersBlogs")]
        BlogInfo[] GetUsersBlogs(string apikey, string username, string password);

        /// <summary>
        /// Parameter order follows blogger.deletePost: application key first, then post id, then
        /// the credentials.
        /// </summary>
        [XmlRpcMethod("blogger.deletePost")]
        bool DeletePost(string appkey, string postid, string username, string password, bool publish);

        /// <summary>
        /// Returns the new tag's id as text, or "-1" when the login is rejected.
        /// </summary>
        [XmlRpcMethod("wp.newCategory")]
        string NewCategory(string blog_id, string username, string password, NewCategoryInfo n);

        [XmlRpcMethod("wp.getAuthors")]
        AuthorInfo[] GetAuthors(string blog_id, string username, string password);
    }
}
