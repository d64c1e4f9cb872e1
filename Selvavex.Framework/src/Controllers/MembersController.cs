/*
 * Serves the account pages, with HTTP Basic on login, registration and password change, each
 * having a GET that shows the form and a POST that validates input into ModelState before calling
 * the membership provider. Cookies go through IFormsAuthentication and accounts through a
 * MembershipProvider; both can be injected and default to the ASP.NET ones. Successful login and
 * registration set the auth cookie and report LoginStatus.Login through
 * HostInfo.OnSessionStatusChanged; logout signs out and reports LoginStatus.Logout. Failed checks
 * redisplay the same view, with errors keyed to a field or to "_FORM".
 */
using System;
using System.Web.Mvc;
using System.Web.Security;
using System.Web.UI;
using Selvavex.Framework.Models;

namespace Selvavex.Framework.Controllers
{
    /// <summary>
    /// OutputCacheLocation.None keeps these responses out of every output cache, so each request
    /// reaches the action.
    /// </summary>
    [HandleError]
    [OutputCache(Location=OutputCacheLocation.None)]
    public class MembersController : Controller
    {

        /// <summary>
        /// Passing nulls makes the other constructor fall back to FormsAuthenticationWrapper and
        /// Membership.Provider.
        /// </summary>
        public MembersController()
            : this(null, null)
        {
        }

        public MembersController(IFormsAuthentication formsAuth,
            MembershipProvider provider)
        {
            FormsAuth = formsAuth ?? new FormsAuthenticationWrapper();
            Provider = provider ?? Membership.Provider;
        }

        public IFormsAuthentication FormsAuth { get; private set; }
        public MembershipProvider Provider { get; private set; }


        /// <summary>
        /// Authorize sends anonymous users to the login page before the form is shown.
        /// </summary>
        [Authorize]
        public ActionResult ChangePassword()
        {
            ViewData["Title"] = "Change Password";
            ViewData["PasswordLength"] = Provider.MinRequiredPasswordLength;

            return View();
        }

        [Authorize]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult ChangePassword(string currentPassword, string newPassword, string confirmPassword)
        {
            ViewData["Title"] = "Change Password";
            ViewData["PasswordLength"] = Provider.MinRequiredPasswordLength;

            if (string.IsNullOrEmpty(currentPassword))
            {
                ModelState.AddModelError("currentPassword", "密码不能为空");
            }

            // Length is compared against the provider's minimum: with a minimum of 6, "abc12"
            // fails and "abc123" passes.
            if (newPassword == null || newPassword.Length < Provider.MinRequiredPasswordLength)
            {
                ModelState.AddModelError("newPassword",
                    string.Format(System.Globalization.CultureInfo.CurrentCulture,
                     "You must specify a new password of {0} or more characters.",
                     Provider.MinRequiredPasswordLength));
            }

            // Ordinal comparison makes the match case- and culture-sensitive, so "Pass" and "pass"
            // differ.
            if (!string.Equals(newPassword, confirmPassword, StringComparison.Ordinal))
            {
                ModelState.AddModelError("_FORM", "The new password and confirmation password do not match.");
            }

            if (ModelState.IsValid)
            {
                // ChangePassword will throw an exception rather 
                // than return false in certain failure scenarios.
                var currentUser = Provider.GetUser(User.Identity.Name, true /* userIsOnline */);
                bool changePasswordSucceeded = false;
                try
                {
                    changePasswordSucceeded = currentUser.ChangePassword(currentPassword, newPassword);
                }
                catch { }

                // If ChangePassword throws, changePasswordSucceeded stays false, and the user gets
                // the same message as for a wrong current password.
                if (changePasswordSucceeded)
                {
                    return RedirectToAction("ChangePasswordSuccess");
                }
                else
                {
                    ModelState.AddModelError("_FORM", "The current password is incorrect or the new password is invalid.");
                }
            }

            return View();
        }

        public ActionResult ChangePasswordSuccess()
        {
            ViewData["Title"] = "Change Password";

            return View();
        }

        public ActionResult Login()
        {
            var info = HostInfo.Current;

            ViewData["Title"] = "Login";

            return View();
        }

