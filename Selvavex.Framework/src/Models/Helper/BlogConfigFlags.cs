/*
 * Blog settings as bit flags combined with |, e.g. IsActive | CommentsEnabled is 17. The bits 64,
 * 128 and 2048 are not defined.
 */
using System;

namespace Selvavex.Framework.Models.Helper
{
    [Flags]
    public enum BlogConfigFlags : int
    {
        None = 0,
        IsActive = 1,
        IsAggregated = 2,
        EnableServiceAccess = 4,
        AnonymousCommentsEnabled = 8,
        CommentsEnabled = 16,
        TrackbacksEnabled = 32,

        AutoFriendlyUrlEnabled = 256,
        CommentModerationEnabled = 512,
        CommentNotificationEnabled = 1024,
        ShowAuthorEmailAddressinRss = 4096
    }
}
