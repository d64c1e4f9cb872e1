/*
 * Serves the site's public pages. AggBug copies BlogId and PostId from the query string into an
 * AggBugActionResult, which does its counting and image output only when MVC executes it. Index
 * loads the home posts for the base controller's CurrentPage, along with the host title, into
 * ViewData. MainFeed returns whatever GetRss builds. Policy and About render their views.
 */
using System;
using System.Web.Mvc;
using System.Web;
using System.Web.Security;
using System.Web.Configuration;
using Selvavex.Framework;
using Selvavex.Framework.Models;
using Selvavex.Framework.CacheManger;
using Selvavex.Framework.Tasks;
using Selvavex.Framework.Tasks.Helper;
using Selvavex.Framework.CodeSnipper;
using Selvavex.Framework.Extensions;
using Selvavex.Framework.Views;


namespace Selvavex.Framework.Controllers
{
    [HandleError]
    public class HomeController : BaseController
    {
        public AggBugActionResult AggBug()
        {
            AggBugActionResult v = new AggBugActionResult();
            // An absent query parameter gives null, and the result then queues nothing and writes
            // no image.
            v.BlogId = Request.QueryString["BlogId"];
            v.PostId = Request.QueryString["PostId"];
            return v;
        }


        public ActionResult Index()
        {
            HostInfo host = HostInfo.Current;

            // The posts and title are stored under the "Posts" and "Title" keys.
            ViewData["Posts"] = host.GetHomePosts(CurrentPage);

            ViewData["Title"] = HostInfo.Current.Title;
            return View();
        }


        public CommonActionResult MainFeed()
        {
            HostInfo host = HostInfo.Current;
            return GetRss();
        }


        public ActionResult Policy()
        {
            return View();
        }
        public ActionResult About()
        {
            ViewData["Title"] = "关于页面";
            return View();
        }
    }
}
