/*
 * Holds one link entry: its title, target URL, feed URL, whether it opens in a new window, and
 * whether it is active.
 */
namespace Selvavex.Framework.Models.Helper
{
    public class RelatedLink
    {
        public string Id
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }
        
        public string Url
        {
            get;
            set;
        }
        public string RssUrl
        {
            get;
            set;
        }
        public bool IfNewWindow
        {
            get;
            set;
        }
        public bool IsActive
        {
            get;
            set;
        }
    }
}
