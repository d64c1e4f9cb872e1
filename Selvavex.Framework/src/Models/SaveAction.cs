/*
 * The kind of change a save made; None is 0.
 */
namespace Selvavex.Framework.Models
{
	public enum SaveAction
	{
		None,
		Insert,
		Update,
		Delete
	}
}
