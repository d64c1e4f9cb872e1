/*
 * xUnit tests that drive the running site over HTTP and check the JSON api.* actions, the
 * AjaxHelper comment action, the My pages and the WllHandler sign-in handler. The "site"
 * collection shares one SiteFixture, so data made by one test stays in the site for the rest. Each
 * test therefore uses its own prefixed user and blog names to stay apart from the others. Browsers
 * come from the fixture, either signed in as a new user or anonymous. The helpers turn response
 * bodies into JSON elements. ActiveBlogWithPost builds a blog with one post and reads the post's
 * address back through the MetaWeblog XML-RPC API.
 */
using System.Net;
using System.Text.Json;

namespace Selvavex.Tests;

[Collection("site")]
public class ApiTests(SiteFixture site)
{
    /// <summary>
    /// Parses the whole body as one JSON document, so a test fails with a parse error if an action
    /// answers with HTML or plain text instead of JSON.
    /// </summary>
    private static JsonElement Json(HttpResponseMessage response) => JsonDocument.Parse(Browser.Text(response)).RootElement;

    /// <summary>
    /// Validation failures come back as a Messages array of strings. As the login test shows, a
    /// field error reads "field#text" and a form-wide error is the bare text.
    /// </summary>
    private static string[] Messages(HttpResponseMessage response) =>
        Json(response).GetProperty("Messages").EnumerateArray().Select(m => m.GetString()).ToArray();

    /// <summary>
    /// Only a signed-in user gets 200 from the change-password page. Any other answer, such as a
    /// redirect (which Browser does not follow), counts as signed out.
    /// </summary>
    private static bool SignedIn(Browser browser) => browser.Get("/Members.ChangePassword").StatusCode == HttpStatusCode.OK;

    /// <summary>
    /// An active blog with one post; returns the blog id, the post id and the post's path.
    /// </summary>
    private (string, string, string) ActiveBlogWithPost(string owner, params (string, string)[] settings)
    {
        // NewUser returns a browser already signed in as the new user; the blog's subfolder is the
        // owner name plus "b".
        var browser = site.NewUser(owner);
        string blogId = site.NewBlog(owner + "b", owner);
        // This Settings call is what sets these blogs apart from the idle ones that later tests
        // make without it. Those idle blogs are left out of the Bloggers list and refused by
        // AjaxHelper.SaveComment.
        site.Settings(browser, owner + "b", settings);
        string postId = site.NewPost(blogId, owner, owner + " post", "text");
        // The post's permalink is read through metaWeblog.getPost using the owner's credentials.
        string link = XmlRpc.Member(site.Rpc(blogId, "metaWeblog.getPost", postId, owner, SiteFixture.Password), "permalink");
        // Only the path is kept, so later requests go to the fixture's own base address whatever
        // host the permalink names.
        return (blogId, postId, new Uri(link).AbsolutePath);
    }

    [Fact]
    public void ApiNamesTheEngineAndItsVersion()
    {
        var response = site.NewBrowser().Get("/api.API");
        Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
        var api = Json(response);
        Assert.Equal("Selvavex.MVC.API", api.GetProperty("Name").GetString());
        Assert.Equal("Selvavex.MVC引擎 1.0.0.0", api.GetProperty("Version").GetString());
        // The controller part of the address is matched without regard to case, so /API.API
        // reaches the same action.
        Assert.Equal("Selvavex.MVC.API", Json(site.NewBrowser().Get("/API.API")).GetProperty("Name").GetString());
    }

    [Fact]
    public void LoginSignsInAndLogoutSignsOut()
    {
        site.NewUser("api_login");
        var browser = site.NewBrowser();
        // The token is fetched with the same browser because the anti-forgery check pairs the form
        // token with the cookie that this browser holds.
        var login = browser.Post("/api.Login", ("__RequestVerificationToken", browser.Token("/Members.Login")),
            ("username", "api_login"), ("password", SiteFixture.Password), ("rememberMe", "false"));
        Assert.True(Json(login).GetProperty("Successful").GetBoolean());
        Assert.True(SignedIn(browser));
        // Logout is a plain GET and answers with JSON, unlike the form actions.
        Assert.True(Json(browser.Get("/api.Logout")).GetProperty("Successful").GetBoolean());
        Assert.False(SignedIn(browser));
    }