        /// <summary>
        /// The Salt must equal the one used when the form's anti-forgery token was rendered, or
        /// every post is rejected.
        /// </summary>
        [ValidateAntiForgeryToken(Salt = "Selvavex.MVC")]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult Login(string username, string password, bool rememberMe, string returnUrl)
        {
            ViewData["Title"] = "Login";
            if (string.IsNullOrEmpty(username))
            {
                ModelState.AddModelError("username", "帐号不能空");
            }
            if (string.IsNullOrEmpty(password))
            {
                ModelState.AddModelError("password", "密码不能为空");
            }
            if (ViewData.ModelState.IsValid)
            {
                // Runs only when both fields are non-empty, so the provider never sees a blank
                // credential.
                if (Provider.ValidateUser(username, password))
                {
                    // The session event is raised before the cookie is written, using the current
                    // session's ID.
                    HostInfo.OnSessionStatusChanged(Session.SessionID, LoginStatus.Login);
                    FormsAuth.SetAuthCookie(username, rememberMe);
                    // Only paths that IsLocalUrl accepts are followed; any other returnUrl,
                    // including an absolute one, goes to My/Home.
                    if (!String.IsNullOrEmpty(returnUrl) && IsLocalUrl(returnUrl))
                    {
                        return Redirect(returnUrl);
                    }

                    return RedirectToAction("Home", "My");
                }
                ModelState.AddModelError("_FORM", "The username or password provided is incorrect.");
            }

            // Returned to the view so the checkbox keeps its state when the form is shown again.
            ViewData["rememberMe"] = rememberMe;

            // On failure the form is shown again with the model errors.
            return View();
        }

        /// <summary>
        /// Signs out first, then reports the logout for this session, and then goes to the home
        /// page.
        /// </summary>
        public ActionResult Logout()
        {
            FormsAuth.SignOut();
            HostInfo.OnSessionStatusChanged(Session.SessionID, LoginStatus.Logout);
            return RedirectToAction("Index", "Home");
        }

        private static bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            return (url[0] == '/' && (url.Length == 1 || (url[1] != '/' && url[1] != '\\')))
                || (url.Length > 1 && url[0] == '~' && url[1] == '/');
        }

        /// <summary>
        /// Runs before every action here. It stops Windows-authenticated requests, since the
        /// actions rely on forms cookies and the membership provider.
        /// </summary>
        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (filterContext.HttpContext.User.Identity is System.Security.Principal.WindowsIdentity)
            {
                throw new InvalidOperationException("Windows authentication is not supported.");
            }
        }

        public ActionResult Register()
        {
            ViewData["Title"] = "Register";
            ViewData["PasswordLength"] = Provider.MinRequiredPasswordLength;

            return View();
        }

        /// <summary>
        /// Same validation pattern as ChangePassword, plus required username and email.
        /// </summary>
        [ValidateAntiForgeryToken(Salt = "Selvavex.MVC")]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult Register(string username, string email, string password, string confirmPassword)
        {
            ViewData["Title"] = "Register";
            ViewData["PasswordLength"] = Provider.MinRequiredPasswordLength;

            if (string.IsNullOrEmpty(username))
            {
                ModelState.AddModelError("username", "You must specify a username.");
            }

            if (string.IsNullOrEmpty(email))
            {
                ModelState.AddModelError("email", "You must specify an email address.");
            }
            if (password == null || password.Length < Provider.MinRequiredPasswordLength)
            {
                ModelState.AddModelError("password",
                    string.Format(System.Globalization.CultureInfo.CurrentCulture,
                     "You must specify a password of {0} or more characters.",
                     Provider.MinRequiredPasswordLength));
            }
            if (!string.Equals(password, confirmPassword, StringComparison.Ordinal))
            {
                ModelState.AddModelError("_FORM", "The new password and confirmation password do not match.");
            }

            if (ViewData.ModelState.IsValid)
            {
                // Attempt to register the user
                MembershipCreateStatus createStatus;
                // Creates the account with no password question or answer, approved right away,
                // and lets the provider choose the user key.
                MembershipUser newUser = Provider.CreateUser(username, password, email, null, null, true, null, out createStatus);

                // A non-null user means success. The cookie is session-only, and the event is
                // raised after the cookie, which is the opposite order from Login.
                if (newUser != null)
                {
                    FormsAuth.SetAuthCookie(username, false /* createPersistentCookie */);
                    HostInfo.OnSessionStatusChanged(Session.SessionID, LoginStatus.Login);
                    return RedirectToAction("Index", "Home");
                }

                // On failure, createStatus explains why, and it is turned into a readable
                // form-level message.
                ModelState.AddModelError("_FORM", ErrorCodeToString(createStatus));
            }

            // If we got this far, something failed, redisplay form
            return View();
        }


        #region Status Codes

        /// <summary>
        /// Turns a provider status into a Chinese message for the form. Any status not listed here,
        /// including Success, falls to the generic default.
        /// </summary>
        private static string ErrorCodeToString(MembershipCreateStatus createStatus)
        {
            // See http://go.microsoft.com/fwlink/?LinkID=177550 for
            // a full list of status codes.
            switch (createStatus)
            {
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
        #endregion
    }

    /// <summary>
    /// Passes calls straight to the static FormsAuthentication API, so the controller only depends
    /// on IFormsAuthentication and tests can supply another one.
    /// </summary>
    public class FormsAuthenticationWrapper : IFormsAuthentication
    {
        public void SetAuthCookie(string userName, bool createPersistentCookie)
        {
            FormsAuthentication.SetAuthCookie(userName, createPersistentCookie);
        }

        public void SignOut()
        {
            FormsAuthentication.SignOut();
        }
    }
}
