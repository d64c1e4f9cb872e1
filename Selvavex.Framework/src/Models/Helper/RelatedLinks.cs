/*
 * Groups a titled list of RelatedLink entries under an owning Blogger and adds an active flag.
 */
using System.Collections.Generic;

namespace Selvavex.Framework.Models.Helper
{
    public class RelatedLinks
    {
        public string Id
        {
            get;
            set;
        }
        public Blogger Parent
        {
            get;
            set;
        }
        public string Title
        {
            get;
            set;
        }
        /// <summary>
        /// The list is not initialized here, so it stays null until it is set.
        /// </summary>
        public IList<RelatedLink> All
        {
            get;
            set;
        }
        //relatedlinks 是否 活跃 网友是不是看到，如果这个为false，则admin可以看到，网友不可以看到
        public bool IsActive
        {
            get;
            set;
        }
    }
}
