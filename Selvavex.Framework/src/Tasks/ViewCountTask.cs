/*
 * Periodic task that copies the pending view counts into the cache once the base task reports its
 * limit is exceeded.
 */
using Selvavex.Framework.Tasks.Helper;
using System.Resources;
using Selvavex.Framework.Configurations;
using Selvavex.Framework.CacheManger;

namespace Selvavex.Framework.Tasks
{
    /// <summary>
    ///  以日为单位值统计点击量的任务
    /// </summary>
    public class ViewCountTask : BaseTask<ViewCounts>
    {
        public ViewCountTask(TaskConfigurationElement element)
            : base(element)
        {            
        }

        protected override void Run()
        {
            if (OverLimited())
            {                
                ViewCounts[] items = ViewCountTask.Actions;
                // An empty batch is skipped so the cache is not touched.
                if (items.Length == 0) { return; }
                Cacher.Current.InsertViewCounts(items);                
            }
        }
    }
}
