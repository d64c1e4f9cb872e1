/*
 * Groups a province, city and county; all three properties are private.
 */
using System.Web;

namespace Selvavex.Framework.Models
{
	public struct Address
    {
		private string Provionce
		{
			get;
			set;
		}
		private string City
		{
			get;
			set;
		}
		private string County
		{
			get;
			set;
		}
    }
}
