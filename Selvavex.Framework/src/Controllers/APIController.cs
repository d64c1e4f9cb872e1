/*
 * Exposes JSON endpoints for the blog front end: site info, posting comments, logging in and out,
 * recent home posts, the blogger list, and analysis of a search-engine referrer. Comment saving
 * and login collect validation messages in a StatusCode and return it as JSON, so the client reads
 * errors from those messages rather than from the HTTP status. Both POST actions require an
 * anti-forgery token issued with the same salt. AnalysisSearchEngine passes the parsed keywords to
 * GetJsonUrl, which builds a JSONP search request URL for the client to call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using System.Web;
using System.Web.Security;

namespace Selvavex.Framework.Controllers
{
    public class APIController : BaseController
    {
        public JsonResult API()
        {
            Dictionary<string, string> model = new Dictionary<string, string>();
            model.Add("Name", "Selvavex.MVC.API");
            model.Add("Author", "Sample Author");
            model.Add("Version", VersionInfo.VersionText);
            return Json(model, JsonRequestBehavior.AllowGet);
           
        }
        //保存留言
        [AcceptVerbs(HttpVerbs.Post)]
        [ValidateInput(false)]
        [ValidateAntiForgeryToken(Salt = "Selvavex.MVC")]
        public ActionResult SaveComment(string BlogId, string PostId, [Bind(Prefix = "Comment"
            , Include = "Title,Author,Content,SourceUrl,Email,BlogId,PostId")] Models.Comment comment)
        {
            // Request validation is turned off so comment text containing markup can be bound; the
            // markup is stripped further down instead.
            this.ValidateRequest = false;
            StatusCode status = new StatusCode();
            Models.Blogger blogger = Models.HostInfo.Current.GetBloggerById(BlogId);
            Models.Post post = blogger.GetPostById(PostId);
            //检查匿名留言通道
            if (!blogger.AnonymousCommentsEnabled && !User.Identity.IsAuthenticated)
            {
                // Anonymous visitors are turned away before any input check when the blogger does
                // not allow anonymous comments.
                status.Messages.Add("当前博主不允许匿名用户留言，请稍后再试。");
                return Json(status);
            }
            //检查输入
            try
            {
                // Title, Content and Author are declared with ConvertEmptyStringToNull = false, so
                // an empty field arrives as "" and fails these checks. Each message is prefixed
                // with the field name and '#' so the client can place it. A null value throws here
                // and is reported through the catch block.
                if (comment.Author.Length == 0)
                {
                    status.Messages.Add("Comment_Author#名字不能为空");
                }
                if (comment.Title.Length == 0)
                {
                    status.Messages.Add("Comment_Title#标题不能为空");
                }
                if (comment.Content.Length == 0)
                {
                    status.Messages.Add("Comment_Content#内容不能为空");
                }
                // Limits are 128 characters for the title and 4000 for the content; exactly 128 or
                // 4000 still passes.
                if (comment.Title.Length > 128)
                {
                    status.Messages.Add("Comment_Title#标题超出限定长度");
                }
                if (comment.Content.Length > 4000)
                {
                    status.Messages.Add("Comment_Content#内容超出限定长度");
                }
                // Saving happens only when model binding found no errors and the status still
                // reports success after the checks above.
                if (ModelState.IsValid && status.Successful)
                {
                    // Blog and post ids come from the loaded post rather than the bound form
                    // values, and every comment starts out anonymous and not by the author.
                    comment.BlogId = post.BlogId;
                    comment.PostId = post.Id;
                    comment.IsAnonymouse = true;
                    comment.IsBlogAuthor = false;
                    //验证身份
                    if (User.Identity.IsAuthenticated)
                    {
                        // For a signed-in user, the posted author, email and URL are replaced with
                        // the account name and membership email. IsBlogAuthor is set when that
                        // name equals the post's author.
                        System.Web.Security.MembershipUser member = System.Web.Security.Membership.GetUser();
                        comment.IsAnonymouse = false;
                        comment.Author = User.Identity.Name;
                        comment.Email = member.Email;
                        comment.SourceUrl = "";
                        comment.IsBlogAuthor = comment.Author == post.Author;
                    }
                    comment.Content = Utility.RemoveHtmlElement(comment.Content);
                    // The stored times are UTC shifted by the blogger's TimeZoneId in hours; for
                    // example, 12:00 UTC with TimeZoneId 8 stores 20:00. Each line reads the clock
                    // separately, so the two stamps can differ slightly.
                    comment.DateCreated = DateTime.Now.ToUniversalTime().AddHours(blogger.TimeZoneId);
                    comment.DateModified = DateTime.Now.ToUniversalTime().AddHours(blogger.TimeZoneId);
                    comment.IpAddress = Utility.GetUserIpAddress(Request);
                    // The status is worked out after the content is stripped but before the title
                    // and author are stripped.
                    comment.Status = Utility.GetCommentStatus(comment);
                    comment.Type = Models.Helper.CommentType.Comment;
                    comment.Title = Utility.RemoveHtmlElement(comment.Title);
                    comment.Author = Utility.RemoveHtmlElement(comment.Author);
                    comment.SourceUrl = Utility.LegalUrl(comment.SourceUrl);
                    post.Save(comment);
                }
            }
            catch (Exception ex)
            {
                // Any exception during validation or saving, including one from post.Save, becomes
                // a message in the returned status instead of propagating.
                status.Messages.Add(string.Format("在发表留言时出现以下问题:{0}", ex.Message));
            }
            return Json(status);
        }

        [ValidateAntiForgeryToken(Salt = "Selvavex.MVC")]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult Login(string username, string password, bool rememberMe)
        {
            StatusCode status = new StatusCode();
            // Both fields are checked first, so an empty value never reaches the membership
            // provider.
            if (string.IsNullOrEmpty(username))
            {
                status.Messages.Add("username#用户名不能为空");
            }
            if (string.IsNullOrEmpty(password))
            {
                status.Messages.Add("password#密码不能为空");
            }

            if (status.Successful && ViewData.ModelState.IsValid)
            {
                // With valid credentials, the session login is reported to HostInfo and the forms
                // cookie is issued, with rememberMe passed through to the cookie wrapper.
                if (Membership.Provider.ValidateUser(username, password))
                {
                    Models.HostInfo.OnSessionStatusChanged(Session.SessionID, Models.LoginStatus.Login);
                    new FormsAuthenticationWrapper().SetAuthCookie(username, rememberMe);
                }
                else
                {
                    status.Messages.Add("用户名与密码不匹配");
                }
            }
            return Json(status);
        }
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult UpdatedStatus() {
            IList<string> results = new List<string>();
            var latest = Models.HostInfo.Current.GetHomePosts(0);
            foreach (var l in latest) {
                // The link, title and author are HTML-encoded before they go into the anchor
                // string, because the client receives ready-made markup.
                results.Add(string.Format("<a href=\"{0}\">{1}</a>- by [{2}]",HttpUtility.HtmlAttributeEncode(l.RelativeLink),HttpUtility.HtmlEncode(l.Title),HttpUtility.HtmlEncode(l.Author)));
            }
            return Json(results.ToArray(), JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Logout
        /// </summary>
        public ActionResult Logout()
        {
            StatusCode status = new StatusCode();
            //以当前用户退出系统
            new FormsAuthenticationWrapper().SignOut();
            // Logout answers GET requests and returns a new StatusCode after signing out.
            return Json(status, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Receive all bloggers' info
        /// </summary>
        public JsonResult Bloggers()
        {
            return Json(Models.HostInfo.Current.GetBloggerList(), JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Analysis the search engine url
        /// </summary>
        public JsonResult AnalysisSearchEngine(string referrerUrl)
        {
            SearchEnginesHelper sh = new SearchEnginesHelper();
            Uri refUrl;
            // A referrer that is not an absolute URI skips QueryReferrer and leaves the keyword
            // string empty; EngineName is still read from the helper.
            string result = Uri.TryCreate(referrerUrl, UriKind.Absolute, out refUrl) ? sh.QueryReferrer(refUrl) : "";

            RelatedPostsResult rlt = new RelatedPostsResult();

            rlt.EngineName = sh.EngineName;
            // Keywords and Url are filled only when the helper reported an engine name; otherwise
            // both stay null in the JSON.
            if (rlt.IfSearchEngine)
            {
                // The query is split on single spaces, so "mvc routing" gives ["mvc","routing"];
                // consecutive spaces produce empty entries.
                rlt.KeyWords = result.Split(new char[] { ' ' });
                rlt.Url = GetJsonUrl(rlt.KeyWords);
            }
            return Json(rlt, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 获取Bing搜索的Url
        /// </summary>
        private string GetJsonUrl(string[] keywords)
        {
            // Builds an OR query from all the keywords plus a fixed trailing term. For example,
            // ["mvc","routing"] gives "(mvc Or routing Or <term>)", which is then URL-encoded
            // after a site: filter.
            StringBuilder bing = new StringBuilder("(");
            foreach (string k in keywords)
            {
                bing.Append(k + " Or ");
            }
            bing.Append("博客堂)");
            // The request asks for a JSONP response that calls SearchCompleted, with five
            // highlighted web results starting at offset 1 for the zh-cn market.
            StringBuilder url = new StringBuilder("http://api.search.live.net/json.aspx?");

            url.Append(string.Format("appid={0}", "YOUR_BING_APP_ID"));
            url.Append("&Sources=Web+RelatedSearch");
            url.Append("&version=2.0");
            url.Append(string.Format("&Market={0}", "zh-cn"));
            url.Append("&options=EnableHighlighting");
            url.Append("&web.Count=5");
            url.Append("&web.offset=1");
            url.Append("&JsonType=callback");
            url.Append("&JsonCallback=SearchCompleted");
            url.Append(string.Format("&query=site:{0}+{1}", "blog.example", HttpUtility.UrlEncode(bing.ToString().Trim())));
 
            return url.ToString();
        }
    }
    /// <summary>
    /// 用于搜索问题的结果
    /// </summary>
    [Serializable]
    public class RelatedPostsResult
    {
        public bool IfSearchEngine
        {
            get
            {
                // True when EngineName contains any non-whitespace character.
                return !string.IsNullOrEmpty(EngineName.Trim());
            }
        }
        public string EngineName
        {
            get;
            set;
        }
        public string[] KeyWords
        {
            get;
            set;
        }
        public string Url
        {
            get;
            set;
        }
    }
}
