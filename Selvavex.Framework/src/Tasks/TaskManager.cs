/*
 * Starts and stops the background tasks described in the Selvavex.MVC configuration section. The
 * task list is built from configuration on the first Start or Stop call and kept in a static
 * field. Each call acts only on the tasks whose Enabled flag is set.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using Selvavex.Framework.Configurations;

namespace Selvavex.Framework.Tasks
{
    public class TaskManager 
    {
        /// <summary>
        /// Stays null until first use; once loaded it is never rebuilt.
        /// </summary>
        private static IList<IBaseTask> tasks;
        /// <summary>
        /// Starts all enabled tasks.
        /// </summary>
        public static void Start()
        {
            if (tasks == null) 
            {
                tasks = LoadFromConfig();
            }
            foreach (IBaseTask task in tasks)
            {
                if (task.Enabled) 
                {
                    task.Start();
                }
            }
        }
        /// <summary>
        /// Stops all enabled tasks.
        /// </summary>
        public static void Stop() 
        { 
            if (tasks == null) 
            {
                tasks = LoadFromConfig();
            }
            foreach (IBaseTask task in tasks) 
            {
                if (task.Enabled) 
                {
                    task.Stop();
                }
            }
        }

        private static IList<IBaseTask> LoadFromConfig() 
        {
            IList<IBaseTask> tasks = new List<IBaseTask>();
            SelvavexConfigurationSection section = (SelvavexConfigurationSection)System.Configuration.ConfigurationManager.GetSection("Selvavex.MVC");
            if (section != null && section.Tasks != null && section.Tasks.Enabled) 
            {
                foreach (TaskConfigurationElement element in section.Tasks)
                {
                    // Each element's Type string names the task class, which needs a constructor
                    // taking the TaskConfigurationElement. No tasks are loaded when the section or
                    // its Tasks element is missing or disabled.
                    tasks.Add((IBaseTask)Activator.CreateInstance(Type.GetType(element.Type),new object[]{element}));
                }
            }
            return tasks;
        }
    }
}
