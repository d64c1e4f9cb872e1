/*
 * Runs against the local site, whose server culture writes dates with dots and whose Default skin
 * adds a print style sheet and its own post-list control. Each test registers a user, gives it a
 * blog at /{name}b, posts through XML-RPC and reads the public pages with fresh browsers.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace Selvavex.Tests;

[Collection("local site")]
public class LocalSiteTests(LocalSiteFixture site)
{
    /// <summary>
    /// Registers the user first, because the blog is created for an owner who must already exist;
    /// returns the blog id.
    /// </summary>
    private string Blog(string name)
    {
        site.NewUser(name);
        return site.NewBlog(name + "b", name);
    }

    [Fact]
    public void PostAndArchiveLinksWorkWhereTheCultureWritesDatesWithDots()
    {
        string blogId = Blog("de_links");
        string id = site.NewPost(blogId, "de_links", "Dotted date post", "text");

        string link = XmlRpc.Member(site.Rpc(blogId, "metaWeblog.getPost", id, "de_links", SiteFixture.Password), "permalink");
        // The permalink must still use slashes and a four, two and two digit date, even though the
        // culture writes dates with dots.
        Assert.Matches($@"/de_linksb/archive/\d{{4}}/\d{{2}}/\d{{2}}/{id}\.html$", link);
        Assert.Contains("Dotted date post", site.NewBrowser().GetText(new Uri(link).AbsolutePath));
        // The month link's extension is matched with \w+, so only a working link matters, not its
        // suffix.
        var month = Regex.Match(site.NewBrowser().GetText("/de_linksb/"), @"<a href=""(/de_linksb/archive/\d{4}/\d{2}\.\w+)"">");
        Assert.True(month.Success, "no working link to the month");
        Assert.Contains("1 posts, listed by", site.NewBrowser().GetText(month.Groups[1].Value));
    }

    [Fact]
    public void SkinStylesAndControlsOfTheSkinAreUsed()
    {
        string blogId = Blog("skin_own");
        site.NewPost(blogId, "skin_own", "Skinned post", "text");

        var home = site.NewBrowser().GetText("/skin_ownb/");
        Assert.Contains("1 posts, listed by the skin's own control", home);
        Assert.Contains("href=\"/content/blogger.skins/Default/print.css\" title=\"Print view\"  media=\"print\" />", home);

        var css = site.NewBrowser().Get("/skin_ownb/css.html");
        Assert.Equal(HttpStatusCode.OK, css.StatusCode);
        Assert.StartsWith("@media print\r\n{\r\n#side { display: none; }\r\n}\r\n", Browser.Text(css));
    }
}
