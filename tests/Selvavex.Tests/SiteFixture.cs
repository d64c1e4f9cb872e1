using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Selvavex.Tests;

/// <summary>
/// Starts the program with start.sh on free ports and a fresh run folder (a fresh database), waits
/// until the site answers, and stops it when the tests are done.
/// </summary>
public class SiteFixture : IDisposable
{
    private readonly Process process;
    public string RunDir { get; }
    public int Port { get; }
    public string BaseUrl => $"http://127.0.0.1:{Port}";

    public SiteFixture() : this(null) { }

    /// <param name="prepare">Sets the site up before it starts: the start's environment, the
    /// project's root and the run folder.</param>
    protected SiteFixture(Action<ProcessStartInfo, string, string> prepare)
    {
        string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        RunDir = Directory.CreateTempSubdirectory("selvavex-").FullName;
        Port = FreePort();
        var start = new ProcessStartInfo("bash", Path.Combine(root, "start.sh"))
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.Environment["PORT"] = Port.ToString();
        start.Environment["FCGI_PORT"] = FreePort().ToString();
        start.Environment["SQL_PORT"] = FreePort().ToString();
        start.Environment["SMTP_PORT"] = FreePort().ToString();
        start.Environment["RUN_DIR"] = RunDir;
        prepare?.Invoke(start, root, RunDir);
        process = Process.Start(start);
        process.OutputDataReceived += (_, e) => { };
        process.ErrorDataReceived += (_, e) => { if (e.Data != null) Console.Error.WriteLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        var until = DateTime.UtcNow.AddMinutes(3);
        while (true)
        {
            if (process.HasExited) throw new Exception("start.sh ended with " + process.ExitCode);
            try
            {
                var response = client.GetAsync(BaseUrl + "/api.API").Result;
                if (response.StatusCode != HttpStatusCode.BadGateway) break;
            }
            catch (Exception) when (DateTime.UtcNow < until) { }
            Thread.Sleep(500);
        }
    }

    public Browser NewBrowser() => new Browser(BaseUrl);

    public const string AdminName = "admin", Password = "secret1";
    private Browser admin;

    /// <summary>
    /// The host administrator, signed in; the first call installs the site through its install
    /// page.
    /// </summary>
    public Browser Admin
    {
        get
        {
            lock (this)
            {
                if (admin == null)
                {
                    admin = NewBrowser();
                    var response = admin.Post("/SystemMaintain.Install", ("__RequestVerificationToken", admin.Token("/SystemMaintain.Install")),
                        ("username", AdminName), ("email", "admin@site.test"), ("password", Password), ("confirmPassword", Password));
                    Assert.Equal("/HostAdmin.CreateBlogger", Browser.Location(response));
                }
                return admin;
            }
        }
    }

    /// <summary>
    /// Registers a user (e-mail name@site.test) and returns a browser signed in as that user.
    /// </summary>
    public Browser NewUser(string name)
    {
        _ = Admin;
        var browser = NewBrowser();
        var response = browser.Post("/Members.Register", ("__RequestVerificationToken", browser.Token("/Members.Register")),
            ("username", name), ("email", name + "@site.test"), ("password", Password), ("confirmPassword", Password));
        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        return browser;
    }

    /// <summary>
    /// Creates a blog owned by owner through the host administration and returns its id.
    /// </summary>
    public string NewBlog(string subFolder, string owner)
    {
        var response = Admin.Post("/HostAdmin.CreateBlogger", ("__RequestVerificationToken", Admin.Token("/HostAdmin.CreateBlogger")),
            ("SubFolder", subFolder), ("Ownername", owner));
        Assert.Equal($"/{subFolder}/admin/Settings", Browser.Location(response));
        var row = System.Text.RegularExpressions.Regex.Match(Admin.GetText("/HostAdmin.Bloggers"), $@"<td>(\d+)</td>\s*<td><a href=""/{subFolder}"">");
        Assert.True(row.Success);
        return row.Groups[1].Value;
    }

    /// <summary>
    /// Stores the blog's settings through its admin Settings page as its owner: active, with the
    /// given switches on ("Blogger.AnonymousCommentsEnabled"...) and the other fields as given.
    /// </summary>
    public HttpResponseMessage Settings(Browser owner, string subFolder, params (string, string)[] fields)
    {
        var form = new List<(string, string)>
        {
            ("__RequestVerificationToken", owner.Token("/Members.Register")),
            ("Blogger.Title", subFolder + " title"), ("Blogger.PageSize", "10"), ("Blogger.TimeZoneId", "0"),
            ("SkinName", "Default"), ("Blogger.IsActive", "true"),
        };
        form.RemoveAll(f => fields.Any(g => g.Item1 == f.Item1));
        form.AddRange(fields);
        return owner.Post($"/{subFolder}/admin/Settings", form.ToArray());
    }

    /// <summary>
    /// Posts a comment on a post through api.SaveComment as the browser's user.
    /// </summary>
    public static HttpResponseMessage Comment(Browser browser, string blogId, string postId, string title, string content,
        string author = "x", string email = "x@site.test") =>
        browser.Post("/api.SaveComment", ("__RequestVerificationToken", browser.Token("/Members.Register")),
            ("BlogId", blogId), ("PostId", postId), ("Comment.Title", title), ("Comment.Author", author),
            ("Comment.Email", email), ("Comment.SourceUrl", ""), ("Comment.Content", content));

    /// <summary>
    /// Calls an XML-RPC method of the blog's MetaWeblog endpoint and returns the response.
    /// </summary>
    public System.Xml.Linq.XElement Rpc(string blogId, string method, params object[] parameters) =>
        XmlRpc.Call(NewBrowser(), $"/MetaWeblogApi?BlogId={blogId}", method, parameters);

    /// <summary>
    /// Publishes a post through metaWeblog.newPost as user and returns its id.
    /// </summary>
    public string NewPost(string blogId, string user, string title, string text, bool publish = true, params string[] tags) =>
        Rpc(blogId, "metaWeblog.newPost", blogId, user, Password,
            new Dictionary<string, object> { ["title"] = title, ["description"] = text, ["categories"] = tags }, publish).Value;

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        if (!process.HasExited)
        {
            Process.Start("kill", process.Id.ToString()).WaitForExit();
            if (!process.WaitForExit(15000)) process.Kill(true);
        }
    }
}

