/*
 * Cacher moves an entry from Short to Medium to Long as its reads pass 10 and 20.
 */
namespace Selvavex.Framework.CacheManger
{
    public enum CacheDuration
    {
        None = 0,
        Short = 10,
        Medium = 20,
        Long = 30
    }
}
