/*
 * Exercises registration, login, logout and password change through the site's forms. Each test
 * uses a user name of its own, so tests sharing the "site" collection don't collide. Signed-in
 * state is judged only by whether the change-password page answers OK. Login posts rememberMe
 * twice, true and then false, as a checkbox with its hidden field would.
 */
using System.Net;

namespace Selvavex.Tests;

[Collection("site")]
public class MembersTests(SiteFixture site)
{
    /// <summary>
    /// Any status other than OK from the change-password page counts as signed out.
    /// </summary>
    private static bool SignedIn(Browser browser) =>
        browser.Get("/Members.ChangePassword").StatusCode == HttpStatusCode.OK;

    /// <summary>
    /// Reads a fresh token from the login page before each post. A returnUrl, when given, is
    /// escaped into the query string, so "/Members.ChangePassword" is sent as
    /// "%2FMembers.ChangePassword".
    /// </summary>
    private static HttpResponseMessage Login(Browser browser, string name, string password, string returnUrl = null) =>
        browser.Post("/Members.Login" + (returnUrl == null ? "" : "?returnUrl=" + Uri.EscapeDataString(returnUrl)),
            ("__RequestVerificationToken", browser.Token("/Members.Login")),
            ("username", name), ("password", password), ("rememberMe", "true"), ("rememberMe", "false"));

    [Fact]
    public void RegisterSignsTheNewUserIn()
    {
        var browser = site.NewUser("reg_ok");
        Assert.True(SignedIn(browser));
        Assert.Contains("reg_ok", browser.GetText("/Members.ChangePassword"));
    }

    [Fact]
    public void RegisterRefusesTakenNameShortPasswordAndDifferingPasswords()
    {
        site.NewUser("reg_taken");
        var browser = site.NewBrowser();
        // A local function that reuses one signed-out browser, reads a new token for each attempt
        // and returns the page text, so each refusal message can be looked for.
        string Register(string name, string password, string confirm) => Browser.Text(browser.Post("/Members.Register",
            ("__RequestVerificationToken", browser.Token("/Members.Register")),
            ("username", name), ("email", name + "@other.test"), ("password", password), ("confirmPassword", confirm)));

        // The message checked here is the one shown for a taken name.
        Assert.Contains("用户名已经存在", Register("reg_taken", "secret1", "secret1"));
        Assert.Contains("You must specify a password of 6 or more characters.", Register("reg_short", "abc", "abc"));
        Assert.Contains("The new password and confirmation password do not match.", Register("reg_differ", "secret1", "secret9"));
        // None of the three refused attempts may leave the browser signed in.
        Assert.False(SignedIn(browser));
    }

    [Fact]
    public void LoginFollowsALocalReturnUrlAndWrongPasswordGoesHome()
    {
        site.NewUser("login_user");
        var wrong = site.NewBrowser();
        var refused = Login(wrong, "login_user", "wrong-password");
        Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
        Assert.Contains("The username or password provided is incorrect.", Browser.Text(refused));
        Assert.Contains("name=\"username\"", Browser.Text(refused));
        Assert.False(SignedIn(wrong));

        var browser = site.NewBrowser();
        // Without a returnUrl, a successful login lands on /My.Home.
        Assert.Equal("/My.Home", Browser.Location(Login(browser, "login_user", SiteFixture.Password)));
        Assert.True(SignedIn(browser));

        var returning = site.NewBrowser();
        // A local returnUrl is followed.
        Assert.Equal("/Members.ChangePassword", Browser.Location(Login(returning, "login_user", SiteFixture.Password, "/Members.ChangePassword")));
        // An absolute returnUrl to another host is not followed, and the login falls back to
        // /My.Home.
        Assert.Equal("/My.Home", Browser.Location(Login(site.NewBrowser(), "login_user", SiteFixture.Password, "http://elsewhere.test/")));
    }

    [Fact]
    public void LogoutSignsOut()
    {
        var browser = site.NewUser("logout_user");
        Assert.Equal("/Home.Index", Browser.Location(browser.Get("/Members.Logout")));
        Assert.False(SignedIn(browser));
    }

    [Fact]
    public void ChangePasswordReplacesThePassword()
    {
        var browser = site.NewUser("change_user");
        var refused = browser.Post("/Members.ChangePassword", ("currentPassword", "not-it"), ("newPassword", "newsecret"), ("confirmPassword", "newsecret"));
        Assert.Contains("The current password is incorrect or the new password is invalid.", Browser.Text(refused));

        var changed = browser.Post("/Members.ChangePassword", ("currentPassword", SiteFixture.Password), ("newPassword", "newsecret"), ("confirmPassword", "newsecret"));
        Assert.Equal("/Members.ChangePasswordSuccess", Browser.Location(changed));
        Assert.Contains("Your password has been changed.", browser.GetText("/Members.ChangePasswordSuccess"));

        // Fresh browsers show that the old password now fails and the new one signs in.
        Assert.Contains("The username or password provided is incorrect.", Browser.Text(Login(site.NewBrowser(), "change_user", SiteFixture.Password)));
        Assert.Equal("/My.Home", Browser.Location(Login(site.NewBrowser(), "change_user", "newsecret")));
    }
}
