/*
 * Handles first-time setup. The GET action shows the install form and the POST action creates the
 * root account; both work only while the cached system status says installation is needed, and
 * otherwise redirect to the home page. The POST checks its fields into ModelState, runs
 * Cacher.Current.Install, creates the membership user, adds it to the HostAdmins role, signs it in
 * and sends it on to create a blogger. When account creation fails, ErrorCodeToString turns the
 * status into a readable message and the form is shown again.
 */
using System;
using System.Web.Mvc;
using System.Web.Security;
using System.Web;
using System.Globalization;
using Selvavex.Framework.CacheManger;
namespace Selvavex.Framework.Controllers
{
    public class SystemMaintainController : BaseController
    {
        /// <summary>
        /// Installs this instance.
        /// </summary>
        public ActionResult Install()
        {
            //判断系统状态是否需要继续安装,如果不需要安装，则跳到首页
            SystemStatus status = Cacher.Current.GetSystemStatus();
            if (status != SystemStatus.NeedsInstalltion)
            {
                return RedirectToAction("Index", "Home");
            }

            return View();
        }

        /// <summary>
        /// Codes to error string.
        /// </summary>
        /// <param name="createStatus">The create status.</param>
        private static string ErrorCodeToString(MembershipCreateStatus createStatus)
        {
            // See http://msdn.microsoft.com/en-us/library/system.web.security.membershipcreatestatus.aspx for
            // a full list of status codes.
            switch (createStatus)
            {
                // Each listed MembershipCreateStatus maps to a user-facing message; Success and
                // every unlisted value fall through to the default message.
                case MembershipCreateStatus.DuplicateUserName:
                    return "用户名已经存在，请重新选择一个新的用户名.";

                case MembershipCreateStatus.DuplicateEmail:
                    return "本邮件地址已经被使用，请重新输入您的邮件地址.";

                case MembershipCreateStatus.InvalidPassword:
                    return "密码不符合要求，请重新输入.";

                case MembershipCreateStatus.InvalidEmail:
                    return "邮件地址不正确，请重新输入.";

                case MembershipCreateStatus.InvalidAnswer:
                    return "输入的找回密码答案不正确，请重新输入.";

                case MembershipCreateStatus.InvalidQuestion:
                    return "输入的找回密码问题不正确，请重新输入.";

                case MembershipCreateStatus.InvalidUserName:
                    return "输入的用户名不符合要求，请重新输入.";

                case MembershipCreateStatus.ProviderError:
                    return "出现一般性错误，可能是目前引擎有问题，或者您的输入非法，请重试或者联系管理员.";

                case MembershipCreateStatus.UserRejected:
                    return "本用户被拒绝创建，请联系管理员.";

                default:
                    return "未知问题，请联系管理员.";
            }
        }
        /// <summary>
        /// Installs the specified username.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="email">The email.</param>
        /// <param name="password">The password.</param>
        /// <param name="confirmPassword">The confirm password.</param>
        [AcceptVerbs(HttpVerbs.Post)]
        [ValidateAntiForgeryToken(Salt = "Selvavex.MVC")]
        public ActionResult Install(string username, string email, string password, string confirmPassword)
        {
            //判断系统状态是否需要继续安装,如果不需要安装，则跳到首页
            SystemStatus status = Cacher.Current.GetSystemStatus();
            // The status is checked again on POST, so a submitted form cannot create another root
            // account once installation is done.
            if (status != SystemStatus.NeedsInstalltion)
            {
                return RedirectToAction("Index", "Home");
            }
            //检查输入值是否合法，不合法则返回
            if (String.IsNullOrEmpty(username)) { ModelState.AddModelError("username", "You must specify a username."); }
            if (String.IsNullOrEmpty(email)) { ModelState.AddModelError("email", "You must specify an email address."); }
            // A null password, or one shorter than the provider's minimum, fails; with a minimum
            // of 7, for example, a 6-character password is rejected.
            if (password == null || password.Length < Membership.MinRequiredPasswordLength)
            { ModelState.AddModelError("password", String.Format(CultureInfo.CurrentCulture, "You must specify a password of {0} or more characters.", Membership.MinRequiredPasswordLength)); }
            // The ordinal comparison needs an exact character match, so case matters and culture
            // does not.
            if (!String.Equals(password, confirmPassword, StringComparison.Ordinal)) { ModelState.AddModelError("_FORM", "The new password and confirmation password do not match."); }

            //若写入字段没有错误，则开始创建root账户
            if (ViewData.ModelState.IsValid)
            {
                //清理系统状态
                Cacher.Current.Install();
                // Attempt to register the user
                MembershipCreateStatus createStatus;
                // No question, answer or provider key is given, and the account is created
                // approved, so it can sign in at once.
                MembershipUser newUser = Membership.CreateUser(username, password, email, null, null, true, null, out createStatus);

                // A null user means creation failed, and createStatus then picks the error message
                // added below.
                if (newUser != null)
                {
                    //加入管理员角色
                    Roles.AddUserToRole(newUser.UserName, "HostAdmins");
                    //生成客户Cookie
                    new FormsAuthenticationWrapper().SetAuthCookie(username, false);
                    // The new administrator gets a non-persistent cookie and is sent on to create
                    // the first blogger.
                    return RedirectToAction("CreateBlogger", "HostAdmin");
                }
                ModelState.AddModelError("_FORM", ErrorCodeToString(createStatus));
            }

            // If we got this far, something failed, redisplay form
            return View();
        }
    }
}
