/*
 * Where content is served. None takes 0 implicitly, and the others are numbered from 1.
 */
namespace Selvavex.Framework.Models
{
    public enum ServingLocation:int
    {
		None,
        SinglePost = 1,
        PostList = 2,
        SinglePage = 3,
        Feed = 4,
        Email = 5,
        Other = 6
    }
}
