/*
 * Sets and clears the forms-authentication cookie behind an interface, so callers do not depend on
 * the static API.
 */
using System.Web;
using System.Web.Security;
using Selvavex.Framework.Memberships;

namespace Selvavex.Framework.Controllers
{
	public interface IFormsAuthentication
	{
		void SetAuthCookie(string userName, bool createPersistentCookie);
		void SignOut();
	}
}
