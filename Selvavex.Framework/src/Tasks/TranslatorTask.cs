/*
 * Timer task that on each run takes every Translator-type blogger and lets an RssServer import new
 * items from that blogger's source feed.
 */
using System;
using System.Collections.Generic;
using Selvavex.Framework.Configurations;
using Selvavex.Framework.Models;

namespace Selvavex.Framework.Tasks
{
    /// <summary>
    /// 内容翻译器任务.
    /// </summary>
    public class TranslatorTask : BaseTask<Blogger>
    {
        public TranslatorTask(TaskConfigurationElement element) : base(element) { }

        protected override void Run()
        {
            var bloggers = HostInfo.Current.GetBloggerByType(BloggerType.Translator);
            // Copies the list into an array so the loop works on a fixed snapshot for this run.
            Blogger[] array = new Blogger[bloggers.Count];
            bloggers.CopyTo(array,0);

            if (array.Length == 0)
            {
                return;
            }

            foreach (var blogger in array)
            {
                RssServer server = new RssServer(blogger);
                server.Run();
            }
        }


    }
}
