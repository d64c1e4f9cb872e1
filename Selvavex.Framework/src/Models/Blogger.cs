/*
 * Represents one blog: its settings, counters and on/off switches, plus the URLs of its public and
 * admin pages, all built from SubFolder through RelativeLink. Reads and writes of posts, tags,
 * comments, archives, links and uploads go through Cacher.Current, keyed by this blog's Id, and
 * PageSize sets how many items each page or feed holds. Paged results get HomeUrl set so their
 * pager URLs lead back to the right listing. The boolean switches are views over the single Flag
 * field, read with BlogConfigFlagsCheck and changed with BlogConfigFlagsSetter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using Selvavex.Framework.CacheManger;
using Selvavex.Framework.Memberships;
using Selvavex.Framework.Models.Helper;
using Selvavex.Framework.SkinManager;

namespace Selvavex.Framework.Models
{
    /// <summary>
    /// Bloger实体类 
    /// </summary>
    public class Blogger : Entity<Blogger>, IEntity
    {
        /// <summary>
        /// Blog标题
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Blog内容
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime DateCreated { get; set; }
        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime DateModified { get; set; }
        /// <summary>
        /// Blog描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 创建Blog的用户名
        /// </summary>
        public string Author { get; set; }

        public Blogger()
        {
        }

        /// <summary>
        /// Blogger实体 
        /// 称呼可能不准确
        /// </summary>
        /// <param name="Subfolder">Blog所在的文件夹</param>
        /// <param name="ownerUser">创建Blog的用户名</param>
        public Blogger(string Subfolder, string ownerUser)
        {
            // A new blog starts with no comments and Flag set to None, so every flag-backed switch
            // such as IsActive or CommentsEnabled reads false until it is set. PageSize and the
            // other settings keep their default values here.
            this.SubFolder = Subfolder;
            this.Author = ownerUser;
            this.CommentCount = 0;
            this.Flag = BlogConfigFlags.None;
        }

        /// <summary>
        /// Blog显示在页面Head部分RSD(Really Simple Discovery)的链接
        /// </summary>
        public string RsdLink
        {
            get
            {
                // For a RelativeLink of "/myblog", the result is "/myblog/RSD" followed by
                // HostInfo.Current.UrlExtension, which is read on every call.
                return String.Format(CultureInfo.InvariantCulture, "{0}/RSD{1}", RelativeLink, HostInfo.Current.UrlExtension);
            }
        }

        /// <summary>
        /// Blog的联系人链接
        /// </summary>
        public string ContactLink
        {
            get
            {
                return String.Format(CultureInfo.InvariantCulture, "{0}/contact{1}", RelativeLink, HostInfo.Current.UrlExtension);
            }
        }

        /// <summary>
        /// Post管理页面的地址
        /// </summary>
        public string AdminPostsLink
        {
            get
            {
                // The admin page links all follow the same pattern, RelativeLink plus a fixed
                // path, for example "/myblog/admin/posts". Unlike RssLink, RsdLink, TagUrl and
                // ArchiveMonthUrl, they take no URL extension.
                return string.Format(CultureInfo.InvariantCulture, "{0}/admin/posts", RelativeLink);
            }
        }

        /// <summary>
        /// Tag管理页面的地址
        /// </summary>
        public string AdminTagsLink
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}/admin/tags", RelativeLink);
            }
        }

        /// <summary>
        /// Column管理页面的地址
        /// </summary>
        public string AdminColumnsLink
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}/admin/columns", RelativeLink);
            }
        }

        /// <summary>
        /// 创建Post的链接
        /// </summary>
        public string InsertPostLink
        {
            get
            {
                return String.Format("{0}/admin/editpost", RelativeLink);
            }
        }

        /// <summary>
        /// Statistics管理页面的地址
        /// </summary>
        public string AdminStatsLink
        {
            get
            {
                return String.Format(CultureInfo.InvariantCulture, "{0}/admin/stats", RelativeLink);
            }
        }

        /// <summary>
        /// Comments管理页面的地址
        /// </summary>
        public string AdminCommentsLink
        {
            get
            {
                return String.Format(CultureInfo.InvariantCulture, "{0}/admin/comments", RelativeLink);
            }
        }

        /// <summary>
        /// Users管理页面的地址
        /// </summary>
        public string AdminUsersLink
        {
            get
            {
                return String.Format(CultureInfo.InvariantCulture, "{0}/admin/users", RelativeLink);
            }
        }

        /// <summary>
        /// Settings管理页面的地址
        /// </summary>
        public string AdminSettingsLink
        {
            get
            {
                return String.Format(CultureInfo.InvariantCulture, "{0}/admin/settings", RelativeLink);
            }
        }
        /// <summary>
        /// Links管理页面的地址
        /// </summary>
        public string AdminLinksLink
        {
            get
            {
                return String.Format(CultureInfo.InvariantCulture, "{0}/admin/Links", RelativeLink);
            }
        }

        /// <summary>
        /// AboutUs管理页面的地址
        /// </summary>
        public string AboutUsLink
        {
            get
            {
                return String.Format(CultureInfo.InvariantCulture, "{0}/admin/AboutUs", RelativeLink);
            }
        }
        /// <summary>
        /// Blog的相对路径 这个模型中的SubFolder
        /// </summary>
        public string RelativeLink
        {
            get
            {
                // SubFolder "myblog" gives "/myblog". Every link on this class is built on this
                // value, so changing SubFolder moves all of them.
                return VirtualPathUtility.Combine("/", SubFolder);
            }
        }

        /// <summary>
        /// Blog的RSS链接
        /// </summary>
        public string RssLink
        {
            get
            {
                return String.Format(CultureInfo.InvariantCulture, "{0}/rss{1}", RelativeLink, HostInfo.Current.UrlExtension);
            }
        }
        /// <summary>
        /// Blog的MetaWeblogApi链接
        /// </summary>
        public string ServiceUrl
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}/MetaWeblogApi", RelativeLink);
            }
        }

        /// <summary>
        /// 根据年份，月份返回一个帖子归档路径
        /// </summary>
        /// <param name="year">year</param>
        /// <param name="month">month</param>
        /// <returns></returns>
        public string ArchiveMonthUrl(int year, int month)
        {
            // The month is written without padding: year Y and month 3 give "/myblog/archive/Y/3"
            // plus the extension, never ".../03".
            return String.Format(CultureInfo.InvariantCulture, "{0}/archive/{1}/{2}{3}", RelativeLink, year, month, HostInfo.Current.UrlExtension);
        }

        /// <summary>
        /// 返回标签链接
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public string TagUrl(string tag)
        {
            // Tag "news" gives "/myblog/tags/news" plus the extension. GetPostsByTag uses this as
            // the pager's HomeUrl.
            return string.Format(CultureInfo.InvariantCulture, "{0}/tags/{1}{2}", RelativeLink, tag, HostInfo.Current.UrlExtension);
        }

        public bool IsAdmin
        {
            get
            {
                // Membership.GetUser() returns null for an anonymous request, and that case gives
                // false before any user check is made.
                MembershipUser user = Membership.GetUser();
                if (user == null)
                    return false;
                return user.IsBloggerAdmin(this);
            }
        }

        public bool IsAuthor
        {
            get
            {
                MembershipUser user = Membership.GetUser();
                if (user == null)
                    return false;
                return user.IsBloggerAuthor(this);
            }
        }
        public IList<Post> GetFeeds()
        {
            // PageSize also sets the number of posts returned for the feed.
            return Cacher.Current.GetFeeds(Id, PageSize);
        }
        public IPageableList<Post> GetPostsByPage(int PageIndex)
        {
            // This overload always asks for active posts only.
            return GetPostsByPage(PageIndex, true);
        }
        public IPageableList<Post> GetPostsByPage(int PageIndex, bool activeOnly)
        {
            var result = Cacher.Current.GetPosts(Id, PageIndex, PageSize, activeOnly);
            // Setting HomeUrl lets the returned list build pager links such as "/myblog?page=1".
            result.HomeUrl = this.RelativeLink;
            return result;
        }
        public IPageableList<Post> GetPostsByYear(int year, int PageIndex)
        {
            var result = Cacher.Current.GetPostsByYear(Id, year, PageIndex, PageSize, true);
            result.HomeUrl = String.Format(CultureInfo.InvariantCulture, "{0}/archive/{1}{2}", RelativeLink, year, HostInfo.Current.UrlExtension);
            return result;
        }
        public IPageableList<Post> GetPostsByMonth(int year, int month, int PageIndex)
        {
            var result = Cacher.Current.GetPostsByMonth(Id, year, month, PageIndex, PageSize, true);
            result.HomeUrl = ArchiveMonthUrl(year, month);
            return result;
        }
        public IPageableList<Post> GetPostsByDay(int year, int month, int day, int PageIndex)
        {
            var result = Cacher.Current.GetPostsByDay(Id, year, month, day, PageIndex, PageSize, true);
            result.HomeUrl = String.Format(CultureInfo.InvariantCulture, "{0}/archive/{1}/{2}/{3}{4}", RelativeLink, year, month, day, HostInfo.Current.UrlExtension);
            return result;
        }
        public IPageableList<Post> GetPostsByTag(string tag, int pageIndex, bool activeOnly)
        {
            var result = Cacher.Current.GetPostsByTag(Id, tag, pageIndex, PageSize, activeOnly);
            // Pager links for a tag listing stay on the tag page: TagUrl("news") followed by
            // "?page=2".
            result.HomeUrl = TagUrl(tag);
            return result;
        }

        public IPageableList<Post> GetPostsByTag(string tag, int pageIndex)
        {
            return GetPostsByTag(tag, pageIndex, true);
        }

        /// <summary>
        /// 根据id获取帖子
        /// </summary>
        /// <param name="Id">Post Id</param>
        /// <returns>如果没有，返回null</returns>
        public Post GetPostById(string Id)
        {
            // This overload returns only active posts; the two-argument overload can include the
            // others.
            return GetPostById(Id, true);
        }

        /// <summary>
        /// 根据Id获取Post
        /// </summary>
        /// <param name="Id">post id</param>
        /// <param name="ActiveOnly"></param>
        /// <returns>如果没有返回null</returns>
        public Post GetPostById(string Id, bool ActiveOnly)
        {
            // The parameter Id, which is the post's, hides the property, so this.Id is needed to
            // pass the blog's own Id first.
            return Cacher.Current.GetPost(this.Id, Id, ActiveOnly);
        }
        public string InsertMetaTagApisImage(string filename, Byte[] bytes)
        {
            // The upload target is {upload folder}/{blog Id}/{filename}, so each blog writes into
            // its own subfolder of HostInfo.Current.MetaTagApiUploadedFolder.
            string baseDirectory = String.Format("{0}/{1}", HostInfo.Current.MetaTagApiUploadedFolder, Id);
            string directory = String.Format("{0}/{1}", baseDirectory, filename);
            // The base path is normalized and ends in exactly one separator, so the prefix test
            // below matches only paths inside this folder. For blog "7", a path under folder "70"
            // does not start with "...\7\".
            string basePath = Path.GetFullPath(HttpContext.Current.Server.MapPath(baseDirectory))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string filePath = Path.GetFullPath(HttpContext.Current.Server.MapPath(directory));
            // GetFullPath has already resolved any ".." in filename, so "../8/a.png" lands in blog
            // 8's folder, fails this test and throws. Subfolders inside the blog's own folder are
            // still accepted.
            if (!filePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The file name must refer to a file inside the upload folder.", "filename");
            }
            // The public link is built from the virtual path, not from the checked physical path.
            string link = HostInfo.Current.GetAbsoluteLink(directory).ToString();
            if (Cacher.Current.InsertFile(filePath, bytes))
            {
                return link;
            }
            return string.Empty;
        }
        public string SavePost(Post post, string[] tags)
        {
            // CreatePost must run first, because the id it returns is what the tags are attached
            // to. The tags use post.BlogId, not this blog's Id.
            string ret = Cacher.Current.CreatePost(post);
            Cacher.Current.BuildTagsForPost(post.BlogId, ret, tags);
            return ret;
        }
        public bool DeleteComment(string id)
        {
            Cacher.Current.DeleteComment(id);
            return true;
        }

        public bool DeletePost(string postId)
        {
            return Cacher.Current.DeletePost(postId);
        }

        public bool DeleteTag(string id)
        {
            return Cacher.Current.DeleteTag(Id, id);
        }

        public bool UpdatePost(Post post, string[] tags)
        {
            // Here the post already has an Id, and its tags are rebuilt after the update whatever
            // the update returned.
            var ret = Cacher.Current.UpdatePost(post);
            Cacher.Current.BuildTagsForPost(post.BlogId, post.Id, tags);
            return ret;
        }

        public string CreateTag(Tag tag)
        {
            return Cacher.Current.CreateTag(tag);
        }

        public IList<Tag> Tags
        {
            get
            {
                var tags = Cacher.Current.GetTagsByBlogger(Id);
                // Ids are strings, so the order is by string comparison: "10" sorts before "9".
                return tags.OrderBy(t => t.Id).ToList();
            }
        }

        public IList<DateArchiver> Archivers
        {
            get
            {
                // Returns the archive months as the cache gives them; no sorting is applied here.
                return Cacher.Current.GetMonthArchive(Id);
            }
        }

        public IPageableList<Comment> GetComments(int pageIndex, bool activeOnly)
        {
            // Uses this blog's PageSize; the overload below takes an explicit size.
            return Cacher.Current.GetCommentsByBlogId(Id, pageIndex, PageSize, activeOnly);
        }

        public IPageableList<Comment> GetComments(int pageIndex, int pageSize, bool activeOnly)
        {
            return Cacher.Current.GetCommentsByBlogId(Id, pageIndex, pageSize, activeOnly);
        }

        public IList<RelatedLinks> Links
        {
            get
            {
                return GetLinks();
            }
        }

        protected IList<RelatedLinks> GetLinks()
        {
            return Cacher.Current.GetLinks(Id);
        }

        /// <summary>
        /// Blog统计代码
        /// </summary>
        public string TrackingCode { get; set; }
        /// <summary>
        /// 用来保存Blog是否可访问，是否开启Trackbacks，是否开启Comments等的标志
        /// </summary>
        public BlogConfigFlags Flag { get; set; }
        /// <summary>
        /// Items per page for every paged read here, and the item count for GetFeeds.
        /// </summary>
        public int PageSize { get; set; }
        public virtual int TimeZoneId { get; set; }
        /// <summary>
        /// Blog在站点中地址
        /// </summary>
        public string SubFolder { get; set; }
        /// <summary>
        /// Blog的二级标题
        /// </summary>
        public string SubTitle { get; set; }
        /// <summary>
        /// 最新动态
        /// </summary>
        public string News { get; set; }
        /// <summary>
        /// Blog使用的模板
        /// </summary>
        public SkinTemplate Skin { get; set; }
        /// <summary>
        /// Blog可被访问的网址，只有当Blog是独立域名才起作用，
        /// </summary>
        public string Host { get; set; }
        /// <summary>
        /// Blog使用的语言
        /// </summary>
        public string Language { get; set; }
        /// <summary>
        /// Blog中帖子总数
        /// </summary>
        public int PostCount { get; set; }
        /// <summary>
        /// 评论总数
        /// </summary>
        public int CommentCount { get; set; }
        /// <summary>
        /// TrackBacks总数
        /// </summary>
        public int PingTrackCount { get; set; }
        /// <summary>
        /// 这里存着meta标签部分
        /// </summary>
        public string CustomMetaTags { get; set; }
        /// <summary>
        /// 关键字
        /// </summary>
        public string Keywords { get; set; }
        /// <summary>
        /// Css样式
        /// </summary>
        public string CustomCssText { get; set; }
        /// <summary>
        /// Blog的Rss链接
        /// </summary>
        public string SourceRssUrl { get; set; }
        /// <summary>
        /// 此Blog是否已经被列入聚合列表
        /// </summary>
        public bool IsAggregated
        {
            get
            {
                // Each switch below reads and writes only its own bit of Flag, so switches can
                // change independently of each other.
                return BlogConfigFlagsCheck(BlogConfigFlags.IsAggregated);
            }
            set
            {
                BlogConfigFlagsSetter(BlogConfigFlags.IsAggregated, value);
            }
        }
        /// <summary>
        /// 此Blog是否处于活跃的状态
        /// </summary>
        public bool IsActive
        {
            get
            {
                return BlogConfigFlagsCheck(BlogConfigFlags.IsActive);
            }
            set
            {
                BlogConfigFlagsSetter(BlogConfigFlags.IsActive, value);
            }
        }
        /// <summary>
        /// 开启MetaWeblogApi服务设置
        /// </summary>
        public bool EnableServiceAccess
        {
            get
            {
                return BlogConfigFlagsCheck(BlogConfigFlags.EnableServiceAccess);
            }
            set
            {
                BlogConfigFlagsSetter(BlogConfigFlags.EnableServiceAccess, value);
            }
        }
        /// <summary>
        /// 开启评论
        /// </summary>
        public bool CommentsEnabled
        {
            get
            {
                return BlogConfigFlagsCheck(BlogConfigFlags.CommentsEnabled);
            }
            set
            {
                BlogConfigFlagsSetter(BlogConfigFlags.CommentsEnabled, value);
            }
        }
        /// <summary>
        /// 开启TrackBacks
        /// </summary>
        public bool TrackBacksEnabled
        {
            get
            {
                return BlogConfigFlagsCheck(BlogConfigFlags.TrackbacksEnabled);
            }
            set
            {
                BlogConfigFlagsSetter(BlogConfigFlags.TrackbacksEnabled, value);
            }
        }
        /// <summary>
        /// 开启匿名评论
        /// </summary>
        public bool AnonymousCommentsEnabled
        {
            get
            {
                return BlogConfigFlagsCheck(BlogConfigFlags.AnonymousCommentsEnabled);
            }
            set
            {
                BlogConfigFlagsSetter(BlogConfigFlags.AnonymousCommentsEnabled, value);
            }
        }
        public bool AutoFriendlyUrlEnabled
        {
            get
            {
                return BlogConfigFlagsCheck(BlogConfigFlags.AutoFriendlyUrlEnabled);
            }
            set
            {
                BlogConfigFlagsSetter(BlogConfigFlags.AutoFriendlyUrlEnabled, value);
            }
        }
        public bool CommentNotificationEnabled
        {
            get
            {
                return BlogConfigFlagsCheck(BlogConfigFlags.CommentNotificationEnabled);
            }
            set
            {
                BlogConfigFlagsSetter(BlogConfigFlags.CommentNotificationEnabled, value);
            }
        }

        /// <summary>
        /// 是否展示作者的email在RSS上
        /// </summary>
        public bool ShowAuthorEmailAddressinRss
        {
            get
            {
                return BlogConfigFlagsCheck(BlogConfigFlags.ShowAuthorEmailAddressinRss);
            }
            set
            {
                BlogConfigFlagsSetter(BlogConfigFlags.ShowAuthorEmailAddressinRss, value);
            }
        }

        public bool CommentModerationEnabled
        {
            get
            {
                return BlogConfigFlagsCheck(BlogConfigFlags.CommentModerationEnabled);
            }
            set
            {
                BlogConfigFlagsSetter(BlogConfigFlags.CommentModerationEnabled, value);
                
            }
        }
        /// <summary>
        /// 检测当前所设置的标志是否包含此枚举
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        internal bool BlogConfigFlagsCheck(BlogConfigFlags f)
        {
            // True only when every bit of f is set: for a mask A|B, a Flag holding only A gives
            // false.
            return (Flag & f) == f;
        }

        internal void BlogConfigFlagsSetter(BlogConfigFlags ep, bool select)
        {
            if (select)
            {
                this.Flag |= ep;//将ep标志设置到flag中
            }
            else
            {
                // Clearing masks out only the bits of ep, so clearing CommentsEnabled from
                // IsActive|CommentsEnabled leaves IsActive.
                Flag = Flag & ~ep;
            }
        }

        /// <summary>
        /// Blog类
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns the fixed text "Blogger" for every instance, not the blog's Title.
            return "Blogger";
        }
        /// <summary>
        /// Blog类型
        /// </summary>
        public BloggerType Type { get; set; }
    }

}
