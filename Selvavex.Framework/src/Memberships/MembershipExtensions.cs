/*
 * Role checks for membership users, scoped either to one blog or to the host. Blog checks switch
 * the role provider's application name to Host/SubFolder for the duration of the call, while
 * IsHostAdmin uses the root application "/". The Live ID helpers delegate to the cache layer to
 * find a member by Live ID or to link one to it.
 */
using Selvavex.Framework.Models;
using System.Web.Security;
using Selvavex.Framework.CacheManger;

namespace Selvavex.Framework.Memberships
{
    public static class MembershipExtensions
    {
        public static bool IsUserInRole(this MembershipUser User, string roleName, Blogger blogger)
        {
            var scope = MembershipApplicationScope.SetApplicationName(GetApplicationName(blogger));
            using (scope)
            {
                return Roles.IsUserInRole(User.UserName, roleName);
            }
        }

        public static bool IsBloggerAdmin(this MembershipUser User, Blogger blogger)
        {
            return IsUserInRole(User, "Administrators", blogger);
        }

        public static bool IsBloggerAuthor(this MembershipUser User, Blogger blogger)
        {
            return IsUserInRole(User, "Authors", blogger);
        }

        /// <summary>
        /// Host administrators live in the root application, separate from the roles of any blog.
        /// </summary>
        public static bool IsHostAdmin(this MembershipUser User)
        {
            var scope = MembershipApplicationScope.SetApplicationName("/");
            using (scope)
            {
                return System.Web.Security.Roles.IsUserInRole(User.UserName, "HostAdmins");
            }
        }

        public static MembershipUser GetUserByLiveId(this WindowsLiveLogin wll, string guid)
        {
            return Cacher.Current.GetUserByLiveID(guid);
        }

        public static bool AssociationWithLiveID(this WindowsLiveLogin wll, string username, string guid)
        {
            Cacher.Current.AssociationWithLiveID(username, guid);
            // Returns true whenever the cache call returns without throwing.
            return true;
        }


        internal static string GetApplicationName(Blogger blogger)
        { 
            return string.Format("{0}/{1}", blogger.Host , blogger.SubFolder);
        }
    }
}
