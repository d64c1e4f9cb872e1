/*
 * Checks the install page on a site of its own: a mismatched confirmation is refused and the form
 * comes back, a matching one creates the host administrator and signs the browser in, and
 * afterwards the install page sends every browser home. The steps must run in this order, because
 * the first successful install ends the page's use.
 */
using System.Net;

namespace Selvavex.Tests;

[Collection("fresh site")]
public class InstallTests(SiteFixture site)
{
    [Fact]
    public void InstallCreatesTheHostAdministratorOnceOnly()
    {
        var browser = site.NewBrowser();
        Assert.Contains("name=\"confirmPassword\"", browser.GetText("/SystemMaintain.Install"));

        var token = browser.Token("/SystemMaintain.Install");
        var refused = browser.Post("/SystemMaintain.Install", ("__RequestVerificationToken", token),
            ("username", "root"), ("email", "root@site.test"), ("password", "secret1"), ("confirmPassword", "secret2"));
        Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
        Assert.Contains("The new password and confirmation password do not match.", Browser.Text(refused));

        var installed = browser.Post("/SystemMaintain.Install", ("__RequestVerificationToken", token),
            ("username", "root"), ("email", "root@site.test"), ("password", "secret1"), ("confirmPassword", "secret1"));
        Assert.Equal("/HostAdmin.CreateBlogger", Browser.Location(installed));
        // Signed in and in HostAdmins: the host administration opens.
        Assert.Contains("name=\"Ownername\"", browser.GetText("/HostAdmin.CreateBlogger"));

        // A new browser that is not signed in is used, so the redirect home comes from the
        // installed site and not from the browser's session.
        Assert.Equal("/Home.Index", Browser.Location(site.NewBrowser().Get("/SystemMaintain.Install")));
    }
}
