/*
 * Carries one page view (blog, post and view type) as the item queued for background tasks.
 */
using System.Net.Mail;
using Selvavex.Framework.Models;


namespace Selvavex.Framework.Tasks.Helper
{
    public class ViewCounts
    {
        public string BlogId { get; set; }
        public string PostId { get; set; }
        public PageViewType ViewType { get; set; }
    }
}
