/*
 * Shared helpers for blog controllers that build non-HTML responses: RSS 2.0 feeds for the whole
 * host or for one blogger, a merged stylesheet from a blogger's skin files, and an RSD discovery
 * document. Each helper fills a CommonActionResult with a content type, UTF-8 encoding and a
 * string body. Feeds and RSD are written through an XmlWriter into a MemoryStream and then decoded
 * back to a string. CurrentPage gives subclasses the page number from the query string for paging.
 */
using System.Collections.Generic;
using System.Security.Principal;
using System.Text;
using System.IO;
using System.ServiceModel.Syndication;
using System.Xml;
using System;
using System.Linq;
using System.Web.Mvc;
using Selvavex.Framework.Models;
using Selvavex.Framework.SkinManager;
using Selvavex.Framework.Views;
namespace Selvavex.Framework.Controllers
{
    /// <summary>
    /// The base blog controller.
    /// </summary>

    public class BaseController : Controller
    {
        /// <summary>
        /// Gets the current page based on the querystring page parameter.
        /// </summary>
        /// <returns>The page parameter.</returns>
        protected int CurrentPage
        {
            get
            {
                // A missing or non-numeric Page yields 0, because TryParse writes 0 on failure.
                // "?Page=3" gives 3, and a negative value such as -1 passes through unchanged.
                int page = 0;
                Int32.TryParse(Request.QueryString["Page"], out page);
                return page;
            }
        }
        /// <summary>
        /// Gets the Rss.
        /// </summary>
        /// <returns></returns>
        [OutputCache(Duration = 21600)]
        protected CommonActionResult GetRss()
        {
            var host = HostInfo.Current;

            var result = new CommonActionResult();
            result.ContentEncoding = System.Text.Encoding.UTF8;
            result.ContentType = "application/rss+xml";
            // Feed title, description and last-updated time come from the host, and the modified
            // date is converted to UTC before it goes into the feed.
            var blog = new SyndicationFeed(host.Title, host.Description, host.GetAbsoluteLink("/"), "selvavex", host.DateModified.ToUniversalTime());
            var items = new List<SyndicationItem>();

            var posts = host.GetMainFeeds();
            foreach (var post in posts)
            {
                // {2} puts the post body first, and {0} and {1} fill the query of a tracking image
                // appended after it. For Id 42, BlogId 7 and body <p>Hi</p>, the content is that
                // paragraph followed by an img tag whose src ends in aggbug?PostId=42&BlogId=7.
                // The body is an argument, not part of the format string, so braces in it are not
                // interpreted.
                var content = string.Format(string.Concat("{2}<img src=\"", Models.HostInfo.Current.GetAbsoluteLink("/aggbug?PostId={0}&BlogId={1}"), "\" >"), post.Id, post.BlogId, post.Content);
                var datecreated = post.DateCreated.ToUniversalTime().ToLocalTime();
                var item = new SyndicationItem(post.Title, content, Models.HostInfo.Current.GetAbsoluteLink(post.RelativeLink), post.Id, datecreated);
                item.PublishDate = datecreated;
                var person = new SyndicationPerson();
                // The author string serves as both the name and the email of the single feed
                // author.
                person.Name = person.Email = post.Author;
                item.Authors.Add(person);
                items.Add(item);
            }
            blog.Items = items;
            var formatter = new Rss20FeedFormatter(blog);
            {
                // The XmlWriter must be disposed before ToArray so its buffered output reaches the
                // stream. UTF8Encoding(false) writes no byte-order mark, so the decoded string
                // starts with the XML declaration rather than a U+FEFF character.
                using (var memstream = new MemoryStream())
                {
                    var settings = new XmlWriterSettings();
                    settings.Encoding = new UTF8Encoding(false);
                    using (var xmlstream = XmlWriter.Create(memstream, settings))
                    {
                        formatter.WriteTo(xmlstream);
                    }
                    result.Data = System.Text.Encoding.UTF8.GetString(memstream.ToArray());
                    return result;
                }
            }
        }
        /// <summary>
        /// Gets the RSS.
        /// </summary>
        /// <param name="blogger">The blogger.</param>
        /// <returns>An action result.</returns>
        [OutputCache(Duration = 86400)]
        protected CommonActionResult GetRss(Blogger blogger)
        {
            var result = new CommonActionResult();
            result.ContentEncoding = System.Text.Encoding.UTF8;
            result.ContentType = "application/rss+xml";
            // Same feed shape as the host-wide overload, but scoped to one blogger: the link, id
            // and post list come from the blogger. DateModified is passed as stored, without the
            // UTC conversion the host feed applies.
            var blog = new SyndicationFeed(blogger.Title, blogger.Description, HostInfo.Current.GetAbsoluteLink(blogger.RelativeLink), blogger.Id, blogger.DateModified);
            var items = new List<SyndicationItem>();

            var posts = blogger.GetFeeds();
            foreach (var post in posts)
            {
                var content = string.Format(string.Concat("{2}<img src=\"", Models.HostInfo.Current.GetAbsoluteLink("/aggbug?PostId={0}&BlogId={1}"), "\" >"), post.Id, post.BlogId, post.Content);
                var datecreated = post.DateCreated.ToUniversalTime().ToLocalTime();
                var item = new SyndicationItem(post.Title, content, HostInfo.Current.GetAbsoluteLink(post.RelativeLink), post.Id, datecreated);
                item.PublishDate = datecreated;
                var person = new SyndicationPerson();
                person.Name = person.Email = post.Author;
                item.Authors.Add(person);
                items.Add(item);
            }
            blog.Items = items;
            var formatter = new Rss20FeedFormatter(blog);
            {
                using (var memstream = new MemoryStream())
                {
                    var settings = new XmlWriterSettings();
                    settings.Encoding = new UTF8Encoding(false);
                    using (var xmlstream = XmlWriter.Create(memstream, settings))
                    {
                        formatter.WriteTo(xmlstream);
                    }
                    result.Data = System.Text.Encoding.UTF8.GetString(memstream.ToArray());
                    return result;
                }
            }
        }

