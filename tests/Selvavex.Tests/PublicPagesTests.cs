/*
 * Reads the site's public pages with fresh signed-out browsers, after content is set up through
 * registration, the host administration and XML-RPC. Post links are taken from the blog home page,
 * so the tests never build dates themselves. The archive tests cut year, month and day out of
 * those links. Several tests read a page once and then check that later changes still appear on
 * it.
 */
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Selvavex.Tests;

[Collection("site")]
public class PublicPagesTests(SiteFixture site)
{
    /// <summary>
    /// A user with a blog at /{name}b; returns the blog id.
    /// </summary>
    private string Blog(string name)
    {
        site.NewUser(name);
        return site.NewBlog(name + "b", name);
    }

    /// <summary>
    /// Creates a tag through wp.newCategory as the blog's user and returns its id as text.
    /// </summary>
    private string Tag(string blogId, string user, string name) =>
        site.Rpc(blogId, "wp.newCategory", blogId, user, SiteFixture.Password, new Dictionary<string, object> { ["name"] = name }).Value;

    /// <summary>
    /// The link of a post as the blog's home page gives it.
    /// </summary>
    private string PostLink(string sub, string postId)
    {
        // The link can only be found when the post is published and on the home page's first page.
        var match = Regex.Match(site.NewBrowser().GetText($"/{sub}/"), $@"href=""(/{sub}/archive/\d{{4}}/\d{{2}}/\d{{2}}/{postId}\.html)""");
        Assert.True(match.Success, "no link to post " + postId);
        return match.Groups[1].Value;
    }

    /// <summary>
    /// Posts the comment form back to the post page itself, with a token read from that page. Email
    /// and SourceUrl are sent empty. Returns the answer's text.
    /// </summary>
    private static string CommentForm(Browser browser, string link, string title, string author, string content) =>
        Browser.Text(browser.Post(link, ("__RequestVerificationToken", browser.Token(link)), ("Comment.Title", title),
            ("Comment.Author", author), ("Comment.Email", ""), ("Comment.SourceUrl", ""), ("Comment.Content", content)));

    [Fact]
    public void AboutAndPolicyPagesOpen()
    {
        var about = site.NewBrowser().Get("/Home.About");
        Assert.Equal(HttpStatusCode.OK, about.StatusCode);
        Assert.Contains("<title>关于页面</title>", Browser.Text(about));
        var policy = site.NewBrowser().Get("/Home.Policy");
        Assert.Equal(HttpStatusCode.OK, policy.StatusCode);
        Assert.Contains("使用条款", Browser.Text(policy));
    }

    [Fact]
    public void MainFeedIsRssOfRecentPostsAndAggBugIsAGif()
    {
        string blogId = Blog("pp_feed");
        string id = site.NewPost(blogId, "pp_feed", "Main feed post", "<p>fed</p>");
        var feed = site.NewBrowser().Get("/mainfeed.xml");
        Assert.Equal("application/rss+xml", feed.Content.Headers.ContentType.MediaType);
        // The item is picked by title, because the main feed also holds posts from other tests'
        // blogs.
        var item = XElement.Parse(Browser.Text(feed)).Descendants("item").First(i => (string)i.Element("title") == "Main feed post");
        Assert.Matches($@"^{site.BaseUrl}/pp_feedb/archive/\d{{4}}/\d{{2}}/\d{{2}}/{id}\.html$", (string)item.Element("link"));
        // The description embeds the aggbug url, which carries the post id and the blog id.
        Assert.Contains($"/aggbug?PostId={id}&BlogId={blogId}", (string)item.Element("description"));

        var gif = site.NewBrowser().Get($"/aggbug?PostId={id}&BlogId={blogId}");
        Assert.Equal("image/gif", gif.Content.Headers.ContentType.MediaType);
        // A GIF89a image begins with these six ASCII characters.
        Assert.Equal("GIF89a", System.Text.Encoding.ASCII.GetString(gif.Content.ReadAsByteArrayAsync().Result, 0, 6));
    }

