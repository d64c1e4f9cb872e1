/*
 * Static helpers used while serving requests: checking that a URL is absolute, taking the client
 * IP from a request, turning user text into encoded HTML and checking roles for a single blog.
 * IsInRole uses GetApplicationName, which builds the membership application name from the blog's
 * Host and Id. The class keeps no state of its own.
 */
using System;
using System.Net;
using System.Web;
using Selvavex.Framework.CacheManger;
using Selvavex.Framework.Configurations;
using Selvavex.Framework.Models;
using Selvavex.Framework.Models.Helper;
using System.Web.Security;
using Selvavex.Framework.Memberships;

namespace Selvavex.Framework
{
    internal class Utility
    {
        /// <summary>
        /// Returns the absolute path of the site root
        /// </summary>
        /// <returns></returns>
        internal string AbsoluteWebRoot
        {
            get
            {
                return VirtualPathUtility.ToAbsolute("/");
            }
        }

        /// <summary>
        /// 验证并返回一个正确格式的URL
        /// </summary>
        /// <param name="input">被格式化的URL</param>
        /// <returns>被格式化过的url，或者返回null</returns>
        public static string LegalUrl(string input)
        {
            // Null or empty input returns null before any parsing. Only absolute, well-formed URIs
            // are returned unchanged, so a relative path such as "/post/1" also gives null.
            if (input == null || input.Length == 0)
            {
                return null;
            }

            if (Uri.IsWellFormedUriString(input, UriKind.Absolute))
            {
                return input;
            }

            return null;
        }

        /// <summary>
        /// 返回客户端的Ip地址，如果访问端为proxy server，则返回实际的ip地址
        /// </summary>
        /// <param name="Request"></param>
        /// <returns></returns>
        public static IPAddress GetUserIpAddress(HttpRequestBase Request)
        {
            // The forwarded header can hold a chain such as "client, proxy1, proxy2", and only the
            // first entry is kept. A comma at index 0 is not split, so that value fails to parse.
            // Any value that does not parse ends as IPAddress.None rather than null.
            var forwardedIp = Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (String.IsNullOrEmpty(forwardedIp))
            {
                forwardedIp = Request.UserHostAddress;
            }
            else if (forwardedIp.IndexOf(',') > 0)
            {
                forwardedIp = forwardedIp.Split(',')[0];
            }

            IPAddress ip;

            if (IPAddress.TryParse(forwardedIp, out ip))
            {
                return ip;
            }

            return IPAddress.None;
        }

        /// <summary>
        /// 移除html元素
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static String RemoveHtmlElement(string input)
        {
            // Encoding runs first so the "<br/>" tags added afterwards stay real markup. On
            // Windows, "a<b\r\nc" becomes "a&lt;b<br/>c". Only Environment.NewLine sequences are
            // replaced.
            var temp = HttpUtility.HtmlEncode(input);
            return temp.Replace(Environment.NewLine, "<br/>");
        }

        /// <summary>
        /// 用电子邮件通知Blog Author一个新的评论到来
        /// </summary>
        /// <param name="comment"></param>
        public static void EmailCommentToBloggerAuthor(Comment comment)
        {
        }

        public static bool IsInRole(string role, Blogger blogger)
        {
            // The role check runs inside the scope returned for this blog's application name, and
            // the using block disposes that scope as soon as the result is returned.
            using (MembershipApplicationScope.SetApplicationName(GetApplicationName(blogger)))
            {
                return HttpContext.Current.User.IsInRole(role);
            }
        }

        /// <summary>
        /// 根据Blogger获取membership的ApplicationName
        /// </summary>
        /// <param name="blogger"></param>
        /// <returns></returns>
        internal static string GetApplicationName(Blogger blogger)
        {
            // Host "blogs" and Id "7" give "blogs/7". A null Host gives "/7", because string
            // concatenation treats null as empty.
            return blogger.Host + "/" + blogger.Id;
        }

        /// <summary>
        /// 分析评论信息，得到系统处理意见
        /// </summary>
        /// <param name="comment"></param>
        /// <returns></returns>
        public static CommentStatusFlags GetCommentStatus(Comment comment)
        {
            CommentStatusFlags result = CommentStatusFlags.Approved;
            return result;
        }


    }
}
