using System;
using System.Configuration.Provider;
using System.Web.Profile;
using System.Web;
using System.Web.Security;

namespace Selvavex.Framework.Memberships
{
    #region MembershipApplicationScope
    /// <summary>
    /// 通过application名来划分用户集合
    /// 每个存储过程必须传入@ApplicationName参数来指定用户属于假想多用户的世界中的哪一个
    /// The application name is one value for the whole process, so one scope at a time holds it:
    /// a request that opens a scope waits until the scope of another has been disposed.
    /// </summary>
    public sealed class MembershipApplicationScope : IDisposable
    {
        static readonly object sync = new object();
        string currentApplicationName;

        /// <summary>
        /// Private ctor，defeat instance creation
        /// </summary>
        private MembershipApplicationScope() { }

        /// <summary>
        /// Set the application name to use for membership operations
        /// </summary>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        public static MembershipApplicationScope SetApplicationName(string applicationName)
        {
            System.Threading.Monitor.Enter(sync);
            MembershipApplicationScope scope = new MembershipApplicationScope();
            scope.currentApplicationName = Membership.ApplicationName;

            Roles.ApplicationName = applicationName;
            Membership.ApplicationName = applicationName;

            return scope;
        }

        /// <summary>
        /// Implements IDisposable.Dispose to restore the default application name 
        /// when this object goes out of scope.
        /// </summary>
        public void Dispose()
        {
            Roles.ApplicationName = currentApplicationName;
            Membership.ApplicationName = currentApplicationName;
            System.Threading.Monitor.Exit(sync);
        }

    }
    #endregion
}
