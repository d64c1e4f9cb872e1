/*
 * Base for the model types. It gives each one a string Id and static Serving, Saving and Saved
 * events. Static members of a generic class are separate for each closed type, so handlers on
 * Entity<Blogger>.Saved see only Blogger saves.
 */
using System;

namespace Selvavex.Framework.Models
{
    [Serializable]
    public abstract class Entity<TYPE> where TYPE : class, IEntity
    {
        public string Id { get; set; }

        #region For Events

        public static event EventHandler<ServingEventArgs> Serving;
        public static void OnServing(Entity<TYPE> entity, ServingEventArgs eventArgs)
        {
            // Each raiser checks for subscribers first, because invoking a null event throws.
            // Handlers receive the entity as the sender.
            if (Serving != null)
            {
                Serving(entity, eventArgs);
            }
        }

        public static event EventHandler<SavedEventArgs> Saved;
        protected static void OnSaved(Entity<TYPE> entity, SaveAction action)
        {
            if (Saved != null)
            {
                Saved(entity, new SavedEventArgs(action));
            }
        }

        public static event EventHandler<SavedEventArgs> Saving;
        protected static void OnSaving(Entity<TYPE> entity, SaveAction action)
        {
            if (Saving != null)
            {
                Saving(entity, new SavedEventArgs(action));
            }
        }

        #endregion
    }
}
