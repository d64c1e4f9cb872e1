/*
 * Gender values, with 0 meaning unknown; stored as int.
 */
namespace Selvavex.Framework.Models
{
	public enum GenderEnum : int
	{
		Unknown = 0,
		Male = 1,
		Female = 2
	}
}
