/*
 * xUnit tests of a blog's admin pages under /sub/admin, run against the shared site fixture. Each
 * test makes a new blog owned by a new user named "own_" plus the subfolder. Posts, tags and
 * comments are made through the fixture, mostly over XML-RPC, and the owner's signed-in browser
 * then reads and posts the admin pages. A delete happens only when its form is posted with an
 * anti-forgery token. A GET to the same address just shows the list, and a post without the token
 * fails with a server error. The last test checks that another signed-in user, and an anonymous
 * one, are refused every admin page.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace Selvavex.Tests;

[Collection("site")]
public class BloggerAdminTests(SiteFixture site)
{
    /// <summary>
    /// A new blog at /sub owned by a new user "own_sub"; returns the owner, signed in, and the
    /// blog's id.
    /// </summary>
    private (Browser owner, string blogId) Blog(string sub)
    {
        // NewTag builds the owner name the same way, so the two helpers must keep the "own_"
        // prefix in step.
        var owner = site.NewUser("own_" + sub);
        return (owner, site.NewBlog(sub, "own_" + sub));
    }

    /// <summary>
    /// The tag is made through wp.newCategory as the blog's owner; the Value of the XML-RPC answer
    /// is used as the new tag's id.
    /// </summary>
    private string NewTag(string blogId, string sub, string name) =>
        site.Rpc(blogId, "wp.newCategory", blogId, "own_" + sub, SiteFixture.Password, new Dictionary<string, object> { ["name"] = name }).Value;

    /// <summary>
    /// Presses a Delete button of an admin page: posts its form with the user's anti-forgery token.
    /// </summary>
    private static HttpResponseMessage Delete(Browser user, string action) =>
        user.Post(action, ("__RequestVerificationToken", user.Token("/Members.Register")));

    [Fact]
    public void PostsListsAllPostsWithPagerDeletesAndFiltersByTag()
    {
        var (owner, blogId) = Blog("baposts");
        string tagId = NewTag(blogId, "baposts", "picked");
        site.NewPost(blogId, "own_baposts", "Tagged post", "text", true, "picked");
        string draft = site.NewPost(blogId, "own_baposts", "Draft post", "text", publish: false);
        // The posts are made oldest first: the tagged post, the draft, then nine fillers, eleven
        // in all.
        for (int i = 1; i <= 9; i++)
            site.NewPost(blogId, "own_baposts", $"Filler {i}", "text");

        // Newest first, the draft is tenth and the tagged post eleventh. The first admin page
        // shows the draft but not the tagged post, so it holds ten posts. The next page is
        // ?page=1, so the pager counts from zero.
        var page = owner.GetText("/baposts/admin");
        Assert.Contains("Draft post", page);
        Assert.Contains($"href=\"/baposts/admin/editpost?Id={draft}\"", page);
        Assert.Contains($"<form method=\"post\" action=\"/baposts/admin/posts?Id={draft}\">", page);
        Assert.DoesNotContain("Tagged post", page);
        Assert.Contains("href=/baposts/admin/posts?page=1>", page);
        Assert.Contains("Tagged post", owner.GetText("/baposts/admin/posts?page=1"));

        // Filtering by TagId lists only the posts carrying that tag.
        var byTag = owner.GetText($"/baposts/admin/posts?TagId={tagId}");
        Assert.Contains("Tagged post", byTag);
        Assert.DoesNotContain("Filler", byTag);

        // A link (from another site, say) deletes nothing; the form without its token neither.
        Assert.Contains("Draft post", owner.GetText($"/baposts/admin/posts?Id={draft}"));
        // Without the token the anti-forgery check throws, which shows as status 500.
        Assert.Equal(HttpStatusCode.InternalServerError, owner.Post($"/baposts/admin/posts?Id={draft}").StatusCode);
        // With the token the post is deleted, and the page in the response already leaves it out.
        Assert.DoesNotContain("Draft post", Browser.Text(Delete(owner, $"/baposts/admin/posts?Id={draft}")));
        Assert.DoesNotContain("Draft post", owner.GetText("/baposts/admin/posts"));
    }

    [Fact]
    public void EditPostStoresNewAndChangedPostsAndRefusesBadInput()
    {
        var (owner, blogId) = Blog("baedit");
        string tagId = NewTag(blogId, "baedit", "edittag");
        // Without an Id the form is for a new post, and each tag of the blog shows as a check box
        // named after the tag.
        var form = owner.GetText("/baedit/admin/editpost");
        Assert.Contains("name=\"Post.Title\"", form);
        Assert.Contains("name=\"edittag\"", form);
        string token = owner.Token("/baedit/admin/editpost");
        // A form posted from elsewhere, without the token, stores nothing.
        Assert.Equal(HttpStatusCode.InternalServerError, owner.Post("/baedit/admin/editpost", ("Post.Id", ""),
            ("Post.Title", "Forged post"), ("Post.Content", "x"), ("Post.IsActive", "true")).StatusCode);

        // A checked box is sent as "true" followed by "false", the way an MVC check box posts
        // along with its hidden field. The same pattern marks the post as active.
        var created = owner.Post("/baedit/admin/editpost", ("__RequestVerificationToken", token), ("Post.Id", ""), ("Post.Title", "Made in admin"),
            ("Post.Content", "admin text"), ("edittag", "true"), ("edittag", "false"), ("Post.IsActive", "true"), ("Post.IsActive", "false"));
        Assert.Equal(HttpStatusCode.Found, created.StatusCode);
        // The new post's id is read from the Id query value of the redirect address, in either
        // case.
        string id = Regex.Match(Browser.Location(created), @"[?&]Id=(\d+)", RegexOptions.IgnoreCase).Groups[1].Value;
        Assert.Contains("Made in admin", owner.GetText($"/baedit/admin/posts?TagId={tagId}"));
        Assert.Contains("value=\"Made in admin\"", owner.GetText($"/baedit/admin/editpost?Id={id}"));

        // Posting a single "false" clears the tag box, so the changed post drops out of the tag's
        // list below.
        var updated = owner.Post($"/baedit/admin/editpost?Id={id}", ("__RequestVerificationToken", token), ("Post.Id", id), ("Post.Title", "Changed in admin"),
            ("Post.Content", "changed text"), ("edittag", "false"), ("Post.IsActive", "false"));
        Assert.Equal(HttpStatusCode.Found, updated.StatusCode);
        Assert.DoesNotContain("Changed in admin", owner.GetText($"/baedit/admin/posts?TagId={tagId}"));
        Assert.Contains("value=\"Changed in admin\"", owner.GetText($"/baedit/admin/editpost?Id={id}"));

        // Three refused inputs, each with its own message: an empty title, empty content, and a
        // 129-character title, which is past the title limit.
        foreach (var (title, text, error) in new[] { ("", "text", "标题不能为空"), ("Title", "", "内容不能为空"), (new string('x', 129), "text", "标题超出长度") })
        {
            var refused = owner.Post("/baedit/admin/editpost", ("__RequestVerificationToken", token), ("Post.Id", ""), ("Post.Title", title), ("Post.Content", text), ("edittag", "false"));
            // A refused post is not redirected: the form comes back with 200, showing the error.
            Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
            Assert.Contains(error, Browser.Text(refused));
            Assert.Contains("name=\"Post.Title\"", Browser.Text(refused));
        }
        // Only the post made and then changed above exists, so none of the refused posts was
        // stored.
        Assert.Contains("<h3>Posts (1)</h3>", owner.GetText("/baedit/admin/posts"));

        // The redirect after storing leads to the post's page.
        Assert.Contains("admin text", owner.GetText(Browser.Location(owner.Post("/baedit/admin/editpost", ("__RequestVerificationToken", token), ("Post.Id", ""),
            ("Post.Title", "Shown post"), ("Post.Content", "admin text"), ("edittag", "false"), ("Post.IsActive", "true")))));
    }

    [Fact]
    public void CommentsListsTheBlogsCommentsAndDeletesOne()
    {
        var (owner, blogId) = Blog("bacomments");
        string postId = site.NewPost(blogId, "own_bacomments", "Commented post", "text");
        // The fixture's Comment helper is used here with the owner as the comment's author.
        var saved = SiteFixture.Comment(owner, blogId, postId, "First comment", "comment text", "own_bacomments");
        Assert.Contains("\"Successful\":true", Browser.Text(saved));

        var page = owner.GetText("/bacomments/admin/comments");
        Assert.Contains("First comment", page);
        // The delete form's action, which carries the comment id, is taken from the page.
        var delete = Regex.Match(page, "<form method=\"post\" action=\"(/bacomments/admin/comments\\?Id=\\d+)\">");
        Assert.True(delete.Success);
        // A GET to that action deletes nothing; only the posted form with the token does.
        Assert.Contains("First comment", owner.GetText(delete.Groups[1].Value));
        Assert.DoesNotContain("First comment", Browser.Text(Delete(owner, delete.Groups[1].Value)));
    }

    [Fact]
    public void SettingsAreStoredAndShowOnThePublicPages()
    {
        var (owner, blogId) = Blog("basettings");
        site.NewPost(blogId, "own_basettings", "Older post", "text");
        site.NewPost(blogId, "own_basettings", "Newer post", "text");
        // Check boxes are again sent as true/false pairs. Page size 1 means the public home page
        // shows only one post.
        var saved = owner.Post("/basettings/admin/settings", ("__RequestVerificationToken", owner.Token("/basettings/admin/settings")),
            ("Blogger.Title", "Renamed blog"), ("Blogger.SubTitle", "A subtitle"), ("Blogger.News", "Some news"),
            ("Blogger.PageSize", "1"), ("Blogger.TimeZoneId", "0"), ("SkinName", "Default"),
            ("Blogger.IsActive", "true"), ("Blogger.IsActive", "false"), ("Blogger.CommentsEnabled", "true"), ("Blogger.CommentsEnabled", "false"),
            ("Blogger.AnonymousCommentsEnabled", "true"), ("Blogger.AnonymousCommentsEnabled", "false"), ("Blogger.CustomCssText", "body { }"));
        // Saving settings answers 200 with the page itself, not with a redirect.
        Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
        var form = owner.GetText("/basettings/admin/settings");
        Assert.Contains("value=\"Renamed blog\"", form);
        Assert.Matches("name=\"Blogger.PageSize\"[^>]*value=\"1\"", form);
        // In the rendered form the checked attribute comes before the name, so the pattern matches
        // in that order.
        Assert.Matches("checked=\"checked\"[^>]*name=\"Blogger.AnonymousCommentsEnabled\"", form);

        var reader = site.NewBrowser();
        var home = reader.GetText("/basettings");
        Assert.Contains("Renamed blog", home);
        Assert.Contains("Newer post", home);
        // With a page size of 1, only the newest post is on the first page.
        Assert.DoesNotContain("Older post", home);

        string postUrl = Regex.Match(owner.GetText("/basettings/admin/posts"), "href=\"(/basettings/archive/[^\"]+)\">Newer post<").Groups[1].Value;
        // An anonymous reader can post to the post page because anonymous comments were just
        // turned on. The reader's own browser supplies the token.
        reader.Post(postUrl, ("__RequestVerificationToken", reader.Token(postUrl)), ("Comment.Title", "Anonymous title"),
            ("Comment.Author", "Reader"), ("Comment.Content", "reader <em>said</em> hello"));
        var post = reader.GetText(postUrl);
        Assert.Contains("Anonymous title", post);
        Assert.Contains("said", post);
        // The em tags are encoded or stripped, but the words stay.
        Assert.DoesNotContain("<em>said</em>", post);
        Assert.Contains("Anonymous title", owner.GetText("/basettings/admin/comments"));
    }

    [Fact]
    public void TagsListsTheTagsAndDeletesOneThroughItsLink()
    {
        var (owner, blogId) = Blog("batags");
        NewTag(blogId, "batags", "keeptag");
        string drop = NewTag(blogId, "batags", "droptag");
        var page = owner.GetText("/batags/admin/tags");
        Assert.Contains("droptag", page);
        // The tag's delete form uses a lowercase id in its query, unlike the posts page.
        Assert.Contains($"<form method=\"post\" action=\"/batags/admin/tags?id={drop}\">", page);

        // A GET to the delete address keeps the tag.
        Assert.Contains("droptag", owner.GetText($"/batags/admin/tags?id={drop}"));
        var after = Browser.Text(Delete(owner, $"/batags/admin/tags?id={drop}"));
        Assert.Contains("keeptag", after);
        Assert.DoesNotContain("droptag", after);
    }

    [Fact]
    public void ColumnsStatsUsersLinksAndAboutUsShowTheBlog()
    {
        var (owner, blogId) = Blog("baother");
        site.NewPost(blogId, "own_baother", "Counted post", "text");
        Assert.Contains("<h3>Columns</h3>", owner.GetText("/baother/admin/columns"));
        // The stats page shows the count in an element with id PostCount; the one post gives 1.
        Assert.Contains("id=\"PostCount\">1<", owner.GetText("/baother/admin/stats"));
        Assert.Contains("<li>own_baother</li>", owner.GetText("/baother/admin/users"));
        Assert.Contains("<h3>Links</h3>", owner.GetText("/baother/admin/Links"));
        // The about page gives the blog's MetaWeblog API address with its BlogId.
        Assert.Contains($"MetaWeblogApi?BlogId={blogId}", owner.GetText("/baother/admin/AboutUs"));
    }

    [Fact]
    public void OtherUsersAreRefused()
    {
        var (owner, blogId) = Blog("barefuse");
        string postId = site.NewPost(blogId, "own_barefuse", "Guarded post", "text");
        var other = site.NewUser("other_barefuse");
        // The empty action is the admin home. Every admin page answers a non-owner with status 500
        // and the error page, not with a redirect.
        foreach (var action in new[] { "", "posts", "editpost", "comments", "settings", "tags", "columns", "stats", "users", "Links", "AboutUs" })
        {
            var refused = other.Get("/barefuse/admin/" + action);
            Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
            Assert.Contains("Sorry, an error occurred", Browser.Text(refused));
        }
        // These posts carry a valid token for the other user, so only the ownership check can stop
        // them. Their answers are not checked; the owner's post list below shows that nothing
        // changed.
        Delete(other, $"/barefuse/admin/posts?Id={postId}");
        other.Post("/barefuse/admin/settings", ("__RequestVerificationToken", other.Token("/Members.Register")),
            ("Blogger.Title", "Hijacked"), ("Blogger.PageSize", "10"), ("SkinName", "Default"));
        other.Post("/barefuse/admin/editpost", ("__RequestVerificationToken", other.Token("/Members.Register")),
            ("Post.Id", postId), ("Post.Title", "Hijacked post"), ("Post.Content", "x"));
        var posts = owner.GetText("/barefuse/admin/posts");
        Assert.Contains("Guarded post", posts);
        Assert.DoesNotContain("Hijacked", posts);

        // An anonymous visitor is sent to the login page instead of the error page.
        Assert.StartsWith("/Members.Login?ReturnUrl=", Browser.Location(site.NewBrowser().Get("/barefuse/admin/posts")));
    }
}
