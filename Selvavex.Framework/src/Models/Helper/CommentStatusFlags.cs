/*
 * Comment states as flags, some of which are combinations: 3 is Approved|NeedsModeration, 5 is
 * Approved|FlaggedAsSpam and 12 is FlaggedAsSpam|Deleted.
 */
using System;

namespace Selvavex.Framework.Models.Helper
{
    [Flags]
    public enum CommentStatusFlags : int
    {
        None = 0,
        Approved = 1,
        NeedsModeration = 2,
        ApprovedByModerator = 3,
        FlaggedAsSpam = 4,
        FalsePositive = 5,
        Deleted = 8,
        ConfirmedSpam = 12
    }
}
