/*
 * Serves the per-blogger admin pages: the post list and editor, comments, tags, settings, and
 * several tabs that only render the blogger. Every action resolves the blogger from the SubFolder
 * value and throws AccessViolationException unless that blogger's IsAdmin or IsAuthor is set; this
 * is on top of [Authorize] requiring a signed-in user. Deletes happen only on POST with an Id in
 * the query string, after an anti-forgery check. The two form handlers, EditPost and Settings, are
 * POST-only, check the token by attribute, bind a whitelisted set of fields, and save through the
 * blogger or the host. ViewData["CurrentTab"] names the active tab for the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Selvavex.Framework.Models;
using Selvavex.Framework.SkinManager;
namespace Selvavex.Framework.Controllers
{
    /// <summary>
    /// The blogger admin controller.
    /// </summary>
    [HandleErrorAttribute]
    [Authorize]
    public class BloggerAdminController : BaseController
    {
        /// <summary>
        /// Checks the anti-forgery token of a posted form as [ValidateAntiForgeryToken] does; throws
        /// when it is missing or does not match.
        /// </summary>
        private void CheckAntiForgeryToken()
        {
            // Runs the same check as the attribute on the POST actions, with the same salt, so a
            // token accepted there is accepted here. It is called only inside POST branches
            // because the token is read from posted form data. A failed check throws before any
            // delete runs.
            new ValidateAntiForgeryTokenAttribute { Salt = "Selvavex.MVC" }.OnAuthorization(new AuthorizationContext(ControllerContext));
        }

        /// <summary>
        /// Edit Post.
        /// </summary>
        /// <param name="SubFolder">The Subfolder.</param>
        /// <returns>An action result.</returns>
        public ActionResult EditPost(string SubFolder)
        {
            var blog = HostInfo.Current.GetBloggerBySubFolder(SubFolder);
            // This guard is repeated in every action of the controller. With neither flag set, the
            // request ends in an exception instead of a view.
            if (!blog.IsAdmin && !blog.IsAuthor)
            {
                throw new System.AccessViolationException();
            }
            var post = new Post();
            // Without an Id, the editor opens on an empty Post for a new entry. With an Id, the
            // post is loaded with activeOnly false, so inactive posts can be edited too.
            if (!string.IsNullOrEmpty(Request.QueryString["Id"]))
            {
                post = blog.GetPostById(Request.QueryString["Id"], false);
            }
            ViewData["CurrentTab"] = "PostsTab";
            ViewData["Post"] = post;
            ViewData["Title"] = string.Format("控制面板:编辑新贴-{0}", blog.Title);
            return View(blog);
        }
        /// <summary>
        /// About Us.
        /// </summary>
        /// <param name="Subfolder">The Subfolder.</param>
        /// <returns>An action result.</returns>
        public ActionResult AboutUs(string Subfolder)
        {
            var blog = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            if (!blog.IsAdmin && !blog.IsAuthor)
            {
                throw new System.AccessViolationException();
            }
            ViewData["CurrentTab"] = "AboutUsTab";
            return View(blog);
        }
        /// <summary>
        /// Posts.
        /// </summary>
        /// <param name="SubFolder">The Subfolder.</param>
        /// <returns>An action result.</returns>
        public ActionResult Posts(string SubFolder)
        {
            var blog = HostInfo.Current.GetBloggerBySubFolder(SubFolder);
            if (!blog.IsAdmin && !blog.IsAuthor)
            {
                throw new System.AccessViolationException();
            }
            ViewData["CurrentTab"] = "PostsTab";
            var id = Request.QueryString["Id"];
            // A POST carrying Id deletes that post before the list is built, so the page shown
            // already lacks it. A GET with an Id only lists.
            if (!string.IsNullOrEmpty(id) && Request.HttpMethod == "POST")
            {
                CheckAntiForgeryToken();
                blog.DeletePost(id);
            }
            Selvavex.Framework.Models.Helper.IPageableList<Post> posts = null;
            // With no TagId, the blogger's posts are paged from CurrentPage; with one, only that
            // tag's posts are paged, and HomeUrl carries the tag id as a query value. Both calls
            // pass false for activeOnly, so inactive posts are listed too.
            if (string.IsNullOrEmpty(Request.QueryString["TagId"]))
            {
                posts = blog.GetPostsByPage(CurrentPage, false);
                posts.HomeUrl = blog.AdminPostsLink;
            }
            else
            {
                posts = blog.GetPostsByTag(Request.QueryString["TagId"], CurrentPage, false);
                posts.HomeUrl = string.Format("{0}?tagid={1}", blog.AdminPostsLink, Request.QueryString["tagId"]);
            }
            ViewData["Posts"] = posts;
            return View(blog);
        }
        /// <summary>
        /// Comments.
        /// </summary>
        /// <param name="Subfolder">The Subfolder.</param>
        /// <returns>An action result.</returns>
        public ActionResult Comments(string Subfolder)
        {
            var blog = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            if (!blog.IsAdmin && !blog.IsAuthor)
            {
                throw new System.AccessViolationException();
            }
            // Same POST-only delete pattern as Posts, taking the ID query value as the comment id.
            if (!string.IsNullOrEmpty(Request.QueryString["ID"]) && Request.HttpMethod == "POST")
            {
                CheckAntiForgeryToken();
                blog.DeleteComment(Request.QueryString["ID"]);
            }
            ViewData["CurrentTab"] = "CommentsTab";
            // Comments are paged 20 at a time from CurrentPage, with activeOnly false.
            ViewData["Comments"] = blog.GetComments(CurrentPage, 20, false);
            return View(blog);
        }
        /// <summary>
        /// Settings.
        /// </summary>
        /// <param name="Subfolder">The Subfolder.</param>
        /// <param name="blogging">The blogger.</param>
        /// <param name="form">The form.</param>
        /// <returns>An action result.</returns>
        [HttpPost]
        [ValidateInput(false)]
        [ValidateAntiForgeryToken(Salt = "Selvavex.MVC")]
        public ActionResult Settings(string Subfolder, [Bind(Prefix = "Blogger", Include = "Title,SubTitle,News,PageSize,TimezoneId,IsActive,CommentsEnabled,CommentNotificationEnabled,AnonymousCommentsEnabled,IsAggregated,ShowAuthorEmailAddressinRss,AutoFriendlyUrlEnabled,CommentModerationEnabled,EnableServiceAccess,TrackBacksEnabled,CustomMetaTags,CustomCssText,TrackingCode")] Blogger blogging, FormCollection form)
        {
            // Together with [ValidateInput(false)], this lets fields such as CustomCssText,
            // CustomMetaTags and TrackingCode carry markup without the request being rejected.
            ValidateRequest = false;
            var blog = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            if (!blog.IsAdmin && !blog.IsAuthor)
            {
                throw new System.AccessViolationException();
            }
            // Only the properties bound from the Blogger-prefixed, whitelisted form fields are
            // copied onto the stored blogger. Fields outside the Include list keep their saved
            // values.
            blog.Title = blogging.Title;
            blog.SubTitle = blogging.SubTitle;
            blog.TimeZoneId = blogging.TimeZoneId;
            // The skin is looked up by name from the unbound SkinName form field, not from the
            // bound model.
            blog.Skin = SkinManager.SkinManager.GetSkinByName(form["SkinName"]);
            blog.PageSize = blogging.PageSize;
            blog.IsActive = blogging.IsActive;
            blog.IsAggregated = blogging.IsAggregated;
            blog.AutoFriendlyUrlEnabled = blogging.AutoFriendlyUrlEnabled;
            blog.CommentsEnabled = blogging.CommentsEnabled;
            blog.CommentNotificationEnabled = blogging.CommentNotificationEnabled;
            blog.AnonymousCommentsEnabled = blogging.AnonymousCommentsEnabled;
            blog.CommentModerationEnabled = blogging.CommentModerationEnabled;
            blog.EnableServiceAccess = blogging.EnableServiceAccess;
            blog.TrackBacksEnabled = blogging.TrackBacksEnabled;
            blog.ShowAuthorEmailAddressinRss = blogging.ShowAuthorEmailAddressinRss;
            blog.CustomMetaTags = blogging.CustomMetaTags;
            blog.CustomCssText = blogging.CustomCssText;
            blog.TrackingCode = blogging.TrackingCode;
            blog.News = blogging.News;
            // All changes are persisted in one call after every property has been copied. The same
            // view is then rendered with the updated blogger.
            HostInfo.Current.UpdateBlogger(blog);
            ViewData["CurrentTab"] = "SettingsTab";
            return View(blog);
        }
        /// <summary>
        /// Settings.
        /// </summary>
        /// <param name="Subfolder">The Subfolder.</param>
        /// <returns>An action result.</returns>
        public ActionResult Settings(string Subfolder)
        {
            var blog = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            if (!blog.IsAdmin && !blog.IsAuthor)
            {
                throw new System.AccessViolationException();
            }
            ViewData["CurrentTab"] = "SettingsTab";
            ViewData["Posts"] = blog.GetPostsByPage(CurrentPage);
            return View(blog);
        }
        /// <summary>
        /// Links.
        /// </summary>
        /// <param name="Subfolder">The Subfolder.</param>
        /// <returns>An action result.</returns>
        public ActionResult Links(string Subfolder)
        {
            var blog = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            if (!blog.IsAdmin && !blog.IsAuthor)
            {
                throw new System.AccessViolationException();
            }
            ViewData["CurrentTab"] = "LinksTab";
            ViewData["Posts"] = blog.GetPostsByPage(CurrentPage);
            return View(blog);
        }
        /// <summary>
        /// Tags.
        /// </summary>
        /// <param name="Subfolder">The Subfolder.</param>
        /// <returns>An action result.</returns>
        public ActionResult Tags(string Subfolder)
        {
            var blog = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            if (!blog.IsAdmin && !blog.IsAuthor)
            {
                throw new System.AccessViolationException();
            }
            // A POST with Id deletes that tag; any other request only shows the tag list.
            if (!string.IsNullOrEmpty(Request.QueryString["Id"]) && Request.HttpMethod == "POST")
            {
                CheckAntiForgeryToken();
                blog.DeleteTag(Request.QueryString["Id"]);
            }
            ViewData["CurrentTab"] = "TagsTab";

            if (!blog.IsAdmin && !blog.IsAuthor)
            {
                return RedirectToAction("AccessDennied", "Errors");
            }

            return View(blog);
        }
        /// <summary>
        /// Columns.
        /// </summary>
        /// <param name="Subfolder">The Subfolder.</param>
        /// <returns>An action result.</returns>
        public ActionResult Columns(string Subfolder)
        {
            var blog = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            if (!blog.IsAdmin && !blog.IsAuthor)
            {
                throw new System.AccessViolationException();
            }
            ViewData["CurrentTab"] = "ColumnsTab";
            return View(blog);
        }

        /// <summary>
        /// Stats.
        /// </summary>
        /// <param name="Subfolder">The Subfolder.</param>
        /// <returns>An action result.</returns>
        public ActionResult Stats(string Subfolder)
        {
            var blog = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            if (!blog.IsAdmin && !blog.IsAuthor)
            {
                throw new System.AccessViolationException();
            }
            ViewData["CurrentTab"] = "StatsTab";
            return View(blog);
        }
        /// <summary>
        /// Users.
        /// </summary>
        /// <param name="Subfolder">The Subfolder.</param>
        /// <returns>An action result.</returns>
        public ActionResult Users(string Subfolder)
        {
            var blog = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            if (!blog.IsAdmin && !blog.IsAuthor)
            {
                throw new System.AccessViolationException();
            }
            ViewData["CurrentTab"] = "UsersTab";
            return View(blog);
        }

        /// <summary>
        /// Edit Post.
        /// </summary>
        /// <param name="SubFolder">The Subfolder.</param>
        /// <param name="post">The post.</param>
        /// <param name="form">The form.</param>
        /// <returns>An action result.</returns>
        [HttpPost]
        [ValidateInput(false)]
        [ValidateAntiForgeryToken(Salt = "Selvavex.MVC")]
        public ActionResult EditPost(string SubFolder, [Bind(Prefix = "Post", Include = "Id,Title,Content,Description,Slug,IsActive,IsAggreagted,DisplayComments,SyndicateDescriptionOnly,CommentsClosed")] Post post, FormCollection form)
        {
            ValidateRequest = false;
            var blog = HostInfo.Current.GetBloggerBySubFolder(SubFolder);
            if (!blog.IsAdmin && !blog.IsAuthor)
            {
                throw new System.AccessViolationException();
            }

            try
            {
                // Title must be 1 to 128 characters and content 1 to 4000. Each rule adds its own
                // model error, so an empty title with a 5000-character body yields two errors and
                // no save.
                if (post.Title.Length == 0)
                {
                    ModelState.AddModelError("Post.Title", "标题不能为空");
                }
                if (post.Content.Length == 0)
                {
                    ModelState.AddModelError("Post.Content", "内容不能为空");
                }

                if (post.Title.Length > 128)
                {
                    ModelState.AddModelError("Post.Title", "标题超出长度");
                }
                if (post.Content.Length > 4000)
                {
                    ModelState.AddModelError("Post.Content", "内容超出长度限制");
                }

                if (ModelState.IsValid)
                {
                    // Blog id and author are set here from the blogger and the signed-in user's
                    // name, since neither is in the bind whitelist.
                    post.BlogId = blog.Id;
                    post.Author = User.Identity.Name;
                    post.Description = post.Description ?? "";
                    var tagIDs = new List<string>();
                    // A tag is attached when its form field, named by the tag title, starts with
                    // "true". The MVC checkbox helper posts "true,false" when checked and "false"
                    // when not, so the prefix test detects a checked box.
                    foreach (Tag t in blog.Tags)
                    {
                        if (form[t.Title].StartsWith("true"))
                        {
                            tagIDs.Add(t.Id);
                        }
                    }
                    post.Slug = post.Slug ?? "";
                    post.Score = 0;

                    // TimeZoneId is treated as an hour offset from UTC: with 8 and a UTC time of
                    // 02:00, the stored time is 10:00. An edit keeps the stored DateCreated, so
                    // the date used in the post's address does not move. A new post gets one
                    // timestamp for created, modified and syndicated, and SavePost supplies its
                    // Id.
                    if (!string.IsNullOrEmpty(post.Id))
                    {
                        post.DateModified = DateTime.Now.ToUniversalTime().AddHours(blog.TimeZoneId);
                        post.DateCreated = blog.GetPostById(post.Id, false).DateCreated;
                        blog.UpdatePost(post, tagIDs.ToArray());
                    }
                    else
                    {
                        post.DateCreated = post.DateModified = post.DateSyndicated = DateTime.Now.ToUniversalTime().AddHours(blog.TimeZoneId);
                        post.Id = blog.SavePost(post, tagIDs.ToArray());
                    }
                    // On success, redirects to the public post page addressed by the creation
                    // date's year, month and day plus the Id. This is why both branches must leave
                    // DateCreated and Id set.
                    return RedirectToAction("ViewPost", "Blogger", new
                    {
                        Subfolder = blog.SubFolder,
                        Year = post.DateCreated.Year,
                        Month = post.DateCreated.Month,
                        Day = post.DateCreated.Day,
                        Id = post.Id
                    });
                }
            }
            catch (System.Exception e)
            {
                // Any exception thrown during validation or saving is reported as a form-level
                // error carrying its message, and the editor is shown again.
                ModelState.AddModelError("_FORM", string.Format("在您留言的过程当中，出现以下问题需要解决:{0}", e.Message));
            }
            // Reached on a validation failure or after an exception; the blogger is the model and
            // ModelState carries the errors.
            return View(blog);
        }
    }
}