    [Fact]
    public void BlogHomeShowsActivePostsWithPager()
    {
        string blogId = Blog("pp_home");
        // The names are padded to two digits, so "Blog post 01" can't match inside "Blog post 11"
        // the way "Blog post 1" would.
        for (int i = 1; i <= 11; i++)
            site.NewPost(blogId, "pp_home", $"Blog post {i:00}", "text");
        site.NewPost(blogId, "pp_home", "Blog draft", "text", publish: false);

        var home = site.NewBrowser().GetText("/pp_homeb/");
        Assert.Contains("Blog post 11", home);
        Assert.DoesNotContain("Blog post 01", home);
        Assert.DoesNotContain("Blog draft", home);
        // The next page is ?page=1, and its href is written without quotes.
        Assert.Contains("href=/pp_homeb?page=1>", home);
        Assert.Contains("Blog post 01", site.NewBrowser().GetText("/pp_homeb?page=1"));
        // The home page also opens without its trailing slash.
        Assert.Contains("Blog post 11", site.NewBrowser().GetText("/pp_homeb"));
    }

    [Fact]
    public void PostPageShowsTextTagsCommentsAndForm()
    {
        string blogId = Blog("pp_post");
        string tagId = Tag(blogId, "pp_post", "Cooking");
        string id = site.NewPost(blogId, "pp_post", "Soup <recipe>", "<p>Boil <b>water</b></p>", true, "Cooking");
        string link = PostLink("pp_postb", id);

        var page = site.NewBrowser().GetText(link);
        // The title is HTML-escaped, while the post body is shown as the HTML it was stored as.
        Assert.Contains("Soup &lt;recipe&gt;", page);
        Assert.Contains("<p>Boil <b>water</b></p>", page);
        Assert.Matches($@"<a href=""/pp_postb/tags/{tagId}\.\w+"">Cooking</a>", page);
        // The comment form posts back to the post's own link.
        Assert.Contains($"<form method=\"post\" action=\"{link}\">", page);
        Assert.Contains("name=\"__RequestVerificationToken\"", page);
        foreach (var field in new[] { "Title", "Author", "Email", "SourceUrl", "Content" })
            Assert.Contains($"name=\"Comment.{field}\"", page);

        // Swaps the post id in the link for 99999, a post that is not expected to exist.
        string missingLink = Regex.Replace(link, @"\d+\.html$", "99999.html");
        Assert.Equal("/Errors.PostNotFound", Browser.Location(site.NewBrowser().Get(missingLink)));
        var reader = site.NewBrowser();
        // The token comes from the real post page but is posted to the missing one, so the comment
        // is stopped by the missing post.
        var comment = reader.Post(missingLink, ("__RequestVerificationToken", reader.Token(link)), ("Comment.Title", "Lost"),
            ("Comment.Author", "r"), ("Comment.Content", "to nowhere"));
        Assert.Equal("/Errors.PostNotFound", Browser.Location(comment));
    }

    [Fact]
    public void SignedInWritersCommentIsStoredUnderTheUsersName()
    {
        string blogId = Blog("pp_cmt");
        var reader = site.NewUser("pp_cmt_reader");
        string link = PostLink("pp_cmtb", site.NewPost(blogId, "pp_cmt", "Commented", "text"));

        // The Author field says "someone else", but the stored author is the signed-in user's
        // name, and the content is HTML-escaped.
        var answer = CommentForm(reader, link, "Well said", "someone else", "<i>Agreed</i>");
        Assert.Contains("张贴成功", answer);
        var page = site.NewBrowser().GetText(link);
        Assert.Matches(@"<h4>Well said</h4>\s*<p>pp_cmt_reader ", page);
        Assert.Contains("&lt;i&gt;Agreed&lt;/i&gt;", page);
        Assert.DoesNotContain("<i>Agreed</i>", page);
        Assert.DoesNotContain("someone else", page);
    }

    [Fact]
    public void RefusedCommentsAreNotStored()
    {
        string blogId = Blog("pp_refuse");
        var reader = site.NewUser("pp_refuse_reader");
        string link = PostLink("pp_refuseb", site.NewPost(blogId, "pp_refuse", "Guarded", "text"));

        // Three refusals: an empty body fails validation, a title of 129 characters is over the
        // limit, and a signed-out browser is refused.
        Assert.Contains("validation-summary-errors", CommentForm(reader, link, "Empty body", "r", ""));
        Assert.Contains("标题超出长度", CommentForm(reader, link, new string('t', 129), "r", "long title"));
        Assert.Contains("请先登录", CommentForm(site.NewBrowser(), link, "Anonymous", "anon", "hello"));

        var page = site.NewBrowser().GetText(link);
        // None of the refused comments may appear on the page.
        Assert.DoesNotContain("<div class=\"comment\"", page);
        Assert.DoesNotContain("张贴成功", page);
    }

