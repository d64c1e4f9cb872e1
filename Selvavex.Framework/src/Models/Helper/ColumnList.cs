using System.Collections.Specialized;
using System.Xml.Serialization;
using Selvavex.Framework.CacheManger;
using Selvavex.Framework.Models.Helper;

namespace Selvavex.Framework.Models.Helper
{
	/// <summary>
	/// ColumnList
	/// </summary>
    public class ColumnList : System.Collections.Generic.List<Post>,IColumnList
	{
		private StringCollection columns;
        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnList"/> class.
        /// </summary>
        public ColumnList()
		{
			columns = new StringCollection();
		}
		#region ColumnList method

        /// <summary>
        /// Adds the children column.
        /// </summary>
        /// <param name="column">The column.</param>
		public void AddChildrenColumn(string column)
		{
			columns.Add(column);
		}
        /// <summary>
        /// 获取栏目
        /// </summary>
        /// <value>The columns.</value>
		public StringCollection Columns
		{
			get
			{
				return  columns;
			}
		}
		#endregion
	} 
}
