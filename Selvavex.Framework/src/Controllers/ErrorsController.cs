/*
 * The pages other controllers redirect to by name when a post, page or blog is not found or
 * access is refused.
 */
using System.Web.Mvc;

namespace Selvavex.Framework.Controllers
{
    public class ErrorsController : BaseController
    {
        public ActionResult PostNotFound()
        {
            ViewData["Title"] = "找不到这篇文章";
            return View();
        }

        public ActionResult PageNotFound()
        {
            ViewData["Title"] = "找不到这个页面";
            return View();
        }

        public ActionResult AccessDennied()
        {
            ViewData["Title"] = "您没有访问这个页面的权限";
            return View();
        }

        public ActionResult BloggerNotFound()
        {
            ViewData["Title"] = "找不到这个博客";
            return View();
        }
    }
}
