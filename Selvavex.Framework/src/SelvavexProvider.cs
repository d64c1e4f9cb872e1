using System;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Provider;
using System.Web.Security;
using Selvavex.Framework.Configurations;
using Selvavex.Framework.Models;
using Selvavex.Framework.Models.Helper;
using Selvavex.Framework.Tasks.Helper;

namespace Selvavex.Framework
{
    /// <summary>
    /// The selvavex provider abstract class
    /// </summary>
    public abstract class SelvavexProvider : ProviderBase
    {
        #region Abstract Methods
        /// <summary>
        /// Install the blog provider.
        /// </summary>

        public abstract void Install();

        /// <summary>
        /// Upgrade the blog provider.
        /// </summary>

        public abstract void Upgrade();

        /// <summary>
        /// Gets the system status.
        /// </summary>
        /// <returns></returns>

        public abstract SystemStatus GetSystemStatus();

        /// <summary>
        /// Creates the blogger.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="Subfolder">The Subfolder.</param>
        /// <param name="user">The user.</param>
        /// <returns></returns>

        public abstract string CreateBlogger(HostInfo host, string Subfolder, string user);

        /// <summary>
        /// Gets the bloggers.
        /// </summary>
        /// <returns></returns>

        public abstract IList<Blogger> GetBloggers();

        /// <summary>
        /// Updates the blogger.
        /// </summary>
        /// <param name="blogger">The blogger.</param>

        public abstract bool UpdateBlogger(Blogger blogger);

        /// <summary>
        /// Deletes the blogger.
        /// </summary>
        /// <param name="blogger">the blogger.</param>
        /// <returns></returns>
        public abstract string DeleteBlogger(Blogger blogger);

        /// <summary>
        /// Gets the host recent Posts.
        /// </summary>
        /// <param name="PageIndex">Index of the page.</param>
        /// <param name="PageSize">Size of the page.</param>
        /// <param name="ActiveOnly">if set to<c> true</c> [active only].</param>
        /// <returns>An iPageableList object.</returns>

        public abstract IPageableList<Post> GetHostRecentPosts(int pageIndex, int pageSize, bool activeOnly);

        /// <summary>
        /// Gets the main feeds.
        /// </summary>
        /// <param name="totalCount">The TotalCount.</param>
        /// <returns></returns>

        public abstract IList<Post> GetMainFeeds(int totalCount);

        /// <summary>
        /// Gets the Posts.
        /// </summary>
        /// <param name="blogId">The blogger id.</param>
        /// <param name="PageIndex">Index of the page.</param>
        /// <param name="PageSize">Size of the page.</param>
        /// <param name="ActiveOnly">if set to <c>true</c> [active only].</param>
        /// <returns>An iPageableList object.</returns>

        public abstract IPageableList<Post> GetPosts(string blogId, int pageIndex, int pageSize, bool activeOnly);

        /// <summary>
        /// Gets the feeds.
        /// </summary>
        /// <param name="blogId">The blogger id.</param>
        /// <param name="TotalCount">The total count.</param>
        /// <returns></returns>

        public abstract IList<Post> GetFeeds(string blogId, int TotalCount);

        /// <summary>
        /// Gets the month archive.
        /// </summary>
        /// <param name="blogId">The blogger id.</param>
        /// <returns></returns>

        public abstract IList<DateArchiver> GetMonthArchive(string blogId);

        /// <summary>
        /// Gets the tags.
        /// </summary>
        /// <param name="blogId">The blogger id.</param>
        /// <returns></returns>
        public abstract IList<Tag> GetTagsByBlogger(string blogId);

        /// <summary>
        /// Gets the links.
        /// </summary>
        /// <param name="blogId">The blogger id.</param>
        /// <returns></returns>
        public abstract IList<RelatedLinks> GetLinks(string blogId);

        /// <summary>
        /// Gets the post.
        /// </summary>
        /// <param name="blogId">The blogger id.</param>
        /// <param name="Id">The post id.</param>
        /// <param name="ActiveOnly">if set to <c> true </c> [active only].</param>
        /// <returns>A Post object.</returns>
        public abstract Post GetPost(string blogId, string Id, bool activeOnly);

        /// <summary>
        /// Creates the tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <returns></returns>

        public abstract string CreateTag(Tag tag);
        /// <summary>
        /// Updates the tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <returns></returns>
        public abstract bool UpdateTag(Tag tag);
        /// <summary>
        /// Deletes the tag.
        /// </summary>
        /// <param name="TagId">The tag id.</param>
        /// <returns></returns>
        public abstract bool DeleteTag(string TagId);

