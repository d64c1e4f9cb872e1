/*
 * Evaluates an expression against an object and returns the result as text.
 */
namespace Selvavex.Framework.Extensions
{
    public interface ITextExpression
    {
        string Eval(object o);
    }
}
