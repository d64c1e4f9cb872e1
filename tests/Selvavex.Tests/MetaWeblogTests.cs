/*
 * Drives a blog's XML-RPC endpoint through site.Rpc, with each test on its own user and blog.
 * Structs and arrays are read with XmlRpc.Member and XmlRpc.Items, and single values through
 * .Value. A refusal shows up there as "", "0" or "-1", or as an empty array, not as a fault. The
 * main test follows one post through creating, reading, editing, listing, cached pages and
 * deleting, and each step relies on the one before it.
 */
using System.Xml.Linq;

namespace Selvavex.Tests;

[Collection("site")]
public class MetaWeblogTests(SiteFixture site)
{
    /// <summary>
    /// Every user the fixture registers has this password.
    /// </summary>
    private const string Pw = SiteFixture.Password;

    /// <summary>
    /// Builds the struct the metaWeblog post calls take. With no tags given, categories is an empty
    /// array.
    /// </summary>
    private static Dictionary<string, object> PostStruct(string title, string text, params string[] tags) =>
        new() { ["title"] = title, ["description"] = text, ["categories"] = tags };

    /// <summary>
    /// Returns the blog id together with the user name, which is also the blog's owner.
    /// </summary>
    private (string, string) Blog(string name)
    {
        site.NewUser(name);
        return (site.NewBlog(name + "b", name), name);
    }

    [Fact]
    public void GetUsersBlogsGivesTheBlogOfTheEndpoint()
    {
        var (blogId, user) = Blog("mw_blogs");
        var blog = Assert.Single(XmlRpc.Items(site.Rpc(blogId, "blogger.getUsersBlogs", "key", user, Pw)));
        Assert.Equal(blogId, XmlRpc.Member(blog, "blogid"));
        // The name checked is the one a blog carries when no settings have been stored for it.
        Assert.Equal("我的博客", XmlRpc.Member(blog, "blogName"));
        // The url is the base url plus the blog's sub-folder, with no trailing slash.
        Assert.Equal($"{site.BaseUrl}/mw_blogsb", XmlRpc.Member(blog, "url"));
    }

    [Fact]
    public void NewCategoryIsListedByGetCategories()
    {
        var (blogId, user) = Blog("mw_tags");
        string tagId = site.Rpc(blogId, "wp.newCategory", blogId, user, Pw, new Dictionary<string, object> { ["name"] = "Travel" }).Value;
        // The new category's id comes back as text and must parse as a positive number.
        Assert.True(int.Parse(tagId) > 0);
        var tags = XmlRpc.Items(site.Rpc(blogId, "metaWeblog.getCategories", blogId, user, Pw));
        Assert.Equal("Travel", XmlRpc.Member(Assert.Single(tags), "description"));
        // The htmlUrl's extension is not fixed, so only the part up to the dot is checked.
        Assert.StartsWith($"{site.BaseUrl}/mw_tagsb/tags/{tagId}.", XmlRpc.Member(tags[0], "htmlUrl"));
    }

