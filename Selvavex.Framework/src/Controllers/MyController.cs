/*
 * Serves pages for signed-in users. Authorize turns away unauthenticated requests before Home or
 * Profile runs.
 */
using System.Web.Mvc;
using System.Web.Security;
using Selvavex.Framework.Memberships;
using Selvavex.Framework.Models;
using Selvavex.Framework.Configurations;
using Selvavex.Framework.Models.Helper;

namespace Selvavex.Framework.Controllers
{
    [Authorize]
    public class MyController : BaseController
    {
        public ActionResult Home()
        {
            return View();

        }

        public ActionResult Profile()
        {
            // WindowsLiveLogin is built with true before the view renders.
            var wll = new WindowsLiveLogin(true);

            return View();
        }

    }
}
