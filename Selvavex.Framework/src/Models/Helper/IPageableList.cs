/*
 * A list page with its index, size, totals, next and previous state, and navigation URLs. Items
 * must implement IEntity, and only HomeUrl is settable.
 */
using System.Collections.Generic;


namespace Selvavex.Framework.Models.Helper
{
	public interface IPageableList<TYPE> : IList<TYPE> where TYPE:IEntity
	{
		int PageIndex { get; }
		int PageSize { get; }
		int TotalPageCount { get; }
		int TotalItemCount { get; }
		bool Next { get; }
		bool Previous { get; }
		string LastUrl { get; }
		string FirstUrl { get; }
		string NextUrl { get; }
		string PreviousUrl { get; }
		string HomeUrl { get; set; }
	}
}