    [Fact]
    public void ArchivesByYearMonthAndDayAndTheMonthList()
    {
        string blogId = Blog("pp_arch");
        string id = site.NewPost(blogId, "pp_arch", "Archived post", "text");
        site.NewPost(blogId, "pp_arch", "Archived draft", "text", publish: false);
        // Year, month and day are taken from the post's own link, so the test does not depend on
        // the server's clock or time zone.
        var date = Regex.Match(PostLink("pp_archb", id), @"archive/(\d{4})/(\d{2})/(\d{2})/").Groups;
        string y = date[1].Value, m = date[2].Value, d = date[3].Value;

        foreach (var url in new[] { $"/pp_archb/archive/{y}.html", $"/pp_archb/archive/{y}/{m}.html", $"/pp_archb/archive/{y}/{m}/{d}.html" })
        {
            var page = site.NewBrowser().GetText(url);
            Assert.Contains(">Archived post</a>", page);
            Assert.DoesNotContain("Archived draft", page);
            // Every archive page is drawn with the Default skin's style sheet.
            Assert.Contains("/content/blogger.skins/Default/style.css", page);
        }
        // The month list entry must count 1, so the draft is not counted.
        var month = Regex.Match(site.NewBrowser().GetText("/pp_archb/"), $@"<a href=""(/pp_archb/archive/{y}/{m}\.\w+)"">{y}-{m}</a> \(1\)");
        Assert.True(month.Success, "no month in the archive list");
        Assert.Contains(">Archived post</a>", site.NewBrowser().GetText(month.Groups[1].Value));
    }

    [Fact]
    public void ArchivePagersLeadToTheNextPageOfTheSameArchive()
    {
        var owner = site.NewUser("pp_pager");
        string blogId = site.NewBlog("pp_pagerb", "pp_pager");
        // A page size of 1 gives each archive a second page.
        site.Settings(owner, "pp_pagerb", ("Blogger.PageSize", "1"));
        site.NewPost(blogId, "pp_pager", "Paged one", "text");
        string id = site.NewPost(blogId, "pp_pager", "Paged two", "text");
        var date = Regex.Match(PostLink("pp_pagerb", id), @"archive/(\d{4})/(\d{2})/(\d{2})/").Groups;
        // The parts are parsed to int, so the urls are written without leading zeros ("05" becomes
        // "5"). The pager must repeat each url exactly as it was given.
        int y = int.Parse(date[1].Value), m = int.Parse(date[2].Value), d = int.Parse(date[3].Value);

        foreach (var url in new[] { $"/pp_pagerb/archive/{y}.html", $"/pp_pagerb/archive/{y}/{m}.html", $"/pp_pagerb/archive/{y}/{m}/{d}.html" })
        {
            var next = Regex.Match(site.NewBrowser().GetText(url), "<a href=([^>]+)>下一页</a>");
            Assert.Equal(url + "?page=1", next.Groups[1].Value);
            // The next page holds the older post.
            Assert.Contains(">Paged one</a>", site.NewBrowser().GetText(next.Groups[1].Value));
        }
    }

    [Fact]
    public void ABlogReadAllTheTimeStillShowsItsNewPosts()
    {
        string blogId = Blog("pp_busy");
        site.NewPost(blogId, "pp_busy", "Busy one", "text");
        Assert.Contains("Busy one", site.NewBrowser().GetText("/pp_busyb/"));
        site.NewPost(blogId, "pp_busy", "Busy two", "text");
        // Read every 2 s, the cached page of posts and list of months expire all the same.
        var until = DateTime.UtcNow.AddSeconds(40);
        string page;
        do
        {
            Thread.Sleep(2000);
            page = site.NewBrowser().GetText("/pp_busyb/");
        }
        while (!page.Contains("Busy two") && DateTime.UtcNow < until);
        Assert.Contains("Busy two", page);
        // The month list must also have moved on, to 2 posts.
        Assert.Matches(@"\d{4}-\d{2}</a> \(2\)", page);
    }

