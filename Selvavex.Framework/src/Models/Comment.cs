using System;
using System.ComponentModel.DataAnnotations;
using Selvavex.Framework.Models.Helper;
namespace Selvavex.Framework.Models
{
    public class Comment : Entity<Comment>,IEntity
    {
        /// <summary>
        /// 获取或设置一个值用以表示当前留言的发送者是否是博客作者
        /// </summary>
        public bool IsBlogAuthor 
        {
            get;

            set;
        }
        /// <summary>
        /// Gets or sets the source URL.
        /// </summary>
        /// <value>The source URL.</value>
        public string SourceUrl { get; set; }
        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
        public string Email { get; set; }
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public CommentType Type { get; set; }
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public CommentStatusFlags Status { get; set; }
        /// <summary>
        /// Gets or sets the ip address.
        /// </summary>
        /// <value>The ip address.</value>
        public System.Net.IPAddress IpAddress { get; set; }
        /// <summary>
        /// 获取一个值用以表示当前的客户是否是匿名的
        /// </summary>
        public bool IsAnonymouse
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the post id.
        /// </summary>
        /// <value>The post id.</value>
        public string PostId { get; set; }
        /// <summary>
        /// Gets or sets the blog id.
        /// </summary>
        /// <value>The blog id.</value>
        public string BlogId { get; set; }
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Title { get; set; }
        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Content { get; set; }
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
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Author
        {
            get;
            set;
        }
        /// <summary>
        /// 获取一个值用以表示当前电子日志是否可用
        /// </summary>
        public bool IsActive
        {
            get;
            set;
        }
        /// <summary>
        /// 当前留言的连接值
        /// </summary>
        public string RelativeLink
        {
            get
            {
                var post = Models.HostInfo.Current.GetBloggerById(BlogId).GetPostById(PostId, false);
                return string.Format("{0}#{1}", post.RelativeLink, Id);
            }
        }
        /// <summary>
        /// 管理员删除留言的连接
        /// </summary>
        public string DeleteCommentLink
        {
            get
            {
                var linkbase = Models.HostInfo.Current.GetBloggerById(BlogId).AdminCommentsLink;
                return string.Format("{0}?Id={1}", linkbase, Id);
            }
        }
    }
}
