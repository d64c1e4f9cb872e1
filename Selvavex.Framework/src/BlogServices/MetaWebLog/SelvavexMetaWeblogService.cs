/*
 * Serves the blog client XML-RPC API for one blog per request. Each method starts with
 * GetCurrentBlogger, which takes the blog from the request's BlogId query value, checks the
 * credentials through Membership and requires the user to be an administrator or author of that
 * blog. When that fails, each method returns its own empty value instead of raising a fault. Posts
 * are converted between the wire Post struct and the model Post, client categories are matched to
 * the blog's tags by title, and calls on a single post also check that it belongs to the blog.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CookComputing.XmlRpc;
using Selvavex.Framework.Models;
using Selvavex.Framework.Memberships;
using System.Web;
using System.Web.Security;

namespace Selvavex.Framework.BlogServices.MetaWebLog
{
    public class SelvavexMetaWeblogService : XmlRpcService, IMetaWeblog
    {
        /// <summary>
        /// 验证用户登录名和密码,如果用户登录名和密码错误，返回false
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        private bool IsValidLogin(string username, string password)
        {
            // Delegates to the configured default membership provider.
            if (Membership.ValidateUser(username, password))
                return true;
            return false;
        }
        /// <summary>
        /// 判断是否具备权限
        /// </summary>
        /// <param name="username"></param>
        /// <param name="blogID"></param>
        /// <returns></returns>
        private bool IfAuthor(string username, string blogID)
        {
            MembershipUser mu = Membership.GetUser(username);
            Blogger b = HostInfo.Current.GetBloggerById(blogID);
            // True when the user is an administrator or an author of the blog; either role allows
            // every method of this service.
            return mu.IsBloggerAdmin(b) || mu.IsBloggerAuthor(b);
        }
        private bool ValidateUser(string username, string password, string blogId)
        {
            // Credentials are checked before the role, so the user and blog are loaded only for a
            // valid login.
            if (!IsValidLogin(username, password))
                return false;
            if (!IfAuthor(username, blogId))
                return false;
            return true;
        }

        /// <summary>
        /// 转换Post类的对象
        /// </summary>
        /// <param name="post"></param>
        /// <returns></returns>
        private Post Convert(Selvavex.Framework.Models.Post post)
        {
            // Builds the wire form: categories are always empty, permalink and link are the same
            // absolute URL, a null excerpt or slug is sent as an empty string, and the author name
            // fills every user and author field.
            return new Post()
            {
                title = post.Title,
                categories = new string[0],
                dateCreated = post.DateCreated,
                description = post.Content,
                permalink = HostInfo.Current.GetAbsoluteLink(post.RelativeLink).ToString(),
                link = HostInfo.Current.GetAbsoluteLink(post.RelativeLink).ToString(),
                mt_excerpt = post.Description == null ? "" : post.Description,
                mt_basename = post.Slug == null ? "" : post.Slug,
                postid = post.Id,
                userid = post.Author,
                wp_author = post.Author,
                wp_author_id = post.Author,
                wp_author_display_name = post.Author
            };
        }
        private Selvavex.Framework.Models.Post Convert(Post post)
        {
            // Takes only title, content and excerpt from the client; NewPost fills in the dates,
            // flags, author and blog.
            return new Selvavex.Framework.Models.Post()
            {
                Title = post.title,
                Content = post.description,
                Description = post.mt_excerpt,
            };
        }

        private Blogger GetCurrentBlogger(string username, string password)
        {
            // Because the blog comes from the current request's query string, the endpoint URL
            // decides which blog a call acts on; null is returned when the credentials or role
            // check fails.
            Blogger b = HostInfo.Current.GetBloggerById(HttpContext.Current.Request.QueryString["BlogId"]);
            if (ValidateUser(username, password, b.Id))
                return b;
            return null;
        }
        #region IMetaWebLogApi Members
        /// <summary>
        /// 新建博客
        /// </summary>
        /// <param name="blogId">博客ID</param>
        /// <param name="username">用户名</param>
        /// <param name="password">用户密码</param>
        /// <param name="post">要求发表的博文</param>
        /// <param name="publish">是否发布</param>
        /// <returns></returns>
        public string NewPost(string blogId, string username, string password, Post post, bool publish)
        {
            Blogger b = GetCurrentBlogger(username, password);
            if (b != null)
            {
                Selvavex.Framework.Models.Post tmp = Convert(post);
                // Dates are UTC shifted by the blog's TimeZoneId in hours, e.g. TimeZoneId 8 at
                // 02:00 UTC stores 10:00; all three dates get that same value.
                tmp.DateSyndicated = tmp.DateCreated = tmp.DateModified = DateTime.Now.ToUniversalTime().AddHours(b.TimeZoneId);
                tmp.IsActive = publish;
                tmp.Author = username;
                tmp.BlogId = b.Id;
                tmp.DisplayComments = true;
                tmp.IsAggregated = true;
                tmp.SyndicateDescriptionOnly = false;
                tmp.CommentsClosed = false;
                // This later assignment is the one that holds, so IsAggregated follows publish.
                tmp.IsAggregated = publish;
                tmp.IsXHTML = true;
                tmp.SyndicateDescriptionOnly = false;

                IList<string> tarr = new List<string>();
                // A missing categories member counts as none. Each title is matched to a single
                // blog tag, unknown titles are dropped, and two tags with the same title make
                // SingleOrDefault throw.
                foreach (string category in post.categories ?? new string[0])
                {
                    Tag found = b.Tags.SingleOrDefault(tag => tag.Title == category);
                    if (found != null)
                        tarr.Add(found.Id);
                }
                // The id from SavePost is stored on the post and also sent back to the client.
                tmp.Id = b.SavePost(tmp, tarr.ToArray());
                return tmp.Id;
            }
            return "";
        }

        /// <summary>
        /// 编辑博客
        /// </summary>
        /// <param name="postId"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="post"></param>
        /// <param name="publish"></param>
        /// <returns></returns>
        public bool EditPost(string postId, string username, string password, Post post, bool publish)
        {
            Blogger b = GetCurrentBlogger(username, password);
            if (b != null)
            {
                Selvavex.Framework.Models.Post p = b.GetPostById(postId);
                // An unknown post id, or one from another blog, returns false before anything
                // changes.
                if (!BelongsTo(p, b))
                    return false;
                // Only title, content, modification time, active flag and tags are set here; the
                // creation date and the request's excerpt are left as they are.
                p.Title = post.title;
                p.Content = post.description;
                p.DateModified = DateTime.Now.ToUniversalTime().AddHours(b.TimeZoneId);
                p.IsActive = publish;

                IList<string> tarr = new List<string>();
                foreach (string category in post.categories ?? new string[0])
                {
                    Tag found = b.Tags.SingleOrDefault(tag => tag.Title == category);
                    if (found != null)
                        tarr.Add(found.Id);
                }
                b.UpdatePost(p, tarr.ToArray());
                return true;
            }
            return false;
        }
        /// <summary>
        /// 获取指定博客
        /// </summary>
        /// <param name="postId"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public Post GetPost(string postId, string username, string password)
        {
            Blogger b = GetCurrentBlogger(username, password);
            if (b != null)
            {
                Selvavex.Framework.Models.Post p = b.GetPostById(postId);
                if (BelongsTo(p, b))
                    return Convert(p);
            }
            // default(Post) has every field null or zero; it is what a rejected login or a post
            // from another blog returns.
            return default(Post);
        }

        private bool BelongsTo(Selvavex.Framework.Models.Post post, Blogger blogger)
        {
            // A null post fails this check, so callers need no separate null test.
            return post != null && post.BlogId == blogger.Id;
        }
        /// <summary>
        /// 发表文件，暂时只开通上传图片的功能 
        /// </summary>
        /// <param name="blogId"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public UrlData NewMediaObject(string blogId, string username, string password, FileData file)
        {
            Blogger b = GetCurrentBlogger(username, password);

            string fileUrl = "";
            if (b != null)
            {
                // The client's file name and bytes go to InsertMetaTagApisImage unchanged and its
                // returned URL is sent back; a rejected login gives an empty url.
                string fileName = file.name;
                fileUrl = b.InsertMetaTagApisImage(fileName, file.bits);
            }
            return new UrlData() { url = fileUrl };
        }

        /// <summary>
        /// 返回用户可用的类别
        /// </summary>
        /// <param name="blogId"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public CategoryInfo[] GetCategories(string blogId, string username, string password)
        {
            Blogger b = GetCurrentBlogger(username, password);
            if (b != null)
            {
                IList<Tag> ts = b.Tags;
                // Sized to the tag count and filled in order; description carries the tag title,
                // and the HTML and RSS URLs are the same tag link.
                CategoryInfo[] arr = new CategoryInfo[ts.Count];
                int ti = 0;
                foreach (Tag t in ts)
                {
                    arr[ti] = new CategoryInfo()
                    {
                        description = t.Title,
                        htmlUrl = HostInfo.Current.GetAbsoluteLink(t.RelativeLink).ToString(),
                        rssUrl = HostInfo.Current.GetAbsoluteLink(t.RelativeLink).ToString()
                    };
                    ti++;
                }
                return arr;
            }
            return null;
        }

        /// <summary>
        /// 返回最近文件
        /// </summary>
        /// <param name="blogId"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="numberOfPosts"></param>
        /// <returns></returns>
        public Post[] GetRecentPosts(string blogId, string username, string password, int numberOfPosts)
        {
            Blogger b = GetCurrentBlogger(username, password);
            if (b != null)
            {
                // Posts come through the cache layer for this blog, with numberOfPosts passed on,
                // and each goes through the wire Convert, so categories come back empty.
                Models.Helper.IPageableList<Selvavex.Framework.Models.Post> ps = CacheManger.Cacher.Current.GetPosts(b.Id, 0, numberOfPosts,false);
                IList<Post> plist = new List<Post>();
                foreach (Selvavex.Framework.Models.Post p in ps)
                {
                    plist.Add(Convert(p));
                }
                return plist.ToArray<Post>();
            }
            // A rejected login gives an empty array.
            return new Post[0];
        }

        /// <summary>
        /// 返回用户的博客
        /// </summary>
        /// <param name="apikey"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public BlogInfo[] GetUsersBlogs(string apikey, string username, string password)
        {
            // Lists at most one blog, the one named by the request, with its absolute link.
            Blogger b = GetCurrentBlogger(username, password);
            if (b != null)
                if (ValidateUser(username, password, b.Id))
                    return new BlogInfo[1] { new BlogInfo() { blogid = b.Id, blogName = b.Title, url = HostInfo.Current.GetAbsoluteLink(b.RelativeLink).ToString() } };
            return new BlogInfo[0];
        }

        /// <summary>
        /// 新建类别
        /// </summary>
        /// <param name="blog_id"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        public string NewCategory(string blog_id, string username, string password, NewCategoryInfo n)
        {
            Blogger b = GetCurrentBlogger(username, password);
            if (b != null)
            {
                // The category name is used as both title and description of the new tag.
                Tag t = new Tag();
                t.BlogId = b.Id;
                t.Description = n.name;
                t.Title = n.name;
                return b.CreateTag(t);
            }
            return "-1";
        }
        /// <summary>
        /// 删除博客
        /// </summary>
        /// <param name="appkey"></param>
        /// <param name="postid"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="publish"></param>
        /// <returns></returns>
        public bool DeletePost(string appkey, string postid, string username, string password, bool publish)
        {
            Blogger b = GetCurrentBlogger(username, password);
            if (b != null)
            {
                // Deletes only a post of this blog and returns DeletePost's result as it is.
                if (!BelongsTo(b.GetPostById(postid), b))
                    return false;
                return b.DeletePost(postid);
            }
            return false;
        }

        /// <summary>
        /// 获取作者列表
        /// </summary>
        /// <param name="blog_id"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public AuthorInfo[] GetAuthors(string blog_id, string username, string password)
        {
            Blogger b = GetCurrentBlogger(username, password);
            if (b != null)
            {
                IList<string> l = new List<string>();
                // Authors come first, then any administrators not already listed; e.g. authors a,
                // b and administrators b, c give a, b, c.
                foreach (var item in b.GetAuthors())
                {
                    l.Add(item);
                }
                foreach (var item in b.GetAdministrators())
                {
                    if (!l.Contains(item))
                        l.Add(item);
                }
                // The query is deferred and runs at ToArray; each name is looked up through
                // Membership, display_name is the user name and user_id is the provider key as
                // text.
                var rv = from user in l
                         let mu = Membership.GetUser(user)
                         select new AuthorInfo
                         {
                             display_name = mu.UserName,
                             user_email = mu.Email,
                             user_id = mu.ProviderUserKey.ToString(),
                             user_login = user
                         };
                return rv.ToArray<AuthorInfo>();
            }
            return new AuthorInfo[0];

        }
        #endregion
    }
}
