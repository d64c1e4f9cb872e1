/*
 * Host-level administration covering the blog list and the creation of new blogs. Each action
 * requires a signed-in user through Authorize, then re-checks that the membership user holds
 * HostAdmins in the root application and throws AccessDeniedException otherwise, which HandleError
 * handles. Creating a blog runs in a fixed order: the cache layer creates it, the blog is looked
 * up by subfolder, its per-blog roles are created and the owner is made an administrator, and the
 * browser is redirected to the blog's settings.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using Selvavex.Framework.Models;
using Selvavex.Framework.Memberships;
using Selvavex.Framework.CacheManger;
using Selvavex.Framework.Controllers.Exceptions;

namespace Selvavex.Framework.Controllers
{
    [Authorize]
    [HandleError(ExceptionType=typeof(Exceptions.AccessDeniedException))]
    public class HostAdminController : BaseController  
    {


        public HostAdminController()
        {

        }

        #region Create blogger
        public ActionResult CreateBlogger()
        {
            var user = Membership.GetUser();
            if (user == null || !user.IsHostAdmin())
                throw new AccessDeniedException("您无权访问所需资源");
            ViewData["CurrentTab"]="BloggersTab";
            return View();
        }

        [ValidateAntiForgeryToken(Salt = "Selvavex.MVC")]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult CreateBlogger(string SubFolder,string Ownername)
        {
            var user = Membership.GetUser();
            if (user == null || !user.IsHostAdmin())
                throw new AccessDeniedException("您无权访问所需资源");
            // If the lookup after creation returns null, the form is shown again with no message.
            Cacher.Current.CreateBlogger(HostInfo.Current, SubFolder, Ownername);
            var blogger = HostInfo.Current.GetBloggerBySubFolder(SubFolder);
            if (blogger != null)
            {
                // Role calls inside this scope act on the blog's own application name,
                // Host/SubFolder, so these roles exist per blog rather than host-wide.
                var scope = MembershipApplicationScope.SetApplicationName(MembershipExtensions.GetApplicationName(blogger));

                using (scope)
                {
                    Roles.CreateRole("Administrators");//博主
                    Roles.CreateRole("Authors");
                    Roles.CreateRole("Anonymous");
                    Roles.CreateRole("Commenters");
                    Roles.CreateRole("PowerUsers");
                    // The owner named in the form is the only user this action adds to
                    // Administrators.
                    Roles.AddUserToRole(Ownername,"Administrators");
                }

                return RedirectToRoute("BloggerAdmin", new { Subfolder = blogger.SubFolder, action = "Settings" });
            }
            
            return View();
            
        }

        #endregion
        #region Blogger管理
        public ActionResult Bloggers()
        {
            var user = Membership.GetUser();
            if (user == null || !user.IsHostAdmin())
                throw new AccessDeniedException("您无权访问所需资源");
            ViewData["CurrentTab"] = "BloggersTab";

            // The blog list comes from the cache layer and becomes the view model.
            var bloggers=Cacher.Current.GetBloggers();
            ViewData.Model=bloggers;

            return View();
        }
        #endregion
    }
}
