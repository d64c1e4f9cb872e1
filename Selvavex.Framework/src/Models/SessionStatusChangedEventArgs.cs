/*
 * Immutable payload for HostInfo.SessionStatusChanged: a session ID and a login status, set in the
 * constructor and read-only afterwards.
 */
using System;

namespace Selvavex.Framework.Models
{
    public class SessionStatusChangedEventArgs : EventArgs
    {
        private String sessionId;
        private LoginStatus status;

        public SessionStatusChangedEventArgs(String SessionId, LoginStatus Status)
        {
            this.sessionId = SessionId;
            this.status = Status;
        }

        public String SessionId
        {
            get
            {
                return this.sessionId;
            }
        }

        public LoginStatus Status
        {
            get
            {
                return this.status;
            }
        }
    }
}