    [Fact]
    public void TagColumnsContactAndScriptPages()
    {
        string blogId = Blog("pp_tag");
        string tagId = Tag(blogId, "pp_tag", "Garden");
        site.NewPost(blogId, "pp_tag", "Tagged post", "text", true, "Garden");
        site.NewPost(blogId, "pp_tag", "Untagged post", "text");

        var tagPage = site.NewBrowser().GetText($"/pp_tagb/tags/{tagId}.html");
        Assert.Contains("<title>标签:Garden-我的博客</title>", tagPage);
        Assert.Contains(">Tagged post</a>", tagPage);
        Assert.DoesNotContain("Untagged post", tagPage);
        var home = site.NewBrowser().GetText("/pp_tagb/");
        var tagLink = Regex.Match(home, $@"<a href=""(/pp_tagb/tags/{tagId}\.\w+)"">Garden</a>");
        Assert.True(tagLink.Success, "no tag in the tag list");
        Assert.Contains(">Tagged post</a>", site.NewBrowser().GetText(tagLink.Groups[1].Value));

        // The General column page opens, though the test never creates that column.
        Assert.Contains("栏目: General", site.NewBrowser().GetText("/pp_tagb/columns/General.html"));
        Assert.Contains("href=\"/pp_tagb/contact.html\"", home);
        Assert.Contains("联系 pp_tag", site.NewBrowser().GetText("/pp_tagb/contact.html"));
        var js = site.NewBrowser().Get("/pp_tagb/js.html");
        Assert.Equal("text/javascript", js.Content.Headers.ContentType.MediaType);
        // The script page carries the blog's id.
        Assert.Contains($"id: \"{blogId}\"", Browser.Text(js));
    }

    [Fact]
    public void BlogFeedsRssRsdAndCss()
    {
        string blogId = Blog("pp_feeds");
        site.NewPost(blogId, "pp_feeds", "Feed item", "<p>x</p>");
        site.NewPost(blogId, "pp_feeds", "Feed draft", "<p>x</p>", publish: false);
        var home = site.NewBrowser().GetText("/pp_feedsb/");
        Assert.Contains("href=\"/pp_feedsb/rss.html\"", home);
        Assert.Contains("href=\"/pp_feedsb/RSD.html\"", home);

        var rss = XElement.Parse(site.NewBrowser().GetText("/pp_feedsb/rss.html"));
        Assert.Equal("2.0", (string)rss.Attribute("version"));
        // The RSS holds only the published post, not the draft.
        Assert.Equal(new[] { "Feed item" }, rss.Descendants("item").Select(i => (string)i.Element("title")));

        XNamespace ns = "http://archipelago.phrasewise.com/rsd";
        var api = XElement.Parse(site.NewBrowser().GetText("/pp_feedsb/RSD.html")).Descendants(ns + "api").Single();
        Assert.Equal("MetaWeblog", (string)api.Attribute("name"));
        // apiLink points at the same endpoint that site.Rpc calls.
        Assert.Equal($"{site.BaseUrl}/MetaWeblogApi?BlogId={blogId}", (string)api.Attribute("apiLink"));

        var css = site.NewBrowser().Get("/pp_feedsb/css.html");
        Assert.Equal("text/css", css.Content.Headers.ContentType.MediaType);
        // The css page returns exactly the text of the Default skin's style.css from the run
        // folder.
        Assert.Equal(File.ReadAllText(Path.Combine(site.RunDir, "site/Content/Blogger.Skins/Default/style.css")), Browser.Text(css));
    }

    [Fact]
    public void ErrorPagesAndTheErrorRoute()
    {
        // Each error action answers OK and shows its own heading.
        foreach (var (action, text) in new[] { ("PostNotFound", "找不到这篇文章"), ("PageNotFound", "找不到这个页面"),
                     ("AccessDennied", "您没有访问这个页面的权限"), ("BloggerNotFound", "找不到这个博客") })
        {
            var page = site.NewBrowser().Get("/Errors." + action);
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Contains($"<h2>{text}</h2>", Browser.Text(page));
        }
        // Touches Admin, so the site is installed before the error route is read, even if this
        // test runs first.
        _ = site.Admin;
        var error = site.NewBrowser().Get("/.error");
        Assert.Equal(HttpStatusCode.OK, error.StatusCode);
        // The error route answers OK with a page that lists recent posts.
        Assert.Contains("Recent posts", Browser.Text(error));
    }
}