        /// <summary>
        /// Creates the column.
        /// </summary>
        /// <param name="blogId">The blogger id.</param>
        /// <param name="ColumnName">The name of the column.</param>
        /// <returns></returns>
        public abstract string CreateColumn(string blogId, string ColumnName);
        /// <summary>
        /// Deletes the column.
        /// </summary>
        /// <param name="ColumnId">The ID of the Column.</param>
        /// <returns></returns>
        public abstract bool DeleteColumn(string ColumnId);
        /// <summary>
        /// Updates the Column.
        /// </summary>
        /// <param name="TagId">The ID of the Column.</param>
        /// <param name="ColumnName">The name of the Column.</param>
        /// <returns></returns>
        public abstract bool UpdateColumn(string TagId, string ColumnName);

        /// <summary>
        /// Creates the Post.
        /// </summary>
        /// <param name="post">The Post.</param>
        /// <returns></returns>

        public abstract string CreatePost(Post post);

        /// <summary>
        /// Deletes the Post.
        /// </summary>
        /// <param name="PostId">The Post id.</param>
        /// <returns></returns>
        public abstract bool DeletePost(string PostId);

        /// <summary>
        /// Updates the Post.
        /// </summary>
        /// <param name="post">The Post.</param>
        /// <returns></returns>
        public abstract bool UpdatePost(Post post);

        /// <summary>
        /// Clears the content.
        /// </summary>
        /// <param name="blogger">The blogger.</param>
        /// <returns></returns>

        public abstract string ClearContent(Blogger blogger);

        /// <summary>
        /// Creates the gallery.
        /// </summary>
        /// <param name="blogger">The blogger.</param>
        /// <returns></returns>
        public abstract string CreateGallery(Blogger blogger);

        /// <summary>
        /// Gets the comments.
        /// </summary>
        /// <param name="post">The Post.</param>
        /// <param name="PageIndex">The index of the page .</param>
        /// <param name="PageSize">Size of the page.</param>
        /// <param name="ActiveOnly">if set to <c> true </c> [active only].</param>
        /// <returns></returns>
        public abstract IPageableList<Comment> GetComments(Post post, int pageIndex, int pageSize, bool activeOnly);

        /// <summary>
        /// Gets the next previous.
        /// </summary>
        /// <param name="postId">The Post id.</param>
        /// <returns></returns>
        public abstract INextPrevious GetNextPrevious(string postId);

        /// <summary>
        /// Gets the tags by Post.
        /// </summary>
        /// <param name="postId">The Post id.</param>
        /// <returns></returns>
        public abstract IList<Tag> GetTagsByPost(string postId);

        /// <summary>
        /// Gets the related Posts.
        /// </summary>
        /// <param name="post">The Post.</param>
        /// <returns></returns>
        public abstract IList<Post> GetRelatedPosts(Post post);

        /// <summary>
        /// Builds the tags for Post.
        /// </summary>
        /// <param name="BlogId">The blogger id.</param>
        /// <param name="PostId">The Postid.</param>
        /// <param name="TagId">The tag id.</param>
        /// <returns></returns>

        public abstract bool BuildTagsForPost(string BlogId, string PostId, string[] TagId);

        /// <summary>
        /// Inserts the file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>

        public abstract bool InsertFile(string filename, byte[] bytes);

        /// <summary>
        /// Creates the comment.
        /// </summary>
        /// <param name="comment">The comment.</param>
        /// <returns></returns>

        public abstract string CreateComment(Comment comment);

        /// <summary>
        /// Updates the comment.
        /// </summary>
        /// <param name="comment">The comment.</param>
        /// <returns></returns>

        public abstract string UpdateComment(Comment comment);

        /// <summary>
        /// Deletes the comment.
        /// </summary>
        /// <param name="commentID">The comment ID.</param>
        /// <returns></returns>
        public abstract string DeleteComment(string commentID);
        /// <summary>
        /// Gets the comments.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <param name="activeOnly">if set to <c>true</c> [active only].</param>
        /// <returns></returns>

        public abstract IPageableList<Comment> GetCommentsByAuthor(string username, int pageIndex, int pageSize, bool activeOnly);


