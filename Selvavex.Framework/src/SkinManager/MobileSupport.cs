/*
 * Mobile capability levels; None is the default value 0.
 */
namespace Selvavex.Framework.SkinManager
{
	public enum MobileSupport
	{
		None,
		Supported,
		MobileOnly
	}
}