        /// <summary>
        /// Gets the CSS.
        /// </summary>
        /// <param name="blogger">The blogger.</param>
        /// <returns></returns>

        [OutputCache(Duration =86400)]
        protected CommonActionResult GetMergedCss(Blogger blogger)
        {
            var result = new CommonActionResult();
            result.ContentType = "text/css";
            result.ContentEncoding = System.Text.Encoding.UTF8;
            var builder = new StringBuilder();
            // A skin style is included only when its file exists and it names a media type. Media
            // "print" with Href "print.css" appends "@media print", an opening brace line, the
            // file text and a closing brace. Styles with empty Media or a missing file are left
            // out.
            foreach (var s in blogger.Skin.Styles)
            {
                // Href is relative to the skin's TemplateFolder under ~/content/Blogger.Skins and
                // is mapped to a physical path for the existence check and the read.
                var filename = Server.MapPath(Url.Content(string.Format("~/content/Blogger.Skins/{0}/{1}", blogger.Skin.TemplateFolder, s.Href)));
                if (System.IO.File.Exists(filename) && !string.IsNullOrEmpty(s.Media))
                {
                    builder.Append(string.Format("@media {0}\r\n{{\r\n", s.Media));
                    builder.Append(System.IO.File.ReadAllText(filename));
                    builder.Append("\r\n}\r\n");
                }
            }
            // The default style.css and then the skin's own stylesheet follow the media blocks,
            // unwrapped, so on equal selectors their rules come later in the cascade. Either file
            // is skipped silently when absent.
            if (!blogger.Skin.ExcludeDefaultStyle)
            {
                var DefaultFilename = Server.MapPath(Url.Content(string.Format("~/content/Blogger.Skins/{0}/style.css", blogger.Skin.TemplateFolder)));
                if (System.IO.File.Exists(DefaultFilename))
                {
                    builder.Append(System.IO.File.ReadAllText(DefaultFilename));
                }
            }
            if (blogger.Skin.HasSkinStylesheet)
            {
                var DefaultFilename = Server.MapPath(Url.Content(string.Format("~/content/Blogger.Skins/{0}/{1}", blogger.Skin.TemplateFolder, blogger.Skin.StyleSheet)));
                if (System.IO.File.Exists(DefaultFilename))
                {
                    builder.Append(System.IO.File.ReadAllText(DefaultFilename));
                }
            }
           
            result.Data = builder.ToString();
            return result;
        }
        /// <summary>
        /// Gets the JS.
        /// </summary>
        /// <param name="blogger">The blogger.</param>
        /// <returns></returns>
        [OutputCache(Duration = 86400)]
        protected CommonActionResult GetJs(Blogger blogger)
        {
            var result = new CommonActionResult();
            result.ContentType = "text/css";
            result.ContentEncoding = System.Text.Encoding.UTF8;
            var builder = new StringBuilder();
            result.Data = builder.ToString();
            return result;
        }
        /// <summary>
        /// Gets the Rsd.
        /// </summary>
        /// <param name="blogger">The blogger.</param>
        /// <returns>An RSD Action Result.</returns>
        [OutputCache(Duration = 120)]
        protected CommonActionResult GetRsd(Blogger blogger)
        {
            var result = new CommonActionResult();
            result.ContentEncoding = System.Text.Encoding.UTF8;
            result.ContentType = "application/rsd+xml";
            // Builds an RSD document announcing one MetaWeblog endpoint for this blogger. The
            // blogger id is used both as the BlogId query value in apiLink and as the blogID
            // attribute.
            using (var memoryStream = new MemoryStream())
            {
                var settings = new XmlWriterSettings();
                settings.Encoding = new UTF8Encoding(false);
                using (XmlWriter writer = XmlWriter.Create(memoryStream, settings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("rsd", "http://archipelago.phrasewise.com/rsd");
                    writer.WriteAttributeString("version", "1.0");
                    writer.WriteStartElement("service");
                    writer.WriteElementString("engineName", "Selvavex MVC BlogEngine");
                    writer.WriteElementString("engineLink", "http://blogengine.example/");
                    writer.WriteElementString("homePageLink", HostInfo.Current.GetAbsoluteLink(blogger.RelativeLink).ToString());
                    writer.WriteStartElement("apis");
                    writer.WriteStartElement("api");
                    writer.WriteAttributeString("name", "MetaWeblog");
                    writer.WriteAttributeString("preferred", "true");
                    writer.WriteAttributeString("apiLink", HostInfo.Current.GetAbsoluteLink("/MetaWeblogApi?BlogId=" + blogger.Id).ToString());
                    writer.WriteAttributeString("blogID", blogger.Id);
                    // These four closes end api, apis, service and rsd in that order. The bytes
                    // are read from the stream only after the writer's using block has disposed
                    // it.
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();

                }
                result.Data = Encoding.UTF8.GetString(memoryStream.ToArray());
            }
            return result;
        }
    }
}
