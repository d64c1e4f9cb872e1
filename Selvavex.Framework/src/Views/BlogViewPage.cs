/*
 * Gives blog views a typed Blogger model through the blogger property.
 */
using System.Web.Mvc;
using Selvavex.Framework.Models;

namespace Selvavex.Framework.Views
{
	public class BlogViewPage : ViewPage<Blogger>
	{
		public Blogger blogger {
			get { return this.ViewData.Model; }
		}
	}
}
