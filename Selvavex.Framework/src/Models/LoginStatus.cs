/*
 * Login state stored as int, where 0 is Login.
 */
namespace Selvavex.Framework.Models
{
	public enum LoginStatus : int
	{
		Login = 0,
		Logout = 1
	}
}
