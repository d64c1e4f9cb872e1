/*
 * Pulls a blogger's source RSS 2.0 feed and turns its items into posts of that blogger, but only
 * when the feed's update time differs from the blogger's DateModified. Each created post is stored
 * through the cache, and a notice mail is queued on the shared MailMessage task queue.
 */
using System.Collections.Generic;
using System.ServiceModel.Syndication;
using System.Xml;

using Selvavex.Framework.CacheManger;
using Selvavex.Framework.Configurations;
using Selvavex.Framework.Models;
using Selvavex.Framework.Models.Helper;
using Selvavex.Framework.Views;
using System.Net.Mail;
using Selvavex.Framework.SkinManager;
using System.Web.Mvc;
using System.IO;

namespace Selvavex.Framework.Tasks
{
    internal class RssServer
    {
        private Blogger blogger;
        public RssServer(Blogger blogger)
        {
            this.blogger = blogger;
        }
        internal IList<Post> GetPostsForTranslate()
        {
            Rss20FeedFormatter Rss20 = new Rss20FeedFormatter();
            // Loads the whole feed from SourceRssUrl synchronously; network or parse failures
            // propagate to the caller.
            using (XmlReader reader = XmlReader.Create(blogger.SourceRssUrl))
                Rss20.ReadFrom(reader);
            var source = Rss20.Feed;
            if (source.LastUpdatedTime.UtcDateTime == blogger.DateModified)//if Source and Blogger was the same,return null.
            {
                return null;
            }
            // Every item becomes a post, with no check against posts already stored.
            IList<Post> entries = new List<Post>();
            foreach (SyndicationItem si in source.Items)
            {
                Post entry = new Post();
                entry.Flag = PostConfigFlags.None;
                entry.Title = si.Title.Text;
                // The item's description is the body: .NET reads it into Summary, Mono into Content. An
                // item with no title or description throws.
                entry.Content = (si.Summary ?? (TextSyndicationContent)si.Content).Text;
                entry.BlogId = blogger.Id;
                entry.Author = blogger.Author;
                // All posts from one read share the feed's update time, not the item's own date.
                entry.DateCreated = entry.DateModified = entry.DateSyndicated = source.LastUpdatedTime.UtcDateTime;

                entries.Add(entry);
            }
            // Recorded on this Blogger object, so the next call sees an unchanged feed and returns
            // null.
            blogger.DateModified = source.LastUpdatedTime.UtcDateTime;

            return entries;
        }


        /// <summary>
        /// Looking up the author through Membership fails with an exception when no such user
        /// exists.
        /// </summary>
        internal void CreatePost(Post post)
        {
            Cacher.Current.CreatePost(post);
            // Queues a notice mail on the shared MailMessage task queue for the blog owner's address.
            BaseTask<MailMessage>.AddAction(new MailMessage
               {
                   From = new MailAddress("My@blog.example"),
                   To = { System.Web.Security.Membership.GetUser(blogger.Author).Email },
                   IsBodyHtml = true,
                   Subject = "Blogger Updated",
                   Body = ""
               });
        }

        public void Run()
        {

            // Null means the feed is unchanged, and an empty list means it has no items; in both
            // cases nothing is created.
            IList<Post> sources = this.GetPostsForTranslate();
            if (sources == null || sources.Count == 0)
            {
                return;
            }
            foreach (var entry in sources)
            {
                CreatePost(entry);
            }
        }

    }
}
