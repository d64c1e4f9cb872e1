/*
 * Internal post list that also carries a collection of column names.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Selvavex.Framework.Models.Helper
{
	interface IColumnList:IList<Post>
	{
		StringCollection Columns
		{
			get;
		}
	}
}