    [Fact]
    public void PostsAreCreatedReadEditedListedAndDeleted()
    {
        var (blogId, user) = Blog("mw_posts");
        site.Rpc(blogId, "wp.newCategory", blogId, user, Pw, new Dictionary<string, object> { ["name"] = "One" });
        site.Rpc(blogId, "wp.newCategory", blogId, user, Pw, new Dictionary<string, object> { ["name"] = "Two" });
        // The draft is created with publish set to false, and it still shows in getRecentPosts
        // below.
        string draft = site.Rpc(blogId, "metaWeblog.newPost", blogId, user, Pw, PostStruct("Draft", "not yet"), false).Value;
        string id = site.Rpc(blogId, "metaWeblog.newPost", blogId, user, Pw, PostStruct("First", "<p>Hello</p>", "One"), true).Value;

        var post = site.Rpc(blogId, "metaWeblog.getPost", id, user, Pw);
        Assert.Equal("First", XmlRpc.Member(post, "title"));
        Assert.Equal("<p>Hello</p>", XmlRpc.Member(post, "description"));
        string permalink = XmlRpc.Member(post, "permalink");
        Assert.Matches($@"^{site.BaseUrl}/mw_postsb/archive/\d{{4}}/\d{{2}}/\d{{2}}/{id}\.html$", permalink);
        // editPost answers "1" on success. This edit also swaps the tag "One" for "Two".
        Assert.Equal("1", site.Rpc(blogId, "metaWeblog.editPost", id, user, Pw, PostStruct("First, edited", "<p>Changed</p>", "Two"), true).Value);

        post = site.Rpc(blogId, "metaWeblog.getPost", id, user, Pw);
        Assert.Equal("First, edited", XmlRpc.Member(post, "title"));
        Assert.Equal("<p>Changed</p>", XmlRpc.Member(post, "description"));
        // The post's own tag line on its page.
        var tagLine = System.Text.RegularExpressions.Regex.Match(site.NewBrowser().GetText(new Uri(permalink).AbsolutePath),
            "<p>标签:(.*?)</p>", System.Text.RegularExpressions.RegexOptions.Singleline).Groups[1].Value;
        // The tag line must hold only the new tag, so the edit replaced the post's tags and did
        // not add to them.
        Assert.Contains(">Two</a>", tagLine);
        Assert.DoesNotContain(">One</a>", tagLine);

        var recent = XmlRpc.Items(site.Rpc(blogId, "metaWeblog.getRecentPosts", blogId, user, Pw, 10));
        // The published post was created after the draft, and the list expects that order: id
        // first, then draft.
        Assert.Equal(new[] { id, draft }, recent.Select(p => XmlRpc.Member(p, "postid")));

        // The blog's pages, read (and so cached) before a change, show the change at once.
        Assert.Contains("First, edited", site.NewBrowser().GetText("/mw_postsb/"));
        // This edit comes after the home page was read above, so the next reads show whether that
        // page was refreshed.
        site.Rpc(blogId, "metaWeblog.editPost", id, user, Pw, PostStruct("First, again", "<p>Again</p>", "Two"), true);
        Assert.Contains("First, again", site.NewBrowser().GetText("/mw_postsb/"));
        Assert.Contains("<p>Again</p>", site.NewBrowser().GetText(new Uri(permalink).AbsolutePath));

        // Deleting answers "1". After it the permalink redirects to PostNotFound, and only the
        // draft is listed.
        Assert.Equal("1", site.Rpc(blogId, "blogger.deletePost", "key", id, user, Pw, true).Value);
        Assert.DoesNotContain("First, again", site.NewBrowser().GetText("/mw_postsb/"));
        Assert.Equal("/Errors.PostNotFound", Browser.Location(site.NewBrowser().Get(new Uri(permalink).AbsolutePath)));
        recent = XmlRpc.Items(site.Rpc(blogId, "metaWeblog.getRecentPosts", blogId, user, Pw, 10));
        Assert.Equal(new[] { draft }, recent.Select(p => XmlRpc.Member(p, "postid")));
    }

    [Fact]
    public void PostsWithAnUnknownCategoryOrNoneAreStored()
    {
        var (blogId, user) = Blog("mw_nocat");
        site.Rpc(blogId, "wp.newCategory", blogId, user, Pw, new Dictionary<string, object> { ["name"] = "Known" });
        // "Unknown" was never created, so only "Known" is attached, and the post is still stored.
        string id = site.Rpc(blogId, "metaWeblog.newPost", blogId, user, Pw, PostStruct("Tagged once", "x", "Known", "Unknown"), true).Value;
        // This struct has no categories member at all, and the post is still created.
        string bare = site.Rpc(blogId, "metaWeblog.newPost", blogId, user, Pw, new Dictionary<string, object> { ["title"] = "No tags", ["description"] = "x" }, true).Value;
        // An edit whose only tag is unknown still answers "1".
        Assert.Equal("1", site.Rpc(blogId, "metaWeblog.editPost", bare, user, Pw, PostStruct("No tags, edited", "x", "Unknown"), true).Value);

        var page = site.NewBrowser().GetText(new Uri(XmlRpc.Member(site.Rpc(blogId, "metaWeblog.getPost", id, user, Pw), "permalink")).AbsolutePath);
        Assert.Contains(">Known</a>", page);
        Assert.DoesNotContain("Unknown", page);
        Assert.Equal("No tags, edited", XmlRpc.Member(site.Rpc(blogId, "metaWeblog.getPost", bare, user, Pw), "title"));
    }

