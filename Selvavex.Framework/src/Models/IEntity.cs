/*
 * Gives entities a read-only string Id; IPageableList requires its items to have one.
 */
namespace Selvavex.Framework.Models
{
	public interface IEntity
	{
		string Id { get;}

	}
}
