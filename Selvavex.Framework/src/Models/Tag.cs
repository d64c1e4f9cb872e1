/*
 * Holds a blog tag's name, id, owning blog, post count and description. It builds the tag's public
 * link and delete link from the owning blogger, which is looked up by BlogId on every read of
 * those properties.
 */
using System;
using System.Globalization;

namespace Selvavex.Framework.Models
{
    /// <summary>
    /// 博文标签类
    /// </summary>
    [Serializable]
    public class Tag
    {

        /// <summary>
        /// 标签名
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 标签编号
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 标签所属的博客编号
        /// </summary>
        public string BlogId { get; set; }

        /// <summary>
        /// 此标签下的所有选入的文章数量
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 所属博文
        /// </summary>
        public IEntity Parent { get; set; }

        /// <summary>
        /// 标签描述
        /// </summary>
        public string Description { get; set; }


        /// <summary>
        /// 标签的相对链接
        /// </summary>
        public string RelativeLink
        {
            get
            {
                // With a blogger RelativeLink of "/blog" and Id "net", this yields
                // "/blog/tags/net.aspx"; invariant culture keeps the format independent of the
                // server locale.
                return string.Format(CultureInfo.InvariantCulture, "{0}/tags/{1}{2}"
                    , HostInfo.Current.GetBloggerById(this.BlogId).RelativeLink, this.Id, ".aspx");
            }
        }

        /// <summary>
        /// 删除指定标签的链接
        /// </summary>
        public string DeleteTagLink
        {
            get
            {
                // Appends the tag id as the id query parameter of the blogger's tag admin page.
                return string.Format(CultureInfo.InvariantCulture, "{0}?id={1}"
                    , HostInfo.Current.GetBloggerById(this.BlogId).AdminTagsLink, this.Id);
            }
        }

    }
}