    [Fact]
    public void NewMediaObjectStoresTheFileInTheBlogsFolder()
    {
        var (blogId, user) = Blog("mw_media");
        // Includes a byte above 127, so the file must come back byte for byte through the base64
        // round trip.
        byte[] bytes = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3, 250 };
        var file = new Dictionary<string, object> { ["name"] = "pic.png", ["type"] = "image/png", ["bits"] = bytes };
        string url = XmlRpc.Member(site.Rpc(blogId, "metaWeblog.newMediaObject", blogId, user, Pw, file), "url");
        // The file is stored under /uploads/{blogId}/ with the name it was sent under.
        Assert.Equal($"{site.BaseUrl}/uploads/{blogId}/pic.png", url);
        Assert.Equal(bytes, site.NewBrowser().Get(new Uri(url).PathAndQuery).Content.ReadAsByteArrayAsync().Result);

        // A name that climbs out of the blog's folder must be answered with a fault and must write
        // nothing outside that folder.
        file["name"] = "../escape.png";
        // XmlRpc.Response is used here, so the whole response can be checked for its fault
        // element.
        var refused = XmlRpc.Response(site.NewBrowser(), $"/MetaWeblogApi?BlogId={blogId}", "metaWeblog.newMediaObject", blogId, user, Pw, file);
        Assert.NotNull(refused.Element("fault"));
        // The file that must not exist is the one the name would reach at the root of the uploads
        // folder.
        Assert.False(File.Exists(Path.Combine(site.RunDir, "site", "uploads", "escape.png")));
    }

    [Fact]
    public void GetAuthorsListsTheBlogsAdministrators()
    {
        var (blogId, user) = Blog("mw_authors");
        var author = Assert.Single(XmlRpc.Items(site.Rpc(blogId, "wp.getAuthors", blogId, user, Pw)));
        Assert.Equal(user, XmlRpc.Member(author, "user_login"));
        Assert.Equal(user + "@site.test", XmlRpc.Member(author, "user_email"));
    }

    [Fact]
    public void WrongPasswordOrOtherUserGetsNothingDone()
    {
        var (blogId, user) = Blog("mw_guard");
        site.NewUser("mw_stranger");
        string id = site.NewPost(blogId, user, "Kept", "text");
        // Fewer wrong passwords than lock the owner out.
        Assert.Empty(XmlRpc.Items(site.Rpc(blogId, "blogger.getUsersBlogs", "key", user, "wrong-pw")));
        // A wrong password leaves newPost with an empty id and makes deletePost answer "0".
        Assert.Equal("", site.Rpc(blogId, "metaWeblog.newPost", blogId, user, "wrong-pw", PostStruct("Intruder", "x"), true).Value);
        Assert.Equal("0", site.Rpc(blogId, "blogger.deletePost", "key", id, user, "wrong-pw", true).Value);
        // A signed-up user who is neither author nor administrator of the blog.
        Assert.Empty(XmlRpc.Items(site.Rpc(blogId, "blogger.getUsersBlogs", "key", "mw_stranger", Pw)));
        Assert.Equal("", site.Rpc(blogId, "metaWeblog.newPost", blogId, "mw_stranger", Pw, PostStruct("Intruder", "x"), true).Value);
        Assert.Equal("0", site.Rpc(blogId, "metaWeblog.editPost", id, "mw_stranger", Pw, PostStruct("Changed", "x"), true).Value);
        Assert.Equal("0", site.Rpc(blogId, "blogger.deletePost", "key", id, "mw_stranger", Pw, true).Value);
        // A stranger's newCategory is answered with "-1".
        Assert.Equal("-1", site.Rpc(blogId, "wp.newCategory", blogId, "mw_stranger", Pw, new Dictionary<string, object> { ["name"] = "Bad" }).Value);
        Assert.Empty(XmlRpc.Items(site.Rpc(blogId, "metaWeblog.getRecentPosts", blogId, "mw_stranger", Pw, 10)));
        var posts = XmlRpc.Items(site.Rpc(blogId, "metaWeblog.getRecentPosts", blogId, user, Pw, 10));
        // Only "Kept" is listed, so no intruder post was stored under the owner.
        Assert.Equal(new[] { "Kept" }, posts.Select(p => XmlRpc.Member(p, "title")));
        // The stranger's "Bad" category was not created either.
        Assert.Empty(XmlRpc.Items(site.Rpc(blogId, "metaWeblog.getCategories", blogId, user, Pw)));
    }
}
