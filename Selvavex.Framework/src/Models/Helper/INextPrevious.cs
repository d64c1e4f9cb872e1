/*
 * Holds a post's neighbouring posts and a column name, all settable.
 */
namespace Selvavex.Framework.Models.Helper
{
	public interface INextPrevious
	{
		Post Next { get; set;}
		Post Previous { get; set; }
		string ColumnName { get; set; }
	}

}
