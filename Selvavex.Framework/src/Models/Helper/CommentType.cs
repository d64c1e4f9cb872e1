/*
 * Comment origin, stored as int, with None as 0.
 */
namespace Selvavex.Framework.Models.Helper
{
    public enum CommentType:int
    {
        None = 0,
        Comment = 1,
        PingTrack = 2,
        ContactPage = 3
    }
}
