/*
 * Holds the site-wide blog settings as one shared instance, built on first access to Current. Its
 * private constructor reads the "Selvavex.MVC" section and the code-snippet settings once. Blogger
 * data is not stored here: every Bloggers read asks the cache, and the counts, the date and the
 * lookups are recomputed from that list on each call. The static SessionStatusChanged event lets
 * other code observe logins and logouts that controllers report. The link helpers read the current
 * HTTP request, so they work only while one is in progress.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Selvavex.Framework.Configurations;
using Selvavex.Framework.CacheManger;
using System.Linq;
using Selvavex.Framework.Models.Helper;
using Selvavex.Framework.CodeSnipper;

namespace Selvavex.Framework.Models
{
    /// <summary>
    /// Blog 设置信息;
    /// 已设计为单子实例对象.
    /// </summary>
    public class HostInfo : Entity<HostInfo>, IEntity
    {
        #region Set Method .

        /// <summary>
        /// Private so that only Current can build it. It subscribes to the static Post and Comment
        /// events, and because Current builds a single instance, those handlers are attached just
        /// once.
        /// </summary>
        private HostInfo()
        {
            LoadFromConfig();
            Comment.Saved += new EventHandler<SavedEventArgs>(Comment_Saved);
            Post.Saved += new EventHandler<SavedEventArgs>(Post_Saved);
            Post.Serving += new EventHandler<ServingEventArgs>(Post_Serving);
            Comment.Serving += new EventHandler<ServingEventArgs>(Comment_Serving);
        }

        void Comment_Serving(object sender, ServingEventArgs e)
        {
        }

        void Post_Serving(object sender, ServingEventArgs e)
        {
        }

        void Post_Saved(object sender, SavedEventArgs e)
        {
        }

        void Comment_Saved(object sender, SavedEventArgs e)
        {
        }
        #endregion

        #region Load Setting from Config .


        private static HostInfo instance = null;
        private void LoadFromConfig()
        {
            // With no "Selvavex.MVC" section, or no HostSettings inside it, every setting keeps
            // its type default, so PageSize stays 0 and TimeZoneOffset stays 0.
            Object section = ConfigurationManager.GetSection("Selvavex.MVC");
            if (section != null)
            {
                // A section registered with another type would make this cast throw
                // InvalidCastException.
                SelvavexConfigurationSection config = (SelvavexConfigurationSection)section;
                if (config != null && config.Settings != null)
                {
                    Title = config.Settings.BasicSettings["Title"];
                    // TryParse overwrites the 10 with 0 when parsing fails, so PageSize changes
                    // only for a positive number: "20" gives 20, while "abc" or "-5" leave it
                    // unchanged.
                    int pageSize = 10;
                    if (int.TryParse(config.Settings.BasicSettings["PageSize"], out pageSize))
                    {
                        if (pageSize > 0)
                        {
                            this.PageSize = pageSize;
                        }
                    }
                    this.UrlExtension = config.Settings.BasicSettings["UrlExtension"];
                    this.Host = config.Settings.BasicSettings["Host"];

                    // Accepts -12..12: "9" gives 9, "15" gives 8, and an unparsable value leaves
                    // TimeZoneOffset unchanged.
                    int timeZoneSetting = 8;
                    if (int.TryParse(config.Settings.BasicSettings["TimeZoneOffset"], out timeZoneSetting))
                    {
                        if (timeZoneSetting > -13 && timeZoneSetting < 13)
                        {
                            this.TimeZoneOffset = timeZoneSetting;
                        }
                        else
                        {
                            this.TimeZoneOffset = 8;
                        }
                    }
                    this.MetaTagApiUploadedFolder = config.Settings.BasicSettings["MetaTagApiUploadedFolder"];

                    //code snipper
                    this.AdvertisingEnabled = CodeSnipperSettings.Current.Enabled;
                    // The snippet strings are copied here once and have private setters, so later
                    // changes to CodeSnipperSettings do not reach this instance.
                    this.AdvertisingOfSidebar = CodeSnipperSettings.Current.AdvertisingOfSidebar.Value;
                    this.AdvertisingOfComment = CodeSnipperSettings.Current.AdvertisingOfComment.Value;
                    this.AdvertisingOfFooter = CodeSnipperSettings.Current.AdvertisingOfFooter.Value;
                    this.AdvertisingOfHeader = CodeSnipperSettings.Current.AdvertisingOfHeader.Value;
                    this.AdvertisingOfPost = CodeSnipperSettings.Current.AdvertisingOfPost.Value;
                    this.AdvertisingOfErrorPage = CodeSnipperSettings.Current.AdvertisingOfErrorPage.Value;
                    this.SiteTrackingCode = CodeSnipperSettings.Current.SiteTrackingSnipper.Value;
                }
            }
        }
        #endregion

        #region User Session .

        /// <summary>
        /// Static, so subscribers receive events for all sessions, and the handlers stay attached
        /// for the life of the process.
        /// </summary>
        private static EventHandler<SessionStatusChangedEventArgs> sessionStatusChanged;
        public static event EventHandler<SessionStatusChangedEventArgs> SessionStatusChanged
        {
            add { sessionStatusChanged += value; }
            remove { sessionStatusChanged -= value; }
        }
        /// <summary>
        /// Handlers run synchronously on the calling request thread with a null sender. With no
        /// subscribers, nothing happens.
        /// </summary>
        internal static void OnSessionStatusChanged(String SessionId, LoginStatus status)
        {
            if (sessionStatusChanged != null)
            {
                sessionStatusChanged(null, new SessionStatusChangedEventArgs(SessionId, status));
            }
        }
        #endregion

        private static readonly object sync = new object();
        /// <summary>
        /// Lazy creation under a lock, so two first callers on different threads get the same
        /// instance.
        /// </summary>
        public static HostInfo Current
        {
            get
            {
                lock (sync)
                {
                    if (HostInfo.instance == null)
                    {
                        HostInfo.instance = new HostInfo();
                    }
                }
                return HostInfo.instance;
            }
        }

        public String Title { get; set; }
        public String Content { get; set; }
        public DateTime DateCreated { get; set; }
        /// <summary>
        /// The newest DateModified among all bloggers, or DateTime.MinValue when the list is null
        /// or empty.
        /// </summary>
        public DateTime DateModified
        {
            get
            {
                if (Bloggers != null && Bloggers.Count > 0)
                {
                    return Bloggers.Max(blogger => blogger.DateModified);
                }
                return DateTime.MinValue;
            }
        }
        public Boolean IsActive { get; set; }
        public int TimeZoneOffset
        {
            get;
            private set;
        }
        public String Host
        {
            get;
            private set;
        }

        /// <summary>
        /// Reads from the cache on each access. The "as" cast gives null if the cache returns
        /// something other than a List&lt;Blogger&gt;.
        /// </summary>
        public List<Blogger> Bloggers
        {
            get
            {
                return Cacher.Current.GetBloggers() as List<Blogger>;
            }
        }

        public String VersionInfo
        {
            get
            {
                return Selvavex.Framework.VersionInfo.VersionText;
            }
        }
        /// <summary>
        /// Counts bloggers that are active, have posts, and were modified within a year of now.
        /// This is the same filter GetBloggerList uses.
        /// </summary>
        public int BloggerCount
        {
            get
            {
                return this.Bloggers.FindAll(t => t.IsActive
                    && t.PostCount > 0
                    && t.DateModified > DateTime.Now.AddYears(-1)).Count;
            }
        }
        /// <summary>
        /// Adds up PostCount over every blogger, active or not; CommentCount and TrackbackCount sum
        /// in the same way.
        /// </summary>
        public int PostCount
        {
            get
            {
                int count = 0;
                Bloggers.ForEach(blogger => count += blogger.PostCount);
                return count;
            }
        }
        public int CommentCount
        {
            get
            {
                int count = 0;
                Bloggers.ForEach(blogger => count += blogger.CommentCount);
                return count;
            }

        }
        public int TrackbackCount
        {
            get
            {
                int count = 0;
                Bloggers.ForEach(blogger => count += blogger.PingTrackCount);
                return count;
            }
        }
        public String MetaTagApiUploadedFolder
        {
            get;
            set;
        }
        #region CodeSnippers

        public Boolean AdvertisingEnabled
        {
            get;
            private set;
        }
        public String AdvertisingOfHeader
        {
            get;
            private set;
        }
        public String AdvertisingOfFooter
        {
            get;
            private set;
        }
        public String AdvertisingOfSidebar
        {
            get;
            private set;
        }
        public String AdvertisingOfComment
        {
            get;
            private set;
        }
        public String AdvertisingOfPost
        {
            get;
            private set;
        }
        public String AdvertisingOfErrorPage
        {
            get;
            private set;
        }
        public String SiteTrackingCode
        {
            get;
            private set;
        }

        #endregion

        #region For Navigation Links .

        /// <summary>
        /// Needs HttpContext.Current, so reading it outside a request fails.
        /// </summary>
        public Int32 Port
        {
            get { return HttpContext.Current.Request.Url.Port; }
        }
        public String Description
        {
            get;
            set;
        }
        public String Author
        {
            get;
            set;
        }
        /// <summary>
        /// 后缀名称.
        /// </summary>
        public String UrlExtension
        {
            get;
            private set;
        }

        public int PageSize
        {
            get;
            private set;
        }
        public String RelativeLink
        {
            get
            {
                return "/";
            }
        }
        public Uri GetAbsoluteLink(String RelativeUrl)
        {
            return new Uri(HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + RelativeUrl);
        }
        /// <summary>
        /// Pages are PageSize long, so the configured page size sets how many posts the home page
        /// shows.
        /// </summary>
        public IPageableList<Post> GetHomePosts(int pageIndex)
        {
            return Cacher.Current.GetHostRecentPosts(pageIndex, PageSize, true);
        }

        public String CreateBlogger(String subFolder, String user)
        {
            return CacheManger.Cacher.Current.CreateBlogger(this, subFolder, user);
        }
        public Boolean UpdateBlogger(Blogger blogger)
        {
            return CacheManger.Cacher.Current.UpdateBlogger(blogger);
        }

        public String DeleteBlogger(Blogger blogger)
        {
            return CacheManger.Cacher.Current.DeleteBlogger(blogger);
        }
        #endregion

        /// <summary>
        /// get active bloggers ,which has posts and it's modified date is in last year.
        /// </summary>
        /// <returns></returns>
        public IList<Blogger> GetBloggerList()
        {
            // Same filter as BloggerCount, ordered newest-modified first.
            return Bloggers.FindAll(b => b.IsActive
                && b.PostCount > 0
                && b.DateModified > DateTime.Now.AddYears(-1)).OrderByDescending(t => t.DateModified).ToList();
        }

        public Blogger GetBloggerById(String Id)
        {
            // List.Find gives null when no blogger has this Id.
            return Bloggers.Find(blogger => blogger.Id == Id);
        }

        public IList<Blogger> GetBloggerByType(BloggerType type)
        {
            return Bloggers.FindAll(blogger => blogger.Type == type);
        }

        public Blogger GetBloggerBySubFolder(String Subfolder)
        {
            // Compares case-insensitively by lowercasing both sides, so "MyBlog" matches "myblog".
            // A null argument, or a blogger with a null SubFolder, throws.
            return Bloggers.Find(blogger => blogger.SubFolder.ToLower().Equals(Subfolder.ToLower()));
        }


        /// <summary>
        /// Latest main feeds, as many as PageSize.
        /// </summary>
        /// <returns></returns>
        internal IList<Post> GetMainFeeds()
        {
            return Cacher.Current.GetMainFeeds(this.PageSize);
        }

        public override string ToString()
        {
            return "HostInfo";
        }
    }
}
