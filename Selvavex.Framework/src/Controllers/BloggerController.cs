/*
 * Serves a blog's public pages: home, single posts with comment posting, year, month and day
 * archives, tags, columns and contact, plus RSS, RSD, merged CSS and script responses. Each action
 * first resolves the blog from the Subfolder route value through HostInfo.Current, then fills
 * ViewData and renders its view with the Blogger as model. The page actions also put the skin's
 * stylesheet links built by GetCss into ViewData["Selvavex.MVC.Css"]; JS, Rss, Rsd and CSS do not.
 * The two ViewPost overloads split by verb: GET shows a post and queues a view count, and POST
 * validates, cleans and saves a comment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using Selvavex.Framework.Models;
using Selvavex.Framework.Models.Helper;
using Selvavex.Framework.Views;
using Selvavex.Framework.SkinManager;
using System.Text;
using Selvavex.Framework.Memberships;
using Selvavex.Framework.Extensions;
using Selvavex.Framework.Tasks.Helper;
using Selvavex.Framework.Tasks;

namespace Selvavex.Framework.Controllers
{
    /// <summary>
    /// Class-level OutputCache with location None keeps every page of this controller out of output
    /// caching.
    /// </summary>
    [HandleError]
    [OutputCache(Location = System.Web.UI.OutputCacheLocation.None)]
    public class BloggerController : BaseController
    {
        public BloggerController()
        {
        }

        [OutputCache(Duration = 1000)]
        private string GetCss(Blogger blogger)
        {
            StringBuilder sb = new StringBuilder();
            // A style is kept when it lacks a Conditional or lacks a Title, so a style that has
            // both is left out of the output.
            IEnumerable<Style> styles = blogger.Skin.Styles.Where(t =>
                           string.IsNullOrEmpty(t.Conditional) || string.IsNullOrEmpty(t.Title));
            foreach (var item in styles)
            {
                // A Conditional of "if lt IE 7" writes <!--[if lt IE 7]> and a newline before the
                // link and <![endif]--> and a newline after it, so only browsers that honour that
                // condition see the link.
                if (!string.IsNullOrEmpty(item.Conditional))
                {
                    sb.Append(string.Format("<!--[{0}]>{1}", item.Conditional, Environment.NewLine));
                }
                // Href is resolved under the skin's TemplateFolder: with folder "blue" and href
                // "print.css" the link targets ~/content/blogger.skins/blue/print.css, which
                // Url.Content maps to an app-relative URL.
                sb.Append(string.Format("<link type=\"text/css\" rel=\"Stylesheet\" href=\"{0}\"",
                    Url.Content(string.Format("~/content/blogger.skins/{0}/{1}", blogger.Skin.TemplateFolder, item.Href))));
                if (!string.IsNullOrEmpty(item.Title)) sb.Append(string.Format(" title=\"{0}\" ", item.Title));
                if (!string.IsNullOrEmpty(item.Media)) sb.Append(string.Format(" media=\"{0}\" ", item.Media));
                // Unconditional links get no trailing newline, so consecutive ones end up on one
                // line.
                sb.Append("/>");
                if (!string.IsNullOrEmpty(item.Conditional))
                {
                    sb.Append(string.Format("<![endif]-->{0}", Environment.NewLine));
                }
            }
            {
                StringBuilder stringbuilder = new StringBuilder();
                // customCss points at css.joy under the blog's subfolder and is used only by the
                // two merged modes.
                string customCss = string.Format("<link type=\"text/css\" rel=\"Stylesheet\" href=\"{0}\"/>",
                    Url.Content(string.Format("~/{0}/css.joy", blogger.SubFolder)));
                switch (blogger.Skin.StyleMergeMode)
                {
                    case StyleMergeMode.None:
                        stringbuilder.Append(sb);
                        if (!blogger.Skin.ExcludeDefaultStyle)
                        {
                            stringbuilder.Append(string.Format("<link type=\"text/css\" rel=\"Stylesheet\" href=\"{0}\"/>",
                                Url.Content(string.Format("~/content/blogger.skins/{0}/style.css", blogger.Skin.TemplateFolder))));
                        }
                        if (blogger.Skin.HasSkinStylesheet)
                        {
                            stringbuilder.Append(string.Format("<link type=\"text/css\" rel=\"Stylesheet\" href=\"{0}\"/>",
                                Url.Content(string.Format("~/content/blogger.skins/{0}/{1}", blogger.Skin.TemplateFolder, blogger.Skin.StyleSheet))));
                        }
                        break;
                    case StyleMergeMode.MergedFirst:
                        stringbuilder.Append(customCss);
                        stringbuilder.Append(sb);
                        break;
                    case StyleMergeMode.MergedAfter:
                        stringbuilder.Append(sb);
                        stringbuilder.Append(customCss);
                        break;
                }
                return stringbuilder.ToString();
            }
        }


        public ActionResult Home(string Subfolder)
        {
            Blogger blogger = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            ViewData["Title"] = blogger.Title;
            // The page of posts shown follows the inherited CurrentPage value.
            ViewData["Posts"] = blogger.GetPostsByPage(CurrentPage);
            ViewData["Selvavex.MVC.Css"] = GetCss(blogger);
            return View(blogger);
        }

        /// <summary>
        /// Handles a comment submitted on a post. Request validation is off for this action so raw
        /// markup reaches the model, and only the listed Comment.* fields are bound; BlogId and
        /// PostId from the form are overwritten from the post later. The anti-forgery token must
        /// have been issued with the same salt when the form was rendered.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        [ValidateInput(false)]
        [ValidateAntiForgeryToken(Salt = "Selvavex.MVC")]
        public ActionResult ViewPost(string Subfolder, int year, int month, int day, string id, [Bind(Prefix = "Comment", Include = "Title,Author,Content,SourceUrl,Email,BlogId,PostId")]Comment comment)
        {
            ValidateRequest = false;
            Blogger blogger = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            ViewData["Selvavex.MVC.Css"] = GetCss(blogger);
            // Route ids may carry a slug: everything up to and including the last underscore is
            // dropped, so "hello_world_42" becomes "42".
            if (id.Contains('_'))
                id = id.Substring(id.LastIndexOf('_') + 1);

            Post post = blogger.GetPostById(id);
            if (post == null)
                return RedirectToAction("PostNotFound", "Errors");
            ViewData["Post"] = post;
            ViewData["Title"] = string.Format("{0}-{1}", post.Title, blogger.Title);

            // With anonymous comments off, only signed-in users pass this check; everyone else
            // gets a form-level error and nothing is saved.
            if (!blogger.AnonymousCommentsEnabled 
                && !User.Identity.IsAuthenticated)
                ModelState.AddModelError("_FORM", "当前博客设置您必须登录才可以发表留言，请先登录");
            else 
            {
                // Any exception in validation or saving, including one from a null Author, Title
                // or Content, is caught below and shown as a _FORM error carrying the exception
                // message.
                try
                {
                    // Checks add to ModelState instead of returning early, so every failing field
                    // is reported at once; Title may be 1 to 128 and Content 1 to 4000 characters
                    // long.
                    if (comment.Author.Length == 0)
                        ModelState.AddModelError("Comment.Author", "名字不能为空");
                    if (comment.Title.Length == 0)
                        ModelState.AddModelError("Comment.Title", "标题不能为空");
                    if (comment.Content.Length == 0)
                        ModelState.AddModelError("Comment.Content", "内容不能为空");
                    if (comment.Title.Length > 128)
                        ModelState.AddModelError("Comment.Title", "标题超出长度");
                    if (comment.Content.Length > 4000)
                        ModelState.AddModelError("Comment.Content", "内容超出长度限制");
                    if (ModelState.IsValid)
                    {
                        // Ownership fields are taken from the resolved post, not from the bound
                        // form values.
                        comment.BlogId = post.BlogId;
                        comment.PostId = post.Id;
                        comment.IsAnonymouse = true;
                        comment.IsBlogAuthor = false;
                        // For signed-in users the membership account replaces whatever author,
                        // email and URL the form sent, and IsBlogAuthor is set when the user name
                        // equals the post's Author.
                        if (User.Identity.IsAuthenticated)
                        {
                            MembershipUser mu = Membership.GetUser();
                            comment.IsAnonymouse = false;
                            comment.Author = User.Identity.Name;
                            comment.Email = mu.Email;
                            comment.SourceUrl = "";
                            comment.IsBlogAuthor = comment.Author == post.Author;
                        }
                        // Content is stripped of HTML before GetCommentStatus runs, while Title,
                        // Author and SourceUrl are cleaned only afterwards, so the status check
                        // sees those three as bound.
                        comment.Content = Utility.RemoveHtmlElement(comment.Content);
                        // Timestamps are UTC shifted by TimeZoneId hours: with TimeZoneId 8, 12:00
                        // UTC becomes 20:00. DateCreated and DateModified come from two separate
                        // clock reads.
                        comment.DateCreated = DateTime.Now.ToUniversalTime().AddHours(blogger.TimeZoneId);
                        comment.DateModified = DateTime.Now.ToUniversalTime().AddHours(blogger.TimeZoneId);
                        comment.IpAddress = Utility.GetUserIpAddress(Request);
                        comment.Status = Utility.GetCommentStatus(comment);
                        comment.Type = CommentType.Comment;


                        comment.Title = Utility.RemoveHtmlElement(comment.Title);
                        comment.Author = Utility.RemoveHtmlElement(comment.Author);
                        comment.SourceUrl = Utility.LegalUrl(comment.SourceUrl);

                        post.Save(comment);
                        // The success message uses the same _FORM key as the errors, which leaves
                        // ModelState invalid even after a save.
                        ModelState.AddModelError("_FORM", "张贴成功");

                        

                    }
                }
                catch (Exception ex)
                {
                    ModelState.AddModelError("_FORM", string.Format("在您留言的过程当中，出现以下问题需要解决:{0}", ex.Message));
                }
            }

            // Success and failure render the same view with the Blogger model; no redirect follows
            // the post.
            return View(blogger);
        }

 
        /// <summary>
        /// Shows a post and records a web view. The ViewCounts entry is handed to
        /// BaseTask&lt;ViewCounts&gt;.AddAction, so the counting is left to the task code and is
        /// not done inline here.
        /// </summary>
        public ActionResult ViewPost(string Subfolder, int year, int month, int day, string id)
        {
            Blogger blogger = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            if (id.Contains('_'))
                id = id.Substring(id.LastIndexOf('_') + 1);
            Post post = blogger.GetPostById(id);
            if (post == null)
                return RedirectToAction("PostNotFound", "Errors");
            ViewData["Post"] = post;
            ViewData["Title"] = string.Format("{0}-{1}", post.Title, blogger.Title);
            ViewCounts action = new ViewCounts()
                                          {
                                              ViewType = PageViewType.WebView,
                                              BlogId = blogger.Id,
                                              PostId = post.Id
                                          };
            Tasks.BaseTask<ViewCounts>.AddAction(action);
            ViewData["Selvavex.MVC.Css"] = GetCss(blogger);
            return View(blogger);
        }

        public ActionResult ArchiveYear(string Subfolder, int year)
        {
            Blogger blogger = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            IPageableList<Post> posts = blogger.GetPostsByYear(year, CurrentPage);
            // A null result from GetPostsByYear sends the visitor to Errors/PageNotFound instead
            // of rendering an empty archive.
            if (posts == null)
                return RedirectToAction("PageNotFound", "Errors");
            ViewData["Posts"] = posts;
            ViewData["Title"] = string.Format("{0}年存档-{1}", year, blogger.Title);
            ViewData["Selvavex.MVC.Css"] = GetCss(blogger);
            return View(blogger);
        }

        /// <summary>
        /// Follows the same pattern as ArchiveYear, narrowed to one month, with a title that names
        /// both the year and the month.
        /// </summary>
        public ActionResult ArchiveMonth(string Subfolder, int year, int month)
        {
            Blogger blogger = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            IPageableList<Post> posts = blogger.GetPostsByMonth(year, month, CurrentPage);
            if (posts == null)
                return RedirectToAction("PageNotFound", "Errors");
            ViewData["Posts"] = posts;
            ViewData["Title"] = string.Format("{0}年{1}月存档-{2}", year, month, blogger.Title);
            ViewData["Selvavex.MVC.Css"] = GetCss(blogger);
            return View(blogger);
        }

        /// <summary>
        /// Feed responses come from the inherited GetRss and GetRsd helpers and carry no stylesheet
        /// ViewData.
        /// </summary>
        public CommonActionResult Rss(string Subfolder)
        {
            Blogger blogger = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            return GetRss(blogger);
        }

        public CommonActionResult Rsd(string Subfolder)
        {
            Blogger blogger = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            return GetRsd(blogger);

        }

        public ActionResult Contact(string Subfolder)
        {
            Blogger blogger = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            ViewData["Selvavex.MVC.Css"] = GetCss(blogger);
            return View(blogger);
        }

        public CommonActionResult CSS(string Subfolder)
        {
            Blogger blogger = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            // Output is produced by the inherited GetMergedCss for the resolved blog.
            return GetMergedCss(blogger);

        }

        public ActionResult JS(string Subfolder)
        {
            Blogger blogger = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            // Renders the script view with no title or stylesheet ViewData.
            return View(blogger);
        }

        public ActionResult ArchiveDay(string Subfolder, int year, int month, int day)
        {
            Blogger blogger = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            // Same null-to-PageNotFound rule as the other archives, narrowed to a single day.
            IPageableList<Post> posts = blogger.GetPostsByDay(year, month, day, CurrentPage);
            if (posts == null)
                return RedirectToAction("PageNotFound", "Errors");
            ViewData["Posts"] = posts;
            ViewData["Title"] = string.Format("{0}年{1}月{2}日存档-{3}", year, month, day, blogger.Title);
            ViewData["Selvavex.MVC.Css"] = GetCss(blogger);
            return View(blogger);
        }

        public ActionResult Tags(string Subfolder, string TagId)
        {
            Blogger blogger = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            // Posts are fetched before the tag is checked, and an unknown TagId redirects to
            // PageNotFound. SingleOrDefault throws if two tags share the same Id.
            IPageableList<Post> posts = blogger.GetPostsByTag(TagId, CurrentPage);
            Tag CurrentTag = blogger.Tags.SingleOrDefault(tag => tag.Id.Equals(TagId));
            if (CurrentTag == null)
                return RedirectToAction("PageNotFound", "Errors");
            ViewData["Posts"] = posts;
            ViewData["Title"] = string.Format("标签:{0}-{1}", CurrentTag.Title, blogger.Title);
            ViewData["Selvavex.MVC.Css"] = GetCss(blogger);
            return View(blogger);
        }

        public ActionResult Columns(string Subfolder, string column)
        {
            Blogger blogger = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            // Only the stylesheet links are prepared before the columns view is rendered.
            ViewData["Selvavex.MVC.Css"] = GetCss(blogger);
            return View(blogger);
        }


        /// <summary>
        /// Reports whether the text parses as a DateTime under the current culture; the parsed
        /// value itself is discarded.
        /// </summary>
        private bool IsDateTime(string date)
        {
            DateTime dateTime = DateTime.MinValue;
            return DateTime.TryParse(date, out dateTime);
        }



    }
    
}
