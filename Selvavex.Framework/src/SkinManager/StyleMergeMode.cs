/*
 * Style merge placement; None is the default value 0.
 */
namespace Selvavex.Framework.SkinManager
{
	public enum StyleMergeMode
	{
		None,
		MergedAfter,
		MergedFirst
	}
}