[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<SiteFixture> { }

/// <summary>
/// A site of its own, for the test that installs a fresh database.
/// </summary>
[CollectionDefinition("fresh site")]
public class FreshSiteCollection : ICollectionFixture<SiteFixture> { }

/// <summary>
/// A site on a server whose culture writes dates with dots (LANG de_DE), with a content folder of
/// its own: its Default skin has a print style sheet (tests/Selvavex.Tests/LocalSkin) and its own
/// control for post lists.
/// </summary>
public sealed class LocalSiteFixture() : SiteFixture((start, root, runDir) =>
{
    start.Environment["LANG"] = "de_DE.UTF-8";
    string content = Path.Combine(runDir, "site", "Content"), skins = Path.Combine(content, "Blogger.Skins");
    CopyFolder(Path.Combine(root, "web/Content/Blogger.Skins"), skins);
    CopyFolder(Path.Combine(root, "tests/Selvavex.Tests/LocalSkin"), skins);
    File.CreateSymbolicLink(Path.Combine(content, "blogger.skins"), "Blogger.Skins");
    File.CreateSymbolicLink(Path.Combine(content, "codesnipper.config"), Path.Combine(root, "web/Content/codesnipper.config"));
    File.CreateSymbolicLink(Path.Combine(runDir, "site", "content"), "Content");
})
{
    private static void CopyFolder(string from, string to)
    {
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target, true);
        }
    }
}

[CollectionDefinition("local site")]
public class LocalSiteCollection : ICollectionFixture<LocalSiteFixture> { }

/// <summary>
/// A site of its own for the background tasks, whose data file the tests edit as an administrator
/// would.
/// </summary>
[CollectionDefinition("tasks site")]
public class TasksSiteCollection : ICollectionFixture<SiteFixture> { }
