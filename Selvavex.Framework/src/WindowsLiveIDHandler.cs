/*
 * Handles Windows Live ID sign-in callbacks, choosing its behaviour from the request's action
 * value. Logout and clearcookie expire the Live login cookie. Login validates the returned form,
 * stores the token in that cookie and maps the Live ID to a site member, and delauth stores a
 * consent token in application state. Every branch ends the response after a redirect or a written
 * payload, and an unknown action goes to the Live login page.
 */
using System.Web;
using Selvavex.Framework.Memberships;
using Selvavex.Framework.Controllers;
using Selvavex.Framework.CacheManger;
using System.Web.Security;

 
namespace Selvavex.Framework
{
    public class WindowsLiveIDHandler : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;
            string Url = "~/";
            HttpApplicationState application = context.Application;
            WindowsLiveLogin windowsLiveLogin = new WindowsLiveLogin(true);
 
            
            string action = request["action"];

            // The cookie starts empty under the Live login cookie name, and the branches that send
            // it set its expiry or value before adding it to the response.
            HttpCookie loginCookie = new HttpCookie(windowsLiveLogin.LoginCookie);
            switch (action)
            {
                case "logout":
                    loginCookie.Expires = windowsLiveLogin.ExpireCookie;
                    response.Cookies.Add(loginCookie);
                    response.Redirect(windowsLiveLogin.LogoutPage);
                    response.End();
                    break;

                case "clearcookie":
                    loginCookie.Expires = windowsLiveLogin.ExpireCookie;

                    response.Cookies.Add(loginCookie);

                    string contentType;
                    byte[] payload;
                    // clearcookie answers with the content type and bytes that the Live library
                    // supplies, written raw to the output stream.
                    windowsLiveLogin.GetClearCookieResponse(out contentType, out payload);

                    response.ContentType = contentType;
                    response.OutputStream.Write(payload, 0, payload.Length);
                    response.End();
                    break;

                case "login":
                    // A null user means the sign-in response did not validate, and the cookie is
                    // then expired instead of set.
                    WindowsLiveLogin.User userData = windowsLiveLogin.ProcessLogin(request.Form);
                    if (userData != null)
                    {
                        loginCookie.Value = userData.Token;
                        // Without the persistent flag the cookie gets no expiry and lasts only for
                        // the browser session.
                        if (userData.UsePersistentCookie)
                        {
                            loginCookie.Expires = windowsLiveLogin.PersistCookie;
                        }
                        // There are three outcomes. A linked member is signed in through forms
                        // authentication and sent to My.Home. An unlinked Live ID with a signed-in
                        // site user is linked to that user, who is sent to the profile's fourth
                        // tab. Otherwise the visitor is sent to registration.
                        MembershipUser userByLiveID = windowsLiveLogin.GetUserByLiveId(userData.Id);
                        if (userByLiveID != null)
                        {
                            new FormsAuthenticationWrapper().SetAuthCookie(userByLiveID.UserName, true);

                            Url = "~/My.Home";
                        }
                        else
                        {
                            // GetUser(true) also marks the current member as online.
                            MembershipUser CurrentUser = Membership.GetUser(true);
                            if (CurrentUser != null)
                            {
                                windowsLiveLogin.AssociationWithLiveID(CurrentUser.UserName, userData.Id);
                                Url = "~/My.Profile#tabs-4";
                            }
                            else
                            {
                                Url = "~/Members.Register";
                            }
                        }
                    }
                    else
                    {
                        loginCookie.Expires = windowsLiveLogin.ExpireCookie;
                    }

                    response.Cookies.Add(loginCookie);
                    response.Redirect(Url);
                    response.End();
                    break;

                case "delauth":
                     if (loginCookie != null)
                    {
                        string token = loginCookie.Value;
                        WindowsLiveLogin.User user = windowsLiveLogin.ProcessToken(token);
                        if (user != null)
                        {
                            WindowsLiveLogin.ConsentToken consentToken = windowsLiveLogin.ProcessConsent(request.Form);
                            if ((consentToken != null) && consentToken.IsValid())
                            {
                                // Application state is shared by all requests, so the consent
                                // token is stored under the Live user's Id.
                                application[user.Id] = consentToken.Token;
                            }
                        }
                    }

                    response.Redirect(windowsLiveLogin.LoginPage);
                    response.End();
                    break;

                default:
                    response.Redirect(windowsLiveLogin.LoginPage);
                    response.End();
                    break;
            }
        }
    

        /// <summary>
        /// The handler keeps no fields, so one instance may serve many requests.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }
    }
}
