/*
 * Holds the post count of one month of one blog's archive and builds the link to that month's
 * archive page from the blog's own relative link.
 */
using System;
using System.Globalization;

namespace Selvavex.Framework.Models.Helper
{
    /// <summary>
    /// 日期归档对象
    /// </summary>
    [Serializable]
    public class DateArchiver
    {
        /// <summary>
        /// 归档数量
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 年和月
        /// </summary>
        public DateTime ArchiverDate { get; set; }

        /// <summary>
        /// 所属博客编号
        /// </summary>
        public string BlogId { get; set; }


        /// <summary>
        /// 相对链接(完整链接请通过host+RelativeLink)
        /// </summary>
        public string RelativeLink
        {
            get
            {
                // The year and month of ArchiverDate become two path segments, so month 3 of year
                // yyyy gives {blog link}/archive/yyyy/03.aspx; the day and time are dropped.
                return string.Format(CultureInfo.InvariantCulture
               , "{0}/archive/{1}{2}"
                , HostInfo.Current.GetBloggerById(this.BlogId).RelativeLink
                , this.ArchiverDate.ToString("yyyy/MM", CultureInfo.InvariantCulture)
                , ".aspx");
            }
        }
    }
}
