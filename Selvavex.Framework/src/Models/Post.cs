/*
 * Models one blog post: text and date properties, yes/no options packed into the single Flag bit
 * field, and computed links and lists. Each read of these looks up the owning blog through
 * HostInfo.Current and the data through Cacher.Current. The constructor seeds the defaults, and
 * Save(Comment) stamps and stores a comment for this post. Save then reports the insert, so that
 * Saved handlers such as SendMailTask can act on it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Web;
using System.Globalization;
using Selvavex.Framework.CacheManger;
using Selvavex.Framework.Models.Helper;

namespace Selvavex.Framework.Models
{
    /// <summary>
    /// Post Class 文章实体
    /// </summary>
    public class Post:Entity<Post>,IEntity
    {
        /// <summary>
        /// 获得或者设置标题，用以表示电子日志的标题
        /// </summary>
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Title
        {
            get;
            set;
        }
        /// <summary>
        /// 获得或者设置文章的内容
        /// </summary>
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Content
        {
            get;
            set;
        }
        /// <summary>
        /// 获得或者设置创建时间，用以表示电子日志的创建时间
        /// </summary>
        public DateTime DateCreated
        {
            get;
            set;
        }
        /// <summary>
        /// 获得或者设置修改时间，用以表示电子日志的最后修改时间
        /// </summary>
        public DateTime DateModified
        {
            get;
            set;
        }
        /// <summary>
        /// 获取一个值用以表示对当前电子日志更详细的描述
        /// </summary>
        public string Description
        {
            get;
            set;
        }
        /// <summary>
        /// 获取一个值用以表示当前电子日志的发布者
        /// </summary>
        public string Author
        {
            get;
            set;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Post"/> class.
        /// </summary>
        public Post()
        {
            // Flag starts at its zero default, so each flag setter below only adds or clears its
            // own bit. After this constructor IsActive, IsXHTML and IsAggregated are true and the
            // other flag properties read false; assigning false to SyndicateDescriptionOnly still
            // goes through its setter and clears that bit.
            Id = "";
            IsActive = true;
            IsXHTML = true;
            IsAggregated = true;
            Description = "";
            FeedbackCount = 0;
            PageViewCount = 0;
            AggViewCount = 0;
            Score = 0;
            Slug = "";
            SyndicateDescriptionOnly = false;
        }

        /// <summary>
        /// 获得当前文章的留言内容
        /// </summary>
        public IList<Comment> GetComments(int pageIndex,bool activeOnly) 
        {
            // Asks the cache layer for one page of comments, using a fixed page size of 10.
            return Cacher.Current.GetComments(this, pageIndex, 10, activeOnly);
        }

        /// <summary>
        /// 编辑当前文章的连接值
        /// </summary>
        public string EditPostLink
        {
            get
            {
                // With post Id 42 this gives {blog link}/admin/editpost?Id=42, where the blog link
                // comes from the blogger found by BlogId.
                return string.Format("{0}/admin/editpost?Id={1}",
                    Models.HostInfo.Current.GetBloggerById(BlogId).RelativeLink,
                     Id);
            }
        }
        /// <summary>
        /// 删除当前文章的连接值值
        /// </summary>
        public string DeletePostLink
        {
            get 
            {
                // The delete link reuses the blog's posts admin page and adds only the post Id as
                // a query parameter.
                string link = Models.HostInfo.Current.GetBloggerById(BlogId).AdminPostsLink;
                return string.Format("{0}?Id={1}", link, Id);
            }
        }

        /// <summary>
        /// 获得当前文章的相对链接值
        /// </summary>
        public string RelativeLink
        {
            get 
            {
                // Trace: Slug hello and Id 42 give the key hello_42. A null, empty or blank Slug
                // leaves the key as just 42.
                string key =Id;
                //加入Slug
                if (Slug != null && Slug.Trim().Length != 0)
                {
                    key = String.Format(CultureInfo.InvariantCulture, "{0}_{1}", Slug, key);
                }
                // Result: {blog link}/archive/yyyy/MM/dd/hello_42 followed by the host's
                // UrlExtension, with the date taken from DateCreated in invariant digits. Changing
                // Slug or DateCreated therefore changes the link.
                return String.Format(CultureInfo.InvariantCulture, "{2}/archive/{0}/{1}{3}", DateCreated.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture), 
                       key, Models.HostInfo.Current.GetBloggerById(BlogId).RelativeLink,
                       Models.HostInfo.Current.UrlExtension);
                
            }
        }

        /// <summary>
        /// 获取当前文章的留言内容
        /// </summary>
        public IList<Comment> GetComments() 
        {
            // Passes -1 as the page index and asks for active comments only; what -1 selects is
            // decided by Cacher.Current.GetComments.
            return GetComments(-1,true);
        }

        /// <summary>
        /// 保存留言
        /// </summary>
        public string Save(Comment comment) 
        {
            int timeZone = HostInfo.Current.GetBloggerById(BlogId).TimeZoneId;
            // The stored time is UTC now shifted by the blog's TimeZoneId in whole hours;
            // TimeZoneId 8 gives UTC+8 wall-clock time, the basis the database uses.
            comment.DateCreated = DateTime.Now.ToUniversalTime().AddHours(timeZone);//数据库中以UTC＋8为基准
            comment.Id = Cacher.Current.CreateComment(comment);
            // Saved is raised only after CreateComment has returned, so handlers can read the new
            // Id. SendMailTask's handler reacts to this Insert action.
            Entity<Comment>.OnSaved(comment, SaveAction.Insert);
            return comment.Id;
        }

        #region Next / Previous Posts
        /// <summary>
        /// 获取上一篇和下一篇
        /// </summary>
        public INextPrevious NextPrevious
        {
            get
            {
                if (Column == null || Column.Trim().Length == 0)
                {
                    return null;
                }
                return null;
            }
        }

        /// <summary>
        /// 获取相同标签文章
        /// </summary>
        public IList<Post> GetRelatedPost()
        {
            return null;
        } 
        #endregion

        public IList<Tag> Tags
        {
            get 
            {
                // The tags are not kept on the post: each read asks the cache layer again by Id.
                return Cacher.Current.GetTagsByPost(Id);
            }
        }
        #region 标志快捷方式
        /// <summary>
        /// 获取一个值用以表示是否显示当前的文章
        /// </summary>
        public bool IsActive
        {
            //前端才需要添加缺省条件
            get { return PostConfigFlagsCheck(PostConfigFlags.IsActive); }
            set { PostConfigFlagsSetter(PostConfigFlags.IsActive, value); }

        }
        /// <summary>
        /// 获取或设置一个值用以表示当前的文章允许发表评论
        /// </summary>
        public bool DisplayComments
        {
            get { return PostConfigFlagsCheck(PostConfigFlags.DisplayComments); }
            set { PostConfigFlagsSetter(PostConfigFlags.DisplayComments, value); }
        }
        /// <summary>
        /// 获取或设置一个值用以表示是否需要对此文章的内容进行XHtml验证
        /// </summary>
        public bool IsXHTML {
            get { return PostConfigFlagsCheck(PostConfigFlags.IsXHTML); }
            set { PostConfigFlagsSetter(PostConfigFlags.IsXHTML, value); }
        }
        /// <summary>
        /// 获取或设置一个值用以表示是否对此文章只是发布一部分内容
        /// </summary>
        public bool SyndicateDescriptionOnly {
            get { return PostConfigFlagsCheck(PostConfigFlags.SyndicateDescriptionOnly); }
            set { PostConfigFlagsSetter(PostConfigFlags.SyndicateDescriptionOnly, value); }
        }
        /// <summary>
        /// 获取或设置一个值用以表示是否需要对此文章进行统计
        /// </summary>
        public bool IsAggregated {
            get { return PostConfigFlagsCheck(PostConfigFlags.IsAggregated); }
            set { PostConfigFlagsSetter(PostConfigFlags.IsAggregated, value); }
        }
        /// <summary>
        /// 获取一个值用以表示当前的文章是否允许发表评论
        /// </summary>
        public bool CommentsClosed {
            get { return PostConfigFlagsCheck(PostConfigFlags.CommentsClosed); }
            set { PostConfigFlagsSetter(PostConfigFlags.CommentsClosed, value); }
        }
        /// <summary>
        /// PostConfigFlags的检查器
        /// </summary>
        internal bool PostConfigFlagsCheck(PostConfigFlags f)
        {
            // Returns true only when every bit of f is set, so a mask that combines several flags
            // needs all of them.
            return (Flag & f) == f; 
        }
        /// <summary>
        /// PostConfigFlags的设置器
        /// </summary>
        internal void PostConfigFlagsSetter(PostConfigFlags ep, bool select) 
        {
            if (select)
            {
                // OR turns the bit on and AND with the complement turns it off, leaving every
                // other bit of Flag untouched. For example, clearing IsActive leaves
                // DisplayComments as it was.
                Flag = Flag | ep;
            }
            else 
            {
                Flag = Flag & ~ep;
            }
        } 
        #endregion

        #region 简单属性
        /// <summary>
        /// 获得或者设置当前文章所属的博客ID
        /// </summary>
        public string BlogId
        {
            get;

            set;
        }
        /// <summary>
        /// 获得一个值用以表示当前文章的简称
        /// </summary>
        public string Slug
        {
            get;

            set;
        }
        /// <summary>
        /// 获得一个值用以表示统计浏览的数量
        /// </summary>
        public int AggViewCount
        {
            get;
            set;
        }
        /// <summary>
        /// 获得或者设置浏览的数量
        /// </summary>
        public int PageViewCount
        {
            get;
            set;
        }
        /// <summary>
        /// 获得或者设置收到留言的数量
        /// </summary>
        public int FeedbackCount
        {
            get;

            set;
        }
        /// <summary>
        /// 获得或者设置文章或栏目
        /// </summary>
        public string Column
        {
            get;

            set;
        }
        /// <summary>
        /// 先前——ConfigFlag,现在——TrackingFlag
        /// </summary>
        public PostConfigFlags Flag
        {
            // Backing store for all the flag shortcut properties; assigning it directly replaces
            // every flag at once.
            get;

            set;
        }
        /// <summary>
        /// 获得组配文章的时间UTC＋8
        /// </summary>
        public DateTime DateSyndicated
        {
            get;

            set;
        }
        /// <summary>
        /// 用来记录文章质量
        /// </summary>
        public int Score
        {
            get;
            set;
        } 
        #endregion

        /// <summary>
        /// 缓存键格式
        /// </summary>
        public static string CacherKeyFormat
        {
            get 
            {
                // A composite format string; filled with post Id 42 it gives POST:42.
                return "POST:{0}";
            }
        }

        /// <summary>
        /// 返回类型名称
        /// </summary>
        public override string ToString()
        {
            // Returns the type name rather than any post data.
            return "Post";
        }
        
    }
}
