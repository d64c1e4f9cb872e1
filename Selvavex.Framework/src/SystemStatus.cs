/*
 * Install state returned by GetSystemStatus, which Cacher passes straight through from its
 * provider.
 */
namespace Selvavex.Framework
{
	public enum SystemStatus:int
	{
		None= 0,
		NeedsUpgrade = 1, 
		NeedsRepair = 2, 
		NeedsInstalltion= 3,
		Complete = 4
	}
}
