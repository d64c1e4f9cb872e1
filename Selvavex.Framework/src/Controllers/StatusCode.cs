/*
 * Holds the messages for an operation. Successful is true exactly when the list is empty, and
 * callers can add messages or replace the whole list.
 */
using System;
using System.Collections.Generic;

namespace Selvavex.Framework.Controllers
{
    [Serializable]
    public class StatusCode
    {
        private IList<string> messages;

        public StatusCode()
        {
            messages = new List<string>();
        }

        public bool Successful
        {
            get { return messages.Count == 0; }
        }

        public IList<string> Messages
        {
            get { return messages; }
            set { messages = value; }
        }
    }
}
