/*
 * Lists the users in a blog's Authors or Administrators role. Each role query runs under the
 * blog's application name, formatted as Host/SubFolder, for example "myhost/alice".
 */
using Selvavex.Framework.Models;

namespace Selvavex.Framework.Memberships
{
    public static class BloggerExtensions
    {
        public static string[] GetAuthors(this Blogger blogger)
        {
            var scope = MembershipApplicationScope.SetApplicationName(GetApplicationName(blogger));
            using (scope)
            {
                return System.Web.Security.Roles.GetUsersInRole("Authors");
            }
        }

        public static string[] GetAdministrators(this Blogger blogger)
        {
            var scope = MembershipApplicationScope.SetApplicationName(GetApplicationName(blogger));
            using (scope)
            {
                return System.Web.Security.Roles.GetUsersInRole("Administrators");
            }
        }


        /// <summary>
        /// Must produce the same name as MembershipExtensions.GetApplicationName, or roles created
        /// under that name would not be found here.
        /// </summary>
        internal static string GetApplicationName(Blogger blogger)
        {
            return string.Format("{0}/{1}", blogger.Host, blogger.SubFolder);
        }
    }
}
