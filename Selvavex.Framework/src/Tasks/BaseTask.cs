/*
 * Base for periodic background tasks driven by a one-shot Timer that re-arms itself on each tick,
 * skipping the work on the first tick. Each closed TYPE has one static queue: AddAction enqueues
 * from any thread, and Actions drains it in a single locked step. Subclasses supply Run, and Start
 * and Stop control the timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selvavex.Framework.Configurations;
using System.Threading;

namespace Selvavex.Framework.Tasks
{
    public abstract class BaseTask<TYPE> : IBaseTask
    {
        private Timer timer;
        public Boolean Enabled { get; set; }
        protected TimeSpan Interval { get; set; }
        protected TimeSpan TimeOut { get; set; }
        protected int ActionLimited { get; set; }
        /// <summary>
        /// Static per closed generic type, so all tasks and callers using the same TYPE share one
        /// queue. Each constructor call assigns a new list to it.
        /// </summary>
        private static IList<TYPE> actions;

        /// <summary>
        /// quit first run.
        /// </summary>
        private Boolean IfFirstRun = true;
        
        public BaseTask(TaskConfigurationElement element)
        {
            this.Enabled = element.Enabled;
            // Interval, Timeout and ActionLimited arrive as whole seconds from configuration.
            this.Interval = new TimeSpan(0, 0, 0, element.Interval);
            this.TimeOut = new TimeSpan(0, 0, 0, element.Timeout);
            this.ActionLimited = element.ActionLimited;

            //waiting for actions.
            actions = new List<TYPE>();
        }


        public void Start()
        {
            // Period -1 makes the timer fire only once; each callback schedules the next tick
            // through RunTimer.
            this.timer = new Timer(timerCallback, null, (long)Interval.TotalSeconds, -1L);
        }
        private void timerCallback(Object sender)
        {
            // Re-arming happens before Run, so the next tick is already scheduled even if Run
            // throws or takes long.
            RunTimer();
            if (IfFirstRun)
            {
                IfFirstRun = !IfFirstRun;
                return;
            }
            // An exception left on a timer thread would end the host process: it goes to the host's
            // output instead, and the next tick runs again.
            try
            {
                this.Run();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }

        /// <summary>
        /// Schedules one more tick after Interval. Exceptions are swallowed, for example when the
        /// timer was already disposed by Stop.
        /// </summary>
        private void RunTimer()
        {
            try
            {
                lock (timer)
                {
                    this.timer.Change(this.Interval, new TimeSpan(0, 0, 0, 0, -1));
                }
            }
            catch { }
        }
        /// <summary>
        /// Disables the timer and then disposes it. If Start was never called, it does nothing.
        /// </summary>
        public void Stop()
        {
            if (timer != null)
            {
                this.timer.Change(-1 , -1);
                this.timer.Dispose();
            }
        }

        public static void AddAction(TYPE o)
        {
            lock (actions)
            {
                actions.Add(o);
            }
        }
        /// <summary>
        /// 返回事件对象.
        /// </summary>
        protected static TYPE[] Actions
        {
            get
            {
                TYPE[] actionsArray;
                lock (actions)
                {
                    actionsArray = new TYPE[actions.Count];
                    actions.CopyTo(actionsArray, 0);
                    actions.Clear();
                }

                return actionsArray;
            }
        }

        /// <summary>
        /// True once the queue holds ActionLimited items or more: with a limit of 5, 4 queued gives
        /// false and 5 gives true. A limit of 0 is always true.
        /// </summary>
        protected Boolean OverLimited()
        {
            if (actions.Count < this.ActionLimited)
            { 
                return false; 
            }
            return true;
        }

        protected abstract void Run();
    }
}
