/*
 * Handles a blog comment posted by Ajax. SaveComment finds the blog by subfolder and the post by
 * id, then checks that the blog allows anonymous comments or that the user is signed in. It then
 * validates the form fields, fills in the server-side fields and saves the comment through the
 * post. The client only receives a JSON boolean telling whether the save happened.
 */
using System;
using System.Web.Mvc;
using Selvavex.Framework.Models;
using Selvavex.Framework.Models.Helper;
using System.Web.Security;

namespace Selvavex.Framework.Controllers
{
    /// <summary>
    /// 客户端Ajax请求帮助器
    /// </summary>
    public class AjaxHelperController : BaseController
    {
        /// <summary>
        /// 响应客户端Ajax/XML Http的请求，张贴留言
        /// </summary>
        /// <param name="Subfolder">用户博客的子目录</param>
        /// <param name="id">用户的Post唯一编号</param>
        /// <param name="comment">留言内容表单</param>
        /// <returns>已JSON数据格式返回至客户端</returns>
        [ValidateAntiForgeryToken(Salt = "Selvavex.MVC")]
        [ValidateInput(false)]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult SaveComment(string Subfolder,int year,int month,int day,string id, [Bind(Prefix = "Comment", Include = "Title,Author,Content,SourceUrl,Email,BlogId,PostId")]Comment comment)
        {
            // Together with the ValidateInput attribute, this lets HTML reach the action; markup
            // is removed from content, title and author further down.
            ValidateRequest = false;
            Blogger blog = HostInfo.Current.GetBloggerBySubFolder(Subfolder);
            if (blog == null || !blog.IsActive) { return RedirectToAction("BloggerNotFound", "Errors"); }
            Post post = blog.GetPostById(id);
            if (post == null) { return RedirectToAction("PostNotFound", "Errors"); }
            ViewData["Post"] = post;
            ViewData["Title"] = string.Format("{0}-{1}", post.Title, blog.Title);
            bool saved = false;
            // Visitors who are not signed in are turned away only when the blog disables anonymous
            // comments; signed-in users always pass this check.
            if (!blog.AnonymousCommentsEnabled && !User.Identity.IsAuthenticated)
            {
                ModelState.AddModelError("_FORM", @"当前博客设置您必须登录才可以发表留言，请先登录");
            }
            else
            {
                try
                {
                    // Lengths are checked on the raw input, before HTML is stripped. A null
                    // Author, Title or Content throws here, is reported by the catch block, and
                    // leaves saved false.
                    if (comment.Author.Length == 0) { ModelState.AddModelError("Comment.Author", @"名字不能为空"); }
                    if (comment.Title.Length == 0) { ModelState.AddModelError("Comment.Title", @"标题不能为空"); }
                    if (comment.Content.Length == 0) { ModelState.AddModelError("Comment.Content", @"内容不能为空"); }
                    if (comment.Title.Length > 128) { ModelState.AddModelError("Comment.Title", @"标题超出长度"); }
                    if (comment.Content.Length > 4000) { ModelState.AddModelError("Comment.Content", @"内容超出长度限制"); }
                    if (ModelState.IsValid)
                    {
                        // Blog and post ids come from the loaded post and replace whatever was
                        // bound from the form.
                        comment.BlogId = post.BlogId;
                        comment.PostId = post.Id;
                        comment.IsAnonymouse = true;
                        comment.IsBlogAuthor = false;

                        // For a signed-in user, the posted name, email and link are replaced by
                        // the membership account's values; IsBlogAuthor is true only when the user
                        // name exactly equals the post's Author.
                        if (User.Identity.IsAuthenticated)
                        {
                            MembershipUser user = Membership.GetUser();
                            comment.IsAnonymouse = false;
                            comment.Author = User.Identity.Name;
                            comment.Email = user.Email;
                            comment.SourceUrl = string.Empty;
                            comment.IsBlogAuthor = (comment.Author.Equals(post.Author));
                        }
                        comment.Content = Utility.RemoveHtmlElement(comment.Content);
                        // Times are UTC shifted by the blog's TimeZoneId in hours: 12:00 UTC with
                        // TimeZoneId 8 is stored as 20:00.
                        comment.DateCreated = DateTime.Now.ToUniversalTime().AddHours(blog.TimeZoneId);
                        comment.DateModified = DateTime.Now.ToUniversalTime().AddHours(blog.TimeZoneId);
                        comment.IpAddress = Utility.GetUserIpAddress(Request);
                        // The status is computed after Content is stripped but before Title,
                        // Author and SourceUrl are cleaned.
                        comment.Status = Utility.GetCommentStatus(comment);
                        comment.Type = CommentType.Comment;
                        comment.Title = Utility.RemoveHtmlElement(comment.Title);
                        comment.Author = Utility.RemoveHtmlElement(comment.Author);
                        comment.SourceUrl = Utility.LegalUrl(comment.SourceUrl);

                        post.Save(comment);
                        saved = true;
                        ModelState.AddModelError("_FORM", @"张贴成功");
                    }
                }
                catch (Exception ex)
                {
                    // Any exception during validation or saving becomes a form error, so the
                    // client just receives false.
                    ModelState.AddModelError("_FORM", string.Format("{0}{1}", @"在您留言的过程当中，出现以下问题需要解决:", ex.Message));
                }
            }

            return Json(saved);
        }
    }
}