    [Fact]
    public void LoginListsWhatIsWrong()
    {
        site.NewUser("api_wrong");
        var browser = site.NewBrowser();
        string token = browser.Token("/Members.Login");
        // One token serves both attempts; a failed login does not spend it.
        HttpResponseMessage Login(string name, string password) => browser.Post("/api.Login",
            ("__RequestVerificationToken", token), ("username", name), ("password", password), ("rememberMe", "false"));

        // With both fields empty there is one entry per field, username first, each prefixed with
        // its field name. A wrong password gives a single message with no field prefix.
        Assert.Equal(new[] { "username#用户名不能为空", "password#密码不能为空" }, Messages(Login("", "")));
        Assert.Equal(new[] { "用户名与密码不匹配" }, Messages(Login("api_wrong", "not-the-password")));
        Assert.False(SignedIn(browser));
    }

    [Fact]
    public void UpdatedStatusAndBloggersShowRecentPostsAndActiveBlogs()
    {
        var (_, _, path) = ActiveBlogWithPost("api_active");
        site.NewUser("api_idle");
        site.NewPost(site.NewBlog("api_idleb", "api_idle"), "api_idle", "idle post", "text");

        // Each status entry is an HTML anchor string, the post's path and title followed by "- by
        // [owner]".
        var status = Json(site.NewBrowser().Get("/api.UpdatedStatus")).EnumerateArray().Select(e => e.GetString()).ToList();
        Assert.Contains($"<a href=\"{path}\">api_active post</a>- by [api_active]", status);
        var blogs = Json(site.NewBrowser().Get("/api.Bloggers")).EnumerateArray().Select(b => b.GetProperty("SubFolder").GetString()).ToList();
        Assert.Contains("api_activeb", blogs);
        // The idle blog has a post too, so it is left out of the list because it is inactive, not
        // because it is empty.
        Assert.DoesNotContain("api_idleb", blogs);
    }

    [Fact]
    public void SaveCommentStoresTheComment()
    {
        var (blogId, postId, path) = ActiveBlogWithPost("api_comment");
        var reader = site.NewUser("api_reader");
        var saved = SiteFixture.Comment(reader, blogId, postId, "Api title", "Api <b>comment</b> body");
        Assert.True(Json(saved).GetProperty("Successful").GetBoolean());
        var page = site.NewBrowser().GetText(path);
        // Markup in a comment body is HTML-encoded on the post page, not rendered.
        Assert.Contains("Api &lt;b&gt;comment&lt;/b&gt; body", page);
        Assert.Contains("api_reader", page);
    }

    [Fact]
    public void SaveCommentRefusesAnEmptyField()
    {
        var (blogId, postId, path) = ActiveBlogWithPost("api_empty");
        var reader = site.NewUser("api_empty_reader");
        var refused = SiteFixture.Comment(reader, blogId, postId, "", "Never stored");
        // The error key names the model field, Comment_Title, rather than the form name.
        Assert.Equal(new[] { "Comment_Title#标题不能为空" }, Messages(refused));
        Assert.DoesNotContain("Never stored", site.NewBrowser().GetText(path));
    }

    [Fact]
    public void AnalysisSearchEngineReadsAResultPageAddress()
    {
        // The q value of a Google results address is split on "+", so "mvc+blog" gives the
        // keywords mvc and blog. The returned Url is a search.live.net JSON query.
        var google = Json(site.NewBrowser().Get("/api.AnalysisSearchEngine?referrerUrl=" +
            Uri.EscapeDataString("http://www.google.com/search?q=mvc+blog")));
        Assert.Equal("Google", google.GetProperty("EngineName").GetString());
        Assert.Equal(new[] { "mvc", "blog" }, google.GetProperty("KeyWords").EnumerateArray().Select(k => k.GetString()));
        Assert.StartsWith("http://api.search.live.net/json.aspx?", google.GetProperty("Url").GetString());

        // A referrer that is not a known search engine gives an empty EngineName and
        // IfSearchEngine false, not an error.
        var other = Json(site.NewBrowser().Get("/api.AnalysisSearchEngine?referrerUrl=" + Uri.EscapeDataString("http://example.org/page?q=x")));
        Assert.Equal("", other.GetProperty("EngineName").GetString());
        Assert.False(other.GetProperty("IfSearchEngine").GetBoolean());
    }

