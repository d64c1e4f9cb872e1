/*
 * Carries the kind of change a save made to the Saving and Saved handlers of an entity.
 */
using System;

namespace Selvavex.Framework.Models
{
    public class SavedEventArgs : EventArgs
    {
        public SavedEventArgs(SaveAction action)
        {
            Action = action;
        }

        public SaveAction Action { get; private set; }
    }
}
