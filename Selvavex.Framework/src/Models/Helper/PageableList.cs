/*
 * Holds one page of results with the numbers needed to draw a pager. It keeps the current page's
 * items, the zero-based PageIndex, PageSize and the item count across all pages. Next and Previous
 * tell whether neighbouring pages exist. The four URL properties add a page query to HomeUrl,
 * which callers set after construction.
 */
using Selvavex.Framework.CacheManger;
using Selvavex.Framework.Configurations;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Selvavex.Framework.Models.Helper
{
    public class PageableList<TYPE> : List<TYPE>, IPageableList<TYPE>, IList<TYPE> where TYPE : IEntity
    {
        public PageableList(IEnumerable<TYPE> items, int pageIndex, int pageSize, int totalItemCount)
        {
            this.AddRange(items);
            this.PageIndex = pageIndex;
            this.PageSize = pageSize;
            this.TotalItemCount = totalItemCount;
            // The count is rounded up so a partial last page counts: 23 items at 10 per page give
            // 3 pages, and 0 items give 0 pages. The value is fixed here, so later changes to
            // PageSize or TotalItemCount do not update it.
            this.TotalPageCount = (int)Math.Ceiling(totalItemCount / (double)pageSize);
        }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        public int TotalItemCount { get; set; }

        public int TotalPageCount { get; private set; }

        /// <summary>
        /// 是否存在下一页
        /// </summary>
        public bool Next
        {
            get
            {
                // Pages are zero-based, so with 3 pages index 2 is the last one and has no next
                // page. With 0 pages the bound is -1, and index 0 has no next page either.
                if (PageIndex >= TotalPageCount-1)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// 是否存在上一页
        /// </summary>
        public bool Previous
        {
            get
            {
                if (PageIndex <= 0)
                    return false;
                return true;
            }
        }

        public string Title { get; set; }

        public string HomeUrl { get; set; }

        public string FirstUrl
        {
            get
            {
                // A HomeUrl that already holds a query gets "&page=", any other gets "?page=". A
                // null HomeUrl formats as empty, which gives "?page=0".
                string basic = String.Format(CultureInfo.InvariantCulture, "{0}?page={1}", HomeUrl, 0);
                if (HomeUrl != null && HomeUrl.Contains("?"))
                    basic = String.Format(CultureInfo.InvariantCulture, "{0}&page={1}", HomeUrl, 0);
                return basic;
            }
        }
        public string LastUrl
        {
            get
            {
                // With 0 pages this points to page=-1, so the link is only meaningful when
                // TotalPageCount is above 0.
                string basic = String.Format(CultureInfo.InvariantCulture, "{0}?page={1}", HomeUrl, TotalPageCount - 1);
                if (HomeUrl != null && HomeUrl.Contains("?"))
                    basic = String.Format(CultureInfo.InvariantCulture, "{0}&page={1}", HomeUrl, TotalPageCount - 1);
                return basic;
            }
        }
        public string NextUrl
        {
            get
            {
                string basic = String.Format(CultureInfo.InvariantCulture, "{0}?page={1}", HomeUrl, PageIndex + 1);
                if (HomeUrl != null && HomeUrl.Contains("?"))
                    basic = String.Format(CultureInfo.InvariantCulture, "{0}&page={1}", HomeUrl, PageIndex + 1);
                return basic;
            }
        }
        public string PreviousUrl
        {
            get
            {
                // At PageIndex 0 this gives page=-1; Previous tells whether the link can be used.
                string basic = String.Format(CultureInfo.InvariantCulture, "{0}?page={1}", HomeUrl, PageIndex - 1);
                if (HomeUrl != null && HomeUrl.Contains("?"))
                    basic = String.Format(CultureInfo.InvariantCulture, "{0}&page={1}", HomeUrl, PageIndex - 1);
                return basic;
            }
        }
    }

}