    [Fact]
    public void AjaxSaveCommentStoresTheCommentOfAnActiveBlog()
    {
        var (_, postId, path) = ActiveBlogWithPost("ajax_owner");
        // The path has the form "/sub/archive/year/month/day/...". Splitting on "/" yields an
        // empty first part, so parts[3], parts[4] and parts[5] hold the year, month and day.
        var parts = path.Split('/');
        var reader = site.NewUser("ajax_reader");
        (string, string)[] Form(string subFolder, string title = "Ajax title", string id = null) => new[] {
            ("__RequestVerificationToken", reader.Token("/Members.Register")), ("Subfolder", subFolder),
            ("year", parts[3]), ("month", parts[4]), ("day", parts[5]), ("id", id ?? postId),
            ("Comment.Title", title), ("Comment.Author", "x"), ("Comment.Email", "x@site.test"),
            ("Comment.SourceUrl", ""), ("Comment.Content", "Ajax <b>comment</b> body") };

        // The action answers with the bare text "true" or "false", not JSON. An empty title gives
        // "false" with no reason.
        Assert.Equal("true", Browser.Text(reader.Post("/AjaxHelper.SaveComment", Form("ajax_ownerb"))));
        Assert.Contains("Ajax &lt;b&gt;comment&lt;/b&gt; body", site.NewBrowser().GetText(path));
        Assert.Equal("false", Browser.Text(reader.Post("/AjaxHelper.SaveComment", Form("ajax_ownerb", ""))));
        // An unknown post id redirects to an error page instead of answering "false".
        Assert.Equal("/Errors.PostNotFound", Browser.Location(reader.Post("/AjaxHelper.SaveComment", Form("ajax_ownerb", id: "99999"))));

        site.NewUser("ajax_idle");
        site.NewBlog("ajax_idleb", "ajax_idle");
        // A blog that exists but never had its settings saved is treated like a subfolder with no
        // blog.
        Assert.Equal("/Errors.BloggerNotFound", Browser.Location(reader.Post("/AjaxHelper.SaveComment", Form("ajax_idleb"))));
        Assert.Equal("/Errors.BloggerNotFound", Browser.Location(reader.Post("/AjaxHelper.SaveComment", Form("no_such_blog"))));
    }

    [Fact]
    public void MyPagesShowTheSignedInUser()
    {
        var browser = site.NewUser("my_pages");
        Assert.Contains("my_pages@site.test", browser.GetText("/My.Home"));
        var profile = browser.GetText("/My.Profile");
        Assert.Contains("my_pages", profile);
        Assert.Contains("my_pages@site.test", profile);
        // An anonymous visitor is sent to the login page with a ReturnUrl.
        Assert.StartsWith("/Members.Login?ReturnUrl=", Browser.Location(site.NewBrowser().Get("/My.Home")));
    }

    [Fact]
    public void WindowsLiveIdLinksAndSignsInTheUser()
    {
        // A fresh GUID as the stoken keeps this Live ID unknown to the site before the test
        // starts.
        string liveId = Guid.NewGuid().ToString();
        var browser = site.NewUser("live_user");
        // A login while already signed in links the Live ID to the current account and lands on
        // the profile's fourth tab.
        Assert.Equal("/My.Profile#tabs-4", Browser.Location(browser.Post("/WllHandler?action=login", ("stoken", liveId))));

        browser.Get("/Members.Logout");
        Assert.False(SignedIn(browser));
        // Once linked, the same stoken signs the account in from a signed-out browser.
        Assert.Equal("/My.Home", Browser.Location(browser.Post("/WllHandler?action=login", ("stoken", liveId))));
        Assert.Contains("live_user@site.test", browser.GetText("/My.Home"));

        var stranger = site.NewBrowser();
        // A Live ID that is linked to no account is sent to registration.
        Assert.Equal("/Members.Register", Browser.Location(stranger.Post("/WllHandler?action=login", ("stoken", Guid.NewGuid().ToString()))));

        var logout = browser.Get("/WllHandler?action=logout");
        Assert.Equal("/", Browser.Location(logout));
        // Logout expires the webauthtoken cookie by sending it back with an expires attribute.
        Assert.Contains(logout.Headers.GetValues("Set-Cookie"), c => c.StartsWith("webauthtoken=") && c.Contains("expires="));
        var clear = browser.Get("/WllHandler?action=clearcookie");
        // clearcookie answers with a GIF image rather than a redirect.
        Assert.Equal("image/gif", clear.Content.Headers.ContentType.MediaType);
        Assert.Equal("/Members.Login", Browser.Location(browser.Get("/WllHandler?action=delauth")));
    }
}
