/*
 * HTML-string helpers for views: a checkbox, pagers for post and comment lists, and a weighted tag
 * cloud. The two Pager overloads match apart from the item type and build their links from the
 * list's own URLs and page counters. RenderTags scales each tag against the most-used one and
 * fills caller-supplied format templates. Repeater returns an empty string.
 */
using System.Web.Mvc;
using Selvavex.Framework.Models;
using Selvavex.Framework.Models.Helper;
using Selvavex.Framework.Controllers;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace Selvavex.Framework.Extensions
{
    public static class HtmlHelperExtensions
    {
        /// <summary>
        /// 生成Repeater
        /// </summary>
        public static string Repeater(this HtmlHelper htmlHelper, IPageableList<Post> posts)
        {
            return "";
        }

        /// <summary>
        /// 生成自定义CheckBox
        /// </summary>
        public static string MyCheckBox(this HtmlHelper htmlHelper, string name, bool ifChecked)
        {
            // The same name fills both the name and the id attribute.
            string checkbox = "<input type=\"checkbox\" name=\"{0}\" id=\"{0}\"{1}>";

            checkbox = string.Format(checkbox, name, ifChecked ? "checked" : "");

            return checkbox;
        }

        /// <summary>
        /// 生成分页
        /// </summary>
        public static string Pager(this HtmlHelper htmlHelper, IPageableList<Post> entities, string divClass, string PreviousText, string NextText)
        {
            // Each link is optional: previous and next follow the list's flags, first is shown
            // unless on page index 0, and last unless on the final page. Output appears only when
            // a previous or next page exists, so a single page returns "". With PageIndex 2 of 5
            // pages the text reads 转到页面(3/5): and is followed by the first, previous, next and
            // last links.
            string template = "<a href={0}>{1}</a>";
            string previous = null, next = null, first = null, last = null;
            if (entities.Previous)
            {
                previous = string.Format(CultureInfo.InvariantCulture, template, entities.PreviousUrl, PreviousText);
            }
            if (entities.Next)
            {
                next = string.Format(CultureInfo.InvariantCulture, template, entities.NextUrl, NextText);
            }
            if (entities.PageIndex != 0)
            {
                first = string.Format(CultureInfo.InvariantCulture, template, entities.FirstUrl, "首页");
            }
            // PageIndex is zero-based, so the last page is TotalPageCount - 1; with 5 pages, index
            // 4 hides the last link.
            if (entities.PageIndex + 1 != entities.TotalPageCount)
            {
                last = string.Format(CultureInfo.InvariantCulture, template, entities.LastUrl, "末页");
            }
            string str = "";
            if (entities.Next || entities.Previous)
            {
                // The placeholders place first ({5}), previous ({1}), next ({2}) and last ({6}) in
                // that order, and links left null format as empty text.
                str = string.Format(CultureInfo.InvariantCulture, "<div class=\"{0}\"><div>转到页面({3}/{4}):</div>{5}{1}{2}{6}</div>", divClass, previous, next, entities.PageIndex + 1, entities.TotalPageCount, first, last);
            }
            return str;
        }

        /// <summary>
        /// 生成分页
        /// </summary>
        public static string Pager(this HtmlHelper htmlHelper, IPageableList<Comment> entities, string divClass, string PreviousText, string NextText)
        {
            // Same logic as the post pager, applied to comment lists.
            string template = "<a href={0}>{1}</a>";
            string previous = null, next = null, first = null, last = null;
            if (entities.Previous)
            {
                previous = string.Format(CultureInfo.InvariantCulture, template, entities.PreviousUrl, PreviousText);
            }
            if (entities.Next)
            {
                next = string.Format(CultureInfo.InvariantCulture, template, entities.NextUrl, NextText);
            }
            if (entities.PageIndex != 0)
            {
                first = string.Format(CultureInfo.InvariantCulture, template, entities.FirstUrl, "首页");
            }
            if (entities.PageIndex + 1 != entities.TotalPageCount)
            {
                last = string.Format(CultureInfo.InvariantCulture, template, entities.LastUrl, "末页");
            }
            string str = "";
            if (entities.Next || entities.Previous)
            {
                str = string.Format(CultureInfo.InvariantCulture, "<div class=\"{0}\"><div>转到页面({3}/{4}):</div>{5}{1}{2}{6}</div>", divClass, previous, next, entities.PageIndex + 1, entities.TotalPageCount, first, last);
            }
            return str;
        }

        /// <summary>
        /// Render tags
        /// </summary>
        /// <param name="RootTemplate">{0} : inner content</param>
        /// <param name="ChildTemplate">{0} : Css class name;{1}: tag relative path {2}: tag title;</param>
        public static string RenderTags(this HtmlHelper htmlHelper, IList<Tag> tags, string RootTemplate, string ChildTemplate, string[] classes)
        {
            // Weights are percentages of the highest Count. With a maximum of 10, a count of 8 is
            // biggest, 5 is medium, 2 is small and 1 is smallest. Anything under 20 percent,
            // including under 3, ends up smallest.
            StringBuilder sb = new StringBuilder();
            // maxCount is a double so the division below is fractional; an empty list yields 0,
            // skips the loop and returns RootTemplate filled with an empty string.
            double maxCount = tags.Count == 0 ? 0 : tags.Max(tag => tag.Count);
            foreach (Tag t in tags)
            {
                string css = "smallest";
                double perCent = t.Count / maxCount * 100;
                if (perCent >= 80) css = "biggest";
                else if (perCent >= 60) css = "big";
                else if (perCent >= 40) css = "medium";
                else if (perCent >= 20) css = "small";
                else if (perCent >= 3) css = "smallest";
                // Tags are emitted in list order, and only the class name varies with weight.
                sb.Append(string.Format(CultureInfo.InvariantCulture ,ChildTemplate, css, t.RelativeLink, t.Title));
            }
            return string.Format(CultureInfo.InvariantCulture, RootTemplate, sb.ToString());
        }
    }

}
