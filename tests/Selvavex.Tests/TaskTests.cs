/*
 * Integration tests that start a site's background work (view counting, comment notification mail,
 * feed import) and then poll until its effects show up. Each test creates its own user and blog
 * with ActiveBlog, acts through SiteFixture and XmlRpc, and waits with Eventually because the work
 * finishes later. Mail is read from the message files the test SMTP server writes under the run
 * directory. Each test ends with HostIsUp to check that the site still answers.
 */
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Selvavex.Tests;

[Collection("tasks site")]
public class TaskTests(SiteFixture site)
{
    /// <summary>
    /// Reads once, then re-reads every second until done holds or the deadline passes. It returns
    /// the last value either way, so a timeout shows up as a failed assertion in the caller.
    /// </summary>
    private static T Eventually<T>(Func<T> read, Func<T, bool> done, int seconds = 60)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        T value = read();
        while (!done(value) && DateTime.UtcNow < until)
        {
            Thread.Sleep(1000);
            value = read();
        }
        return value;
    }

    private void HostIsUp() => Assert.Equal(HttpStatusCode.OK, site.NewBrowser().Get("/api.API").StatusCode);

    /// <summary>
    /// The mails the SMTP server received for an address: subject and body, decoded.
    /// </summary>
    private List<(string Subject, string Body)> Mails(string to)
    {
        var folder = Path.Combine(site.RunDir, "mailbox", "new");
        if (!Directory.Exists(folder)) return new();
        // Messages are picked by their X-RcptTo header line. Headers and body are split at the
        // first blank line, which assumes LF line endings.
        return Directory.GetFiles(folder).Select(File.ReadAllText).Where(m => m.Contains("X-RcptTo: " + to)).Select(m =>
        {
            var parts = m.Split("\n\n", 2);
            string subject = Regex.Match(parts[0], @"^Subject: (.*)$", RegexOptions.Multiline).Groups[1].Value.Trim();
            // Each encoded word is rewritten in place. "=?utf-8?" is eight characters long, so
            // index 8 holds B for base64 or Q for the quoted form.
            subject = Regex.Replace(subject, @"=\?utf-8\?[QB]\?(.*?)\?=", e => Decode(e.Groups[1].Value, e.Value[8] == 'B'), RegexOptions.IgnoreCase);
            string body = parts[0].Contains("Content-Transfer-Encoding: base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(parts[1].Trim())) : parts[1];
            return (subject, body);
        }).ToList();
    }

    /// <summary>
    /// In the Q form, "=C3=A9" gives the bytes C3 and A9, which decode as one UTF-8 character. An
    /// underscore becomes a space, and any other character is taken as its own byte. Only uppercase
    /// hex matches as an escape.
    /// </summary>
    private static string Decode(string text, bool base64) => base64
        ? Encoding.UTF8.GetString(Convert.FromBase64String(text))
        : Encoding.UTF8.GetString(Regex.Matches(text, "=([0-9A-F]{2})|(.)").Select(m =>
            m.Groups[1].Success ? Convert.ToByte(m.Groups[1].Value, 16) : (byte)(m.Value == "_" ? ' ' : m.Value[0])).ToArray());

    /// <summary>
    /// The blog's subfolder is the owner name plus "b". The settings are applied through the
    /// owner's browser.
    /// </summary>
    private (Browser, string, string) ActiveBlog(string owner, params (string, string)[] settings)
    {
        var browser = site.NewUser(owner);
        string blogId = site.NewBlog(owner + "b", owner);
        site.Settings(browser, owner + "b", settings);
        return (browser, blogId, owner + "b");
    }

    [Fact]
    public void ViewCountTaskStoresWebAndAggregatorViews()
    {
        var (_, blogId, _) = ActiveBlog("count_owner");
        string postId = site.NewPost(blogId, "count_owner", "Counted", "text");
        // Only the permalink's path is kept, and it is requested through the fixture's browsers.
        string path = new Uri(XmlRpc.Member(site.Rpc(blogId, "metaWeblog.getPost", postId, "count_owner", SiteFixture.Password), "permalink")).AbsolutePath;
        site.NewBrowser().Get(path);
        // One page view above and these two aggregator hits give the expected counts of 1 and 2.
        site.NewBrowser().Get($"/aggbug?PostId={postId}&BlogId={blogId}");
        site.NewBrowser().Get($"/aggbug?PostId={postId}&BlogId={blogId}");

        // The post page is cached for some seconds after each read, so it is read only every 12 s.
        string page = Eventually(() => { Thread.Sleep(12000); return site.NewBrowser().GetText(path); },
            p => p.Contains("阅读(1) 聚合(2)"), 50);
        // With 12 s per read and a 50 s limit, about four reads happen, the last ending near 51 s.
        // If the text never appeared, this assertion reports it.
        Assert.Contains("阅读(1) 聚合(2)", page);
        HostIsUp();
    }

    [Fact]
    public void SendMailTaskMailsTheAdministratorsAndTheMentionedUser()
    {
        var (_, blogId, _) = ActiveBlog("mail_owner", ("Blogger.CommentNotificationEnabled", "true"), ("Blogger.AnonymousCommentsEnabled", "true"));
        site.NewUser("mail_friend");
        string postId = site.NewPost(blogId, "mail_owner", "Mailed post", "text");
        var reader = site.NewBrowser();
        var saved = SiteFixture.Comment(reader, blogId, postId, "Nice", "@mail_friend: look at this", "Reader", "reader@else.test");
        Assert.Contains("\"Successful\":true", Browser.Text(saved));

        // Polls for up to the default 60 s. Single then demands exactly one mail to the owner.
        var toOwner = Eventually(() => Mails("mail_owner@site.test"), m => m.Count > 0);
        var (subject, body) = Assert.Single(toOwner);
        Assert.Equal("新留言通知", subject);
        Assert.Contains(">Mailed post</a>", body);
        Assert.Contains("用户:Reader匿名用户", body);
        var (friendSubject, friendBody) = Assert.Single(Eventually(() => Mails("mail_friend@site.test"), m => m.Count > 0));
        Assert.Equal("博客堂新留言通知", friendSubject);
        Assert.Contains("@mail_friend: look at this", friendBody);
        HostIsUp();
    }

    [Fact]
    public void TranslatorTaskImportsTheSourceFeed()
    {
        var (_, blogId, subFolder) = ActiveBlog("feed_owner");
        string feed = Path.Combine(site.RunDir, "feed.xml");
        File.WriteAllText(feed, """
            <?xml version="1.0" encoding="utf-8"?>
            <rss version="2.0"><channel><title>Source</title><link>http://source.test/</link><description>d</description>
            <lastBuildDate>Thu, 17 Dec 2026 08:00:00 GMT</lastBuildDate>
            <item><title>Imported one</title><description>Body one</description></item>
            <item><title>Imported two</title><description>Body two</description></item>
            </channel></rss>
            """);
        // What an administrator does with an UPDATE of the blog's row on SQL Server.
        string data = Path.Combine(site.RunDir, "sqlserver.json");
        var db = JsonNode.Parse(File.ReadAllText(data));
        var blog = db["Blogs"].AsArray().Single(b => (string)b["Subfolder"] == subFolder);
        // Switches the blog's row to BlogType 2 with the local feed file as its source, then saves
        // the whole document back.
        blog["BlogType"] = 2;
        blog["SourceRssUrl"] = feed;
        File.WriteAllText(data, db.ToJsonString());

        List<string> Titles() => XmlRpc.Items(site.Rpc(blogId, "metaWeblog.getRecentPosts", blogId, "feed_owner", SiteFixture.Password, 10))
            .Select(p => XmlRpc.Member(p, "title")).ToList();
        // Titles are sorted before comparing, so the order in which posts come back does not
        // matter.
        Assert.Equal(new[] { "Imported one", "Imported two" }, Eventually(Titles, t => t.Count >= 2).OrderBy(t => t));
        // A notice for each stored post.
        var notices = Eventually(() => Mails("feed_owner@site.test"), m => m.Count >= 2);
        Assert.Equal(new[] { "Blogger Updated", "Blogger Updated" }, notices.Select(n => n.Subject));

        // An unchanged feed is not imported again.
        Thread.Sleep(25000);
        // After 25 more seconds the count is still two, so passes over the unchanged feed stored
        // nothing new.
        Assert.Equal(2, Titles().Count);
        HostIsUp();
    }
}
