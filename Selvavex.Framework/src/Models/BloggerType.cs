/*
 * Kinds of blogger, stored as int values 1 and 2.
 */
namespace Selvavex.Framework.Models
{
    public enum BloggerType : int
    {
        Authoring = 1,
        Translator= 2
    }
}
