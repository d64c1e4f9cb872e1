/*
 * Post settings as power-of-two flags, e.g. IsActive | DisplayComments is 5.
 */
using System;

namespace Selvavex.Framework.Models.Helper
{
    [Flags]
    public enum PostConfigFlags : int
    {
        None = 0,
        IsActive = 1,
        IsXHTML = 2,
        DisplayComments = 4,
        CommentsClosed = 8,
        IsAggregated = 16,
        SyndicateDescriptionOnly = 32
    }
}
