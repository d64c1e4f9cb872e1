/*
 * xUnit tests of the host-wide admin pages and the site's home page, run against the shared site
 * fixture. site.Admin is a browser signed in as the host administrator. Blogs are made with it,
 * and ordinary and anonymous users are checked to be refused.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace Selvavex.Tests;

[Collection("site")]
public class HostAdminTests(SiteFixture site)
{
    [Fact]
    public void CreateBloggerMakesTheOwnerItsAdministrator()
    {
        site.NewUser("owner_cb");
        Assert.Contains("name=\"SubFolder\"", site.Admin.GetText("/HostAdmin.CreateBlogger"));
        string blogId = site.NewBlog("cbblog", "owner_cb");

        // The owner is in the blog's Administrators role: the MetaWeblog API serves the owner.
        var blogs = XmlRpc.Items(site.Rpc(blogId, "blogger.getUsersBlogs", "", "owner_cb", SiteFixture.Password));
        Assert.Equal(blogId, XmlRpc.Member(Assert.Single(blogs), "blogid"));
    }

    [Fact]
    public void CreateBloggerRefusesOthers()
    {
        var user = site.NewUser("not_host_admin");
        var refused = user.Get("/HostAdmin.CreateBlogger");
        Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
        Assert.Contains("Sorry, an error occurred", Browser.Text(refused));
        var posted = user.Post("/HostAdmin.CreateBlogger", ("__RequestVerificationToken", user.Token("/Members.Register")),
            ("SubFolder", "sneaky"), ("Ownername", "not_host_admin"));
        // The check is only that no redirect came back and that the host list shows no /sneaky
        // link.
        Assert.NotEqual(HttpStatusCode.Found, posted.StatusCode);
        Assert.DoesNotContain("/sneaky\"", site.Admin.GetText("/HostAdmin.Bloggers"));
        var list = user.Get("/HostAdmin.Bloggers");
        Assert.Equal(HttpStatusCode.InternalServerError, list.StatusCode);
        // The error page contains no table cells, so no blog rows leaked to the ordinary user.
        Assert.DoesNotContain("<td>", Browser.Text(list));

        var anonymous = site.NewBrowser().Get("/HostAdmin.CreateBlogger");
        Assert.StartsWith("/Members.Login?ReturnUrl=", Browser.Location(anonymous));
    }

    [Fact]
    public void BloggersListsTheBlogs()
    {
        site.NewUser("owner_list");
        string first = site.NewBlog("listone", "owner_list");
        string second = site.NewBlog("listtwo", "owner_list");
        var page = site.Admin.GetText("/HostAdmin.Bloggers");
        Assert.Contains($"<td>{first}</td>", page);
        Assert.Contains($"<td>{second}</td>", page);
        Assert.Contains("<a href=\"/listtwo\">listtwo</a>", page);
    }

    [Fact]
    public void HomePageShowsRecentActivePostsNewestFirstWithPager()
    {
        site.NewUser("owner_home");
        string blogId = site.NewBlog("homeblog", "owner_home");
        // The two-digit numbers keep titles such as 01 and 11 distinct, both for the regex and for
        // Contains.
        for (int i = 1; i <= 11; i++)
            site.NewPost(blogId, "owner_home", $"Home post {i:00}", "text");
        site.NewPost(blogId, "owner_home", "Home draft", "text", publish: false);

        var home = site.NewBrowser().GetText("/");
        var titles = Regex.Matches(home, @">(Home post \d\d|Home draft)</a>").Select(m => m.Groups[1].Value).ToList();
        // Newest first: the eleventh post leads, then the tenth, and the draft never shows.
        Assert.Equal("Home post 11", titles[0]);
        Assert.Equal("Home post 10", titles[1]);
        Assert.DoesNotContain("Home draft", home);
        Assert.Contains("?page=1", home);
        // Post 01 must be on a later page; checking both page 1 and page 2 covers the pager
        // counting from either zero or one.
        Assert.Contains("Home post 01", site.NewBrowser().GetText("/?page=1") + site.NewBrowser().GetText("/?page=2"));
        Assert.Contains("Recent posts", site.NewBrowser().GetText("/Home.Index"));
    }
}