        /// <summary>
        /// Gets the comments by blog id.
        /// </summary>
        /// <param name="blogId">The blogger id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <param name="activeOnly">if set to<c> true</c> [active only].</param>
        /// <returns></returns>
        public abstract IPageableList<Comment> GetCommentsByBlogId(string blogId, int pageindex, int pageSize, bool activeOnly);

        /// <summary>
        /// Gets the posts by month.
        /// </summary>
        /// <param name="blogId">The blogger id.</param>
        /// <param name="year">The year.</param>
        /// <param name="month">The month.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <param name="activeOnly">if set to<c> true</c> [active only].</param>
        /// <returns></returns>

        public abstract IPageableList<Post> GetPostsByMonth(string blogId, int year, int month, int pageIndex, int pageSize, bool activeOnly);

        /// <summary>
        /// Gets the posts by tag.
        /// </summary>
        /// <param name="blogId">The blogger id.</param>
        /// <param name="tagId">The tag id.</param>
        /// <param name="PageIndex">Index of the page.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <param name="activeOnly">if set to<c> true</c> [active only].</param>
        /// <returns></returns>

        public abstract IPageableList<Post> GetPostsByTag(string blogId, string tagId, int PageIndex, int pageSize, bool activeOnly);

        /// <summary>
        /// Gets the posts by keyword.
        /// </summary>
        /// <param name="blogId">The blogger id.</param>
        /// <param name="keyword">The keyword.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns></returns>

        public abstract IPageableList<Post> GetPostsByKeyword(string blogId, string keyword, int pageIndex, int pageSize);

        /// <summary>
        /// Gets the images by gallery.
        /// </summary>
        /// <param name="blogId">The blogger id.</param>
        /// <param name="gallery">The gallery.</param>
        /// <param name="PageIndex">Index of the page.</param>
        /// <param name="activeOnly">if set to<c> true</c> [active only].</param>
        /// <returns></returns>
        public abstract IList<Post> GetImagesByGallery(string blogId, string gallery, int PageIndex, bool activeOnly);


        /// <summary>
        /// Gets the posts by day.
        /// </summary>
        /// <param name="blogId">The blogger id.</param>
        /// <param name="year">The year.</param>
        /// <param name="month">The month.</param>
        /// <param name="day">The day.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <param name="activeOnly">if set to <c>true</c> [active only].</param>
        /// <returns></returns>
        public abstract IPageableList<Post> GetPostsByDay(string blogId, int year, int month, int day, int pageIndex, int pageSize, bool activeOnly);

        /// <summary>
        /// Gets the posts by year.
        /// </summary>
        /// <param name="blogId">The blogger id.</param>
        /// <param name="year">The year.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <param name="activeOnly">if set to<c> true</c> [active only].</param>
        /// <returns></returns>
        public abstract IPageableList<Post> GetPostsByYear(string blogId, int year, int pageIndex, int pageSize, bool activeOnly);
        /// <summary>
        /// Inserts the view counts.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <returns></returns>
        public abstract string InsertViewCounts(ViewCounts view);
        /// <summary>
        /// Associations the with live ID.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="guid">The unique id.</param>
        public abstract void AssociationWithLiveID(string username, string guid);
        /// <summary>
        /// Gets the user by live ID.
        /// </summary>
        /// <param name="guid">The guid.</param>
        /// <returns></returns>
        public abstract MembershipUser GetUserByLiveID(string guid);
        #endregion

        #region static Methods

        private static SelvavexProvider provider;
        private static readonly object sync = new object();

        /// <summary>
        /// The instance.
        /// </summary>
        /// <returns></returns>
        protected static SelvavexProvider Instance()
        {
            lock (sync)
            {
                if (provider == null)
                {
                    var element = (SelvavexConfigurationSection)ConfigurationManager.GetSection("Selvavex.MVC");
                    provider = element.Providers.GetInstance();
                }
            }
            return provider;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the application host.
        /// </summary>
        /// <value>The application host.</value>

        protected string ApplicationHost
        {
            get
            {
                const string application = "Selvavex.MVC.Blog";
                return application;
            }
        }

        #endregion

    }

    /// <summary>
    /// The BlogProviderExtensions class
    /// </summary>
    public static class BlogProviderExtensions
    {
        public static SelvavexProvider GetInstance(this DataProviderConfigurationElement element)
        {
            var providerSetting = element.Providers[element.DefaultProvider];
            return (SelvavexProvider)Activator.CreateInstance(Type.GetType(providerSetting.Type));
        }
    }
}
