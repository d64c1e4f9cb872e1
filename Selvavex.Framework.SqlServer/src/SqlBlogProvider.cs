/*
 * Implements the blog provider on SQL Server. Each data method calls one SelvavexSqlHelper
 * routine, turns the returned IDataReader rows into model objects through DataHelper, and disposes
 * the reader before returning. Paged reads expect two result sets from the database: first the
 * rows of the requested page, then a row holding the total item count that PageableList uses to
 * work out the page count. Write methods return the helper's result, either as a string id or as a
 * flag that is true when at least one row was affected. The install region reads versioned SQL
 * scripts embedded in the assembly and runs them, together with the initial version, application
 * and role records, in a single transaction. GetSystemStatus compares the version recorded in the
 * database with the framework version.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Security;
using Selvavex.Framework.Models;
using Selvavex.Framework.Models.Helper;
using Selvavex.Framework.SqlServer.Data;

#endregion

namespace Selvavex.Framework.SqlServer
{
    /// <summary>
    /// Holds no fields, so every call is independent and opens its own reader through the helper.
    /// </summary>
    internal class SqlBlogProvider : SelvavexProvider
    {

        #region SelvavexProvider 成员

        /// <summary>
        /// 创建一个博客
        /// </summary>
        /// <param name="host"></param>
        /// <param name="Subfolder"></param>
        /// <param name="owner"></param>
        /// <returns></returns>
        public override string CreateBlogger(HostInfo host, string Subfolder, string owner)
        {
            // Every blog created here gets the same fixed default title; the caller supplies only
            // the subfolder, the host name taken from HostInfo, and the owner. The helper's return
            // value is converted to a string and used as the new blog id.
            return SelvavexSqlHelper.CreateBlogger("我的博客",Subfolder,host.Host,owner).ToString();
        }

        /// <summary>
        /// 获取此站点上的所有博客
        /// </summary>
        /// <returns></returns>
        public override IList<Blogger> GetBloggers()
        {
            // The using block disposes the reader once the loop ends or throws, so the list is
            // fully built before the reader closes.
            using (IDataReader reader = SelvavexSqlHelper.GetBloggers())
            {
                IList<Blogger> bloggers = new List<Blogger>();
                while (reader.Read())
                {
                    bloggers.Add(DataHelper.LoadBlogger(reader));
                }
                return bloggers;
            }
        }

        #region Blogger

       

        /// <summary>
        /// 更新博客的属性
        /// </summary>
        /// <param name="blogger"></param>
        /// <returns></returns>
        public override bool UpdateBlogger(Blogger blogger)
        {
            // Reads blogger.Skin.Name, so a blogger with a null Skin throws NullReferenceException
            // before the database is reached. Flag and Type are stored as their integer enum
            // values, and the result is true only when the update affects at least one row.
            return SelvavexSqlHelper.UpdateBlogger(blogger.Id,blogger.Title,blogger.SubTitle,blogger.Skin.Name,
                blogger.TimeZoneId,blogger.News, blogger.PageSize, (int)blogger.Flag, (int)blogger.Type, blogger.TrackingCode,
                blogger.CustomMetaTags, blogger.SourceRssUrl, blogger.Author, blogger.CustomCssText)>0;
        }

        #endregion

        #region Post

        /// <summary>
        /// 分页获取最新的文章
        /// </summary>
        /// <param name="blogId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="activeOnly"></param>
        /// <returns></returns>
        public override IPageableList<Post> GetPosts(string blogId, int pageIndex, int pageSize,bool activeOnly)
        {
            // This is the two-result-set pattern that every paged query here follows: read all
            // rows of the current page, then move to the next result set and read the total count
            // from it. For example, 23 matching posts with pageSize 10 and pageIndex 2 would give
            // 3 loaded posts and a total of 23.
            using (IDataReader reader = SelvavexSqlHelper.GetPostsByBlogger(blogId, pageIndex, pageSize, activeOnly))
            {
                IList<Post> posts = new List<Post>();
                while (reader.Read())
                {
                    posts.Add(DataHelper.LoadPost(reader));
                }
                // The first result set has to be read to the end before this call, because the
                // reader moves forward only; the total-count row sits in the second set.
                reader.NextResult();
                return new PageableList<Post>(posts, pageIndex, pageSize, DataHelper.GetMaxItems(reader));
            }
        }

        /// <summary>
        /// 按月归档获取月归档
        /// </summary>
        /// <param name="blogId"></param>
        /// <returns></returns>
        public override IList<DateArchiver> GetMonthArchive(string blogId)
        {
            // Returns one DateArchiver per row, in the order the helper returns them, and an empty
            // list when the blog has no posts.
            using (IDataReader reader = SelvavexSqlHelper.GetMonthArchive(blogId))
            {
                IList <DateArchiver>dates=new List<DateArchiver>();
                while (reader.Read())
                {
                    dates.Add(DataHelper.LoadDateArchiver(reader));
                }
                return dates;
            }
        }

        /// <summary>
        /// 获取博客关联的TAG
        /// </summary>
        /// <param name="blogId">博客Id</param>
        /// <returns></returns>
        public override IList<Tag> GetTagsByBlogger(string blogId)
        {
            // Returns all tags linked to the blog with no paging; an empty result gives an empty
            // list, never null.
            using (IDataReader reader = SelvavexSqlHelper.GetTagsByBloggerId(blogId))
            {
                IList<Tag> tags = new List<Tag>();
                while (reader.Read())
                {
                    tags.Add(DataHelper.LoadTag(reader));
                }
                return tags;
            }
        }

        /// <summary>
        /// 获取相关链接
        /// </summary>
        /// <param name="blogId"></param>
        /// <returns></returns>
        public override IList<RelatedLinks> GetLinks(string blogId)
        {
            // Returns a new empty list on each call without a database query, so callers get an
            // empty collection rather than null.
            return new List<RelatedLinks>();
        }

        /// <summary>
        /// 获取一篇文章
        /// </summary>
        /// <param name="blogId"></param>
        /// <param name="Id"></param>
        /// <param name="activeOnly">如果为真，则只返回文章状态为Active的文章;否则返回任意文章</param>
        /// <returns></returns>
        public override Post GetPost(string blogId, string Id,bool activeOnly)
        {
            using (IDataReader reader = SelvavexSqlHelper.GetPostById(blogId, Id, activeOnly))
            {
                Post post = null;
                // Only the first row is used. When no row matches, for example because activeOnly
                // is true and the post is not Active, the method returns null.
                if (reader.Read())
                {
                    post = DataHelper.LoadPost(reader);
                }
                return post;
            }
        }

        /// <summary>
        /// 创建一篇文章
        /// </summary>
        /// <param name="post"></param>
        /// <returns></returns>
        public override string CreatePost(Post post)
        {
            // Flag is stored as its integer value, and the helper's return value is converted to a
            // string and becomes the new post id.
            return SelvavexSqlHelper.InsertPost(post.Title, post.Author, post.Content, post.Column, post.Description, post.BlogId,post.DateCreated,(int)post.Flag,post.Slug,post.DateSyndicated,0).ToString();
        }

        /// <summary>
        /// 删除一篇文章
        /// </summary>
        /// <param name="PostId"></param>
        /// <returns></returns>
        public override bool DeletePost(string PostId)
        {
            // True when at least one row was deleted; an unknown id gives false rather than an
            // exception.
            return SelvavexSqlHelper.DeletePost(PostId)>0;
        }

        /// <summary>
        /// 保存修改后的文章
        /// </summary>
        /// <param name="post"></param>
        /// <returns></returns>
        public override bool UpdatePost(Post post)
        {
            // Passes DateModified and not DateCreated, so the creation date is left out of the
            // update. The result is true when at least one row changed.
            return SelvavexSqlHelper.UpdatePost(post.Id,post.Title,post.Content,post.Author,post.Description,post.DateModified,(int)post.Flag,post.Slug,post.BlogId)>0;
        }

        #endregion

        #region Comment

        /// <summary>
        /// 获取文章评论
        /// </summary>
        /// <param name="post"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="activeOnly"></param>
        /// <returns></returns>
        public override IPageableList<Comment> GetComments(Post post,int pageIndex,int pageSize,bool activeOnly)
        {
            // post must not be null, because only its Id is sent to the helper.
            using (IDataReader reader = SelvavexSqlHelper.GetComments(post.Id,pageIndex,pageSize,activeOnly))
            {
                IList<Comment> comments = new List<Comment>();
                while (reader.Read())
                {
                    comments.Add(DataHelper.LoadComment(reader));
                }
                // Starts with the count of loaded comments, which is the total used when no second
                // result set is read.
                int maxItems = comments.Count;
                // A pageIndex of -1 skips the count result set, so the list reports only what was
                // loaded. For example, with pageIndex -1 and 7 comments returned, maxItems stays
                // 7. Any other pageIndex reads the total from the second result set, as the other
                // paged methods do.
                if (pageIndex != -1)
                {
                    reader.NextResult();
                    maxItems = DataHelper.GetMaxItems(reader);
                }
             
                return new PageableList<Comment>(comments,pageIndex,pageSize,maxItems);
            }
        }

        /// <summary>
        /// 创建一个评论
        /// </summary>
        /// <param name="comment"></param>
        /// <returns></returns>
        public override string CreateComment(Comment comment)
        {
            // Reads comment.IpAddress.ToString(), so a comment without an IP address throws
            // NullReferenceException. Type and Status are stored as their integer enum values, and
            // the last helper argument is passed as null.
            return SelvavexSqlHelper.InsertFeedback(comment.Title, comment.Content, comment.BlogId, comment.PostId,
                comment.Author,comment.IsBlogAuthor,comment.Email,comment.SourceUrl,(int)comment.Type,(int)comment.Status,
                comment.IpAddress.ToString (),comment.DateCreated,comment.DateModified,comment.IsAnonymouse,null).ToString();
        }

        /// <summary>
        /// 删除评论
        /// </summary>
        /// <param name="commentId"></param>
        /// <returns></returns>
        public override string DeleteComment(string commentId)
        {
            // Returns the helper's result converted to a string, not a boolean like the other
            // delete methods, so callers have to interpret that value themselves.
            return SelvavexSqlHelper.DeleteFeedback(commentId).ToString ();
        }
  
        #endregion

        #endregion

        #region Post
        /// <summary>
        /// 按月答复获取文章
        /// </summary>
        /// <param name="blogId"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="activeOnly"></param>
        /// <returns></returns>
        public override IPageableList<Post> GetPostsByMonth(string blogId, int year,int month,int pageIndex, int pageSize, bool activeOnly)
        {
            // The helper takes the paging arguments before the date parts, an order that differs
            // from this method's own parameters; year and month have to stay in the last two
            // positions when this call is edited.
            using (IDataReader reader = SelvavexSqlHelper.GetPostsByMonth(blogId,pageIndex,pageSize,activeOnly,year,month))
            {
                IList<Post> items = new List<Post>();
                while (reader.Read())
                {
                    items.Add(DataHelper.LoadPost(reader));
                }
                reader.NextResult();
                return new PageableList<Post>(items, pageIndex, pageSize, DataHelper.GetMaxItems(reader));
            }
        }

        /// <summary>
        /// 按Tag分类获取文章
        /// </summary>
        /// <param name="blogId"></param>
        /// <param name="tag"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="activeOnly"></param>
        /// <returns></returns>
        public override IPageableList<Post> GetPostsByTag(string blogId, string tag, int pageIndex, int pageSize, bool activeOnly)
        {
            // The tag is passed after the paging arguments, and the reader is consumed in two
            // result sets like the other paged queries.
            using (IDataReader reader = SelvavexSqlHelper.GetPostsByTag(blogId, pageIndex, pageSize, activeOnly,tag))
            {
                IList<Post> items = new List<Post>();
                while (reader.Read())
                {
                    items.Add(DataHelper.LoadPost(reader));
                }
                reader.NextResult();
                return new PageableList<Post>(items, pageIndex, pageSize, DataHelper.GetMaxItems(reader));
            }
        }

        /// <summary>
        /// 按天归档获取文章
        /// </summary>
        /// <param name="blogId"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="day"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="activeOnly"></param>
        /// <returns></returns>
        public override IPageableList<Post> GetPostsByDay(string blogId, int year, int month, int day,int pageIndex, int pageSize, bool activeOnly)
        {
            // As with the month query, year, month and day follow the paging arguments in the
            // helper call.
            using (IDataReader reader = SelvavexSqlHelper.GetPostsByDay(blogId, pageIndex, pageSize, activeOnly,year,month,day))
            {
                IList<Post> items = new List<Post>();
                while (reader.Read())
                {
                    items.Add(DataHelper.LoadPost(reader));
                }
                reader.NextResult();
                return new PageableList<Post>(items, pageIndex, pageSize, DataHelper.GetMaxItems(reader));
            }
        }

        /// <summary>
        /// 分页获取站点上最新的文章
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="activeOnly"></param>
        /// <returns></returns>
        public override IPageableList<Post> GetHostRecentPosts(int pageIndex, int pageSize, bool activeOnly)
        {
            // Not limited to one blog: queries posts across the whole host, paged and counted in
            // the same two-result-set form.
            using (IDataReader reader = SelvavexSqlHelper.GetHostPosts(pageIndex, pageSize, activeOnly))
            {
                IList<Post> items = new List<Post>();
                while (reader.Read())
                {
                    items.Add(DataHelper.LoadPost(reader));
                }
                reader.NextResult();
                return new PageableList<Post>(items, pageIndex, pageSize, DataHelper.GetMaxItems(reader));
            }
        }

        /// <summary>
        /// 按年归档获取文章
        /// </summary>
        /// <param name="blogId"></param>
        /// <param name="year"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="activeOnly"></param>
        /// <returns></returns>
        public override IPageableList<Post> GetPostsByYear(string blogId, int year, int pageIndex, int pageSize, bool activeOnly)
        {
            // Same two-result-set read as the other date archives, filtered by year only.
            using (IDataReader reader = SelvavexSqlHelper.GetPostsByYear(blogId, pageIndex, pageSize, activeOnly, year))
            {
                IList<Post> items = new List<Post>();
                while (reader.Read())
                {
                    items.Add(DataHelper.LoadPost(reader));
                }
                reader.NextResult();
                return new PageableList<Post>(items, pageIndex, pageSize, DataHelper.GetMaxItems(reader));
            }
        }


        /// <summary>
        /// 获取文章涉及到的Tag
        /// </summary>
        /// <param name="postId"></param>
        /// <returns></returns>
        public override IList<Tag> GetTagsByPost(string postId)
        {
            // The list is created outside the using block, so it is returned after the reader has
            // already been disposed; an empty result gives an empty list.
            IList<Tag> tags = new List<Tag>();
            
            using (IDataReader reader = SelvavexSqlHelper.GetTagsByPost(postId))
            {
                while (reader.Read())
                {
                    tags.Add(DataHelper.LoadTag(reader));
                }
            }
            return tags;
        }

        /// <summary>
        /// 按Keyword获取文章。
        /// </summary>
        /// <param name="blogId"></param>
        /// <param name="keyword"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override IPageableList<Post> GetPostsByKeyword(string blogId, string keyword, int pageIndex,int pageSize)
        {
            IList<Post> posts=new List<Post>();
            StringBuilder url = new StringBuilder("http://api.search.live.net/json.aspx?");
            url.Append(string.Format("appid={0}", "YOUR_APP_ID"));
            url.Append(string.Format("&query=site:{0} {1}", "blog.example/blog", keyword));
            url.Append("&version=2.0");
            url.Append(string.Format("&Market={0}", "zh-cn"));
            url.Append("&Sources=Web+RelatedSearch");
            return null;
        }

        #endregion



        #region Statistics
        /// <summary>
        /// 插入查看统计
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public override string InsertViewCounts(Tasks.Helper.ViewCounts view)
        {
           // The stored flag is true only for the WebView view type. Every other PageViewType is
           // recorded as false.
           return SelvavexSqlHelper.InsertViewCount(view.BlogId,view.PostId,view.ViewType==Tasks.Helper.PageViewType.WebView).ToString();
        }
        #endregion



        /// <summary>
        /// 插入上传文件
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public override bool InsertFile(string filename,byte[] bytes)
        {
            // Any file already at this path is removed first, so the call replaces it instead of
            // failing or appending.
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }
            // Creates missing parent directories so that opening the FileStream does not fail on a
            // new folder path.
            string dir = Path.GetDirectoryName(filename);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // FileMode.Create truncates or creates the file, and the method returns true once the
            // bytes have been handed to the writer.
            using (FileStream stream = new FileStream(filename, FileMode.Create))
            {
                BinaryWriter writer=new BinaryWriter(stream);
                writer.Write(bytes);
                return true;
            }
        }

        /// <summary>
        /// 获取主页显示的文章
        /// </summary>
        /// <returns></returns>
        public override IList<Post> GetMainFeeds(int totalCount)
        {
            IList<Post> posts=new List<Post>();
            // totalCount is passed to the helper as the size limit; every row returned is loaded
            // into the list.
            using (IDataReader reader = SelvavexSqlHelper.GetMainFeeds(totalCount))
            {
                while (reader.Read())
                {
                    posts.Add(DataHelper.LoadPost(reader));
                }
            }
            return posts;
        }

        /// <summary>
        /// 获取RSS的文章
        /// </summary>
        /// <param name="blogId"></param>
        /// <param name="TotalCount"></param>
        /// <returns></returns>
        public override IList<Post> GetFeeds(string blogId, int TotalCount)
        {IList<Post> posts=new List<Post>();
            // Same read pattern as GetMainFeeds, limited to one blog; TotalCount goes to the
            // helper unchanged.
            using (IDataReader reader = SelvavexSqlHelper.GetFeeds(blogId,TotalCount))
            {
                while (reader.Read())
                {
                    posts.Add(DataHelper.LoadPost(reader));
                }
            }
            return posts;
        }

      

        /// <summary>
        /// 创建Tag
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public override string CreateTag(Tag tag)
        {return SelvavexSqlHelper.CreateTag(tag.BlogId,tag.Title,tag.Description).ToString();
        }

        /// <summary>
        /// 更新TAg
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public override bool UpdateTag(Tag tag)
        {
            // True when at least one row was updated.
            return SelvavexSqlHelper.UpdateTag(tag.BlogId, tag.Title, tag.Description) > 0;
        }

        /// <summary>
        /// 删除Tag
        /// </summary>
        /// <param name="TagId"></param>
        /// <returns></returns>
        public override bool DeleteTag(string TagId)
        {
            // True when at least one row was deleted; an unknown id gives false.
            return SelvavexSqlHelper.DeleteTag(TagId) > 0;
        }

        /// <summary>
        /// 创建专栏
        /// </summary>
        /// <param name="blogId"></param>
        /// <param name="ColumnName"></param>
        /// <returns></returns>
        public override string CreateColumn(string blogId,string ColumnName)
        {
            // The helper's return value is converted to a string and used as the new column id.
            return SelvavexSqlHelper.CreateColumn(blogId, ColumnName).ToString ();
        }

        /// <summary>
        /// 删除专栏
        /// </summary>
        /// <param name="ColumnId"></param>
        /// <returns></returns>
        public override bool DeleteColumn(string ColumnId)
        {
            // True when at least one row was deleted.
            return SelvavexSqlHelper.DeleteColumn(ColumnId)>0;
        }

        /// <summary>
        /// 更新专栏
        /// </summary>
        /// <param name="columnId"></param>
        /// <param name="ColumnName"></param>
        /// <returns></returns>
        public override bool UpdateColumn(string columnId,string ColumnName)
        {
            // True when at least one row was updated.
            return SelvavexSqlHelper.UpdateColumn (columnId, ColumnName)>0;
        }

        /// <summary>
        /// 为文章创建标签
        /// </summary>
        /// <param name="BlogId"></param>
        /// <param name="PostId"></param>
        /// <param name="TagId"></param>
        /// <returns></returns>
        public override bool BuildTagsForPost(string BlogId,string PostId,string[] TagId)
        {
            // The whole TagId array is sent in one helper call, and the result is true when that
            // call reports at least one affected row.
            return SelvavexSqlHelper.BuildTagsForPost(BlogId,PostId, TagId)>0;
        }

        /// <summary>
        /// 获取博客内所有文章的评论
        /// </summary>
        /// <param name="blogId"></param>
        /// <param name="pageindex"></param>
        /// <param name="pageSize"></param>
        /// <param name="activeOnly"></param>
        /// <returns></returns>
        public override IPageableList<Comment> GetCommentsByBlogId(string blogId,int pageindex,int pageSize ,bool activeOnly)
        {
            IList<Comment> comments=new List<Comment>();
            // Unlike GetComments, this method has no pageIndex of -1 case: it always moves to the
            // second result set for the total.
            using (IDataReader reader = SelvavexSqlHelper.GetCommentsByBlogger(blogId,pageindex,pageSize,activeOnly))
            {
                while (reader.Read())
                { 
                    comments.Add(DataHelper.LoadComment(reader));
                }
                reader.NextResult();
               
                return new PageableList<Comment>(comments, pageindex, pageSize,DataHelper.GetMaxItems(reader));
            }
        }

        /// <summary>
        /// 通过LiveID获取成员帐户，如果没有则返回空
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public override MembershipUser GetUserByLiveID(string guid)
        {
            // Returns null when no account is linked to the guid; otherwise the first row is
            // converted into a MembershipUser.
            using (IDataReader reader=SelvavexSqlHelper.MembershipGetUserByLiveID(guid))
            {
                if (!reader.Read())
                    return null;
                return DataHelper.LoadUserFromReader(reader);
            }
        }

        /// <summary>
        /// 关联本地会员帐户至LiveID
        /// </summary>
        /// <param name="username"></param>
        /// <param name="guid"></param>
        public override void AssociationWithLiveID(string username, string guid)
        {
            // Returns nothing, so the caller gets no sign of whether the username exists.
            SelvavexSqlHelper.MembershipAssociationWithLiveID(username, guid);
        }

        /// <summary>
        /// 按用户名获取评论
        /// </summary>
        /// <param name="username"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="activeOnly"></param>
        /// <returns></returns>
        public override IPageableList<Comment> GetCommentsByAuthor(string username,int pageIndex,int pageSize ,bool activeOnly)
        {
            IList<Comment> comments = new List<Comment>();
            // Paged like the blog-wide comment query: rows first, then the total from the second
            // result set.
            using (IDataReader reader = SelvavexSqlHelper.GetCommentsByAuthor(username, pageIndex, pageSize, activeOnly))
            {
                while (reader.Read())
                {
                    comments.Add(DataHelper.LoadComment(reader));   
                }
                reader.NextResult();
                return new PageableList<Comment>(comments,pageIndex,pageSize,DataHelper.GetMaxItems(reader));
            }
        }

        #region unsupported

        // No stored procedure serves these operations; each call throws.

        public override string DeleteBlogger(Blogger blogger)
        {
            throw new NotSupportedException();
        }

        public override string ClearContent(Blogger blogger)
        {
            throw new NotSupportedException();
        }

        public override string CreateGallery(Blogger blogger)
        {
            throw new NotSupportedException();
        }

        public override IList<Post> GetImagesByGallery(string blogId, string gallery, int PageIndex, bool activeOnly)
        {
            throw new NotSupportedException();
        }

        public override INextPrevious GetNextPrevious(string postId)
        {
            throw new NotSupportedException();
        }

        public override IList<Post> GetRelatedPosts(Post post)
        {
            throw new NotSupportedException();
        }

        public override string UpdateComment(Comment comment)
        {
            throw new NotSupportedException();
        }

        public override void Upgrade()
        {
            throw new NotSupportedException();
        }

        #endregion

        #region install

        /// <summary>
        /// 获取当前安装的版本
        /// </summary>
        /// <returns></returns>
        private Version GetCurrentInstalledVersion()
        {
            // Returns the version recorded in the database, or null when no row exists or the
            // version procedure is missing.
            try
            {
                using (IDataReader reader = SelvavexSqlHelper.GetCurrentInstalledVersion())
                {
                    if (reader.Read())
                    {
                        // The three columns are cast straight to int, so a column of any other
                        // type throws InvalidCastException. The resulting Version has no revision
                        // component.
                        Version version = new Version((int)reader["Major"], (int)reader["Minor"], (int)reader["Build"]);
                        reader.Close(); //required to return DataReader to the Connection
                        return version;
                    }
                    reader.Close();//required to return DataReader to the Connection
                }
            }
            catch (SqlException ex)
            {
                // SQL Server error 2812 means the stored procedure could not be found. That is
                // taken to mean the schema has not been installed, so the method falls through to
                // return null and GetSystemStatus reports NeedsInstalltion. Any other SQL error
                // is rethrown so that a lost connection is not mistaken for an empty database.
                if (ex.Number != 2812)
                { //if error is not due to missing stored proc, rethrow
                    throw;//we may have lost connection to the database, etc
                }
            }
            //if no version is found, return null;
            return null;
        }

        /// <summary>
        /// 获取系统状态
        /// </summary>
        /// <returns></returns>
        public override SystemStatus GetSystemStatus()
        {
            // Needs installation when no version is recorded, needs an upgrade when the recorded
            // version is lower, and is complete when it is equal or higher.
            Version frameworkVersion = VersionInfo.FrameworkVersion;
            Version systemVersion = GetCurrentInstalledVersion();
            if (systemVersion == null)
            {
                return SystemStatus.NeedsInstalltion;
            }
            if (systemVersion < frameworkVersion)
            {
                return SystemStatus.NeedsUpgrade;
            }

            return SystemStatus.Complete;
        }

        /// <summary>
        /// 安装
        /// </summary>
        public override void Install()
        {
            // Requires a connection string named Selvavex.MVC in configuration; if it is missing,
            // the indexer returns null and reading ConnectionString throws NullReferenceException.
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["Selvavex.MVC"].ConnectionString))
            {
                conn.Open();
                // Every script and procedure call below is bound to this one transaction, so
                // either the whole installation is committed or none of it is.
                using (SqlTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        // The scripts are versioned installation scripts sorted by name. They must
                        // run before StoredProcedures.sql, because the procedures called below,
                        // including selvavex_versionadd, have to exist first.
                        string[] scripts = GetScripts();
                        foreach (string script in scripts)
                        {
                            // Scripts are passed by their short name as captured by GetScripts,
                            // not by the full manifest resource name, and each one runs in the
                            // transaction under the dbo schema.
                            ScriptsHelper.ScriptHelper.ExecuteScript(script, trans, "dbo");
                        }
                        ScriptsHelper.ScriptHelper.ExecuteScript("StoredProcedures.sql", trans, "dbo");
                        // Records the framework version that GetCurrentInstalledVersion later
                        // reads back, which is what moves GetSystemStatus away from
                        // NeedsInstalltion after a successful install.
                        string qry = "selvavex_versionadd";
                        SqlCommand comm = new SqlCommand(qry, conn, trans);
                        {
                            comm.CommandType = CommandType.StoredProcedure;
                            Version ver = VersionInfo.FrameworkVersion;
                            comm.Parameters.Add("@Major", SqlDbType.Int, 4).Value = ver.Major;
                            comm.Parameters.Add("@Minor", SqlDbType.Int, 4).Value = ver.Minor.ToString ();
                            comm.Parameters.Add("@Build", SqlDbType.Int, 4).Value = ver.Build.ToString();

                            comm.ExecuteNonQuery();
                            #region common System init
                            // Creates the root application named "/" and then the HostAdmins role
                            // in that application, both inside the same transaction.
                            qry = "Selvavex_Applications_CreateApplication";
                            comm = new SqlCommand(qry, conn, trans);
                            comm.CommandType = CommandType.StoredProcedure;
                            comm.Parameters.Add("@ApplicationName",SqlDbType.NVarChar ,256).Value="/";
                            comm.Parameters.Add("@ApplicationId", SqlDbType.UniqueIdentifier,0).Value = Guid.Empty;
                            comm.ExecuteNonQuery();
                            qry = "selvavex_Roles_CreateRole";
                            comm = new SqlCommand(qry, conn, trans);
                            comm.CommandType = CommandType.StoredProcedure;
                            comm.Parameters.Add("@ApplicationName", SqlDbType.NVarChar, 256).Value = "/";
                            comm.Parameters.Add("@RoleName", SqlDbType.NVarChar, 256).Value = "HostAdmins";
                            comm.ExecuteNonQuery();
                            #endregion
                            // Commit is reached only after every script and procedure call has
                            // succeeded.
                            trans.Commit();
                        }
                    }
                    catch (Exception)
                    {
                        // On any failure the whole transaction is undone and the original
                        // exception is rethrown to the caller.
                        trans.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// 获取纳入程序的Sql文件
        /// </summary>
        /// <returns></returns>
        private string[] GetScripts()
        {
            // Returns the short names of the embedded installation scripts whose version is at or
            // below the framework version, sorted by version.
            Version frameworkVersion = VersionInfo.FrameworkVersion;
            // Matches resource names that end in Installation followed by a four-part version and
            // .sql. ScriptName keeps only that tail, so "Some.Namespace.Installation.1.0.0.0.sql"
            // yields "Installation.1.0.0.0.sql" with version 1.0.0.0.
            const string pattern = @"(?<ScriptName>Installation\.(?<version>\d+\.\d+\.\d+\.\d+)\.sql)$";
            var rgx = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            StringCollection scripts = new StringCollection();
            string[] names = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            foreach (string name in names)
            {
                Match match = rgx.Match(name);
                if (match.Success)
                {
                    // The regex guarantees four numeric parts here, so the Version constructor
                    // gets a well-formed string.
                    Version scriptversion = new Version(match.Groups["version"].Value);

                    if (scriptversion <= frameworkVersion)
                        scripts.Add(match.Groups["ScriptName"].Value);
                }
            }
             string[] scriptsArray = new string[scripts.Count];
            scripts.CopyTo(scriptsArray, 0);
            // Sorted by version, so "Installation.1.9.0.0.sql" runs before
            // "Installation.1.10.0.0.sql". An empty result gives an empty array, and the
            // installation then runs only StoredProcedures.sql.
            Array.Sort(scriptsArray, (a, b) => new Version(rgx.Match(a).Groups["version"].Value).CompareTo(new Version(rgx.Match(b).Groups["version"].Value)));
            return scriptsArray;
        }

        /// <summary>
        /// 解压嵌入到程序集的脚本文件
        /// </summary>
        /// <param name="scriptName"></param>
        /// <returns></returns>
        private string UnpackEmbeddedScript(string scriptName)
        {
            // Reads one embedded resource from this assembly as UTF-8 text.
            Assembly asm = Assembly.GetExecutingAssembly();
            // GetManifestResourceStream returns null for an unknown name, and the StreamReader
            // constructor then throws ArgumentNullException, so scriptName must be the full
            // resource name.
            Stream stream = asm.GetManifestResourceStream(scriptName);
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
        #endregion
    }
}
