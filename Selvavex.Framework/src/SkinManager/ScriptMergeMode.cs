/*
 * Whether scripts are merged; DontMerge is the default value 0.
 */
namespace Selvavex.Framework.SkinManager
{
	public enum ScriptMergeMode
	{
		DontMerge,
		Merge
	}
}
