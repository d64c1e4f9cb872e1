using System;
using System.Collections.Generic;
using System.Web;
using System.Configuration;
using System.Collections.Specialized;
using System.Data;
using System.Web.Security;
using System.Configuration.Provider;
using System.Globalization;
using Selvavex.Framework.SqlServer.Data;

namespace Selvavex.Framework.SqlServer.Memberships
{
    /// <summary>
    /// Selvavex的角色提供者
    /// </summary>
    public class SelvavexRoleProvider : RoleProvider
    {
        /// <summary>
        /// Initializes the provider.
        /// 初始化服务提供者
        /// </summary>
        /// <param name="name">The friendly name of the provider.</param>
        /// <param name="config">A collection of the name/value pairs representing
        /// the provider-specific attributes specified in the configuration for
        /// this provider.</param>
        /// <exception cref="T:System.InvalidOperationException">
        /// An attempt is made to call 
        /// <see cref="M:System.Configuration.Provider.ProviderBase.Initialize(System.String,System.Collections.Specialized.NameValueCollection)"></see> on a provider after the provider 
        /// has already been initialized.
        /// </exception>
        public override void Initialize(string name, NameValueCollection config)
        {
            // A null or empty name falls back to "SelvavexRoleProvider" because the base
            // Initialize requires a non-empty name.
            if (string.IsNullOrEmpty(name))
            {
                name = "SelvavexRoleProvider";
            }

            // The base class throws InvalidOperationException on a second Initialize call, so this
            // check runs before any connection string is read.
            base.Initialize(name, config);
            string connectionStringName = config["connectionStringName"];
            if (string.IsNullOrEmpty(connectionStringName))
            {
                throw new HttpException(string.Format(CultureInfo.CurrentUICulture, "配置中缺少以下项:{0}", "connectionStringName"));
            }
            // An unknown connection string name yields null settings; both that and an empty
            // connection string end in the exception below.
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[connectionStringName];
            this.connectionString = settings != null ? settings.ConnectionString : null;
            if (string.IsNullOrEmpty(this.connectionString))
            {
                throw new Exception(string.Format(CultureInfo.CurrentUICulture, "以下项缺失:{0}", new object[] { connectionStringName }));
            }
            // The key is removed after it has been read, so only the provider-specific attributes
            // handled here are consumed from the config collection.
            config.Remove("connectionStringName");
        }


        /// <summary>
        /// Gets or sets the name of the application to store and retrieve role information for.
        /// </summary>
        /// <returns>
        /// The name of the application to store and retrieve role information for.
        /// </returns>
        public override string ApplicationName
        {
            get
            {
                return applicationName;
            }
            set
            {
                applicationName = value;
            }
        }

        /// <summary>
        /// Defaults to "/" until ApplicationName is set, and every data call is scoped by this
        /// value.
        /// </summary>
        private string applicationName = "/";

        private string connectionString;

        #region RoleProvider 成员

        /// <summary>
        /// Adds the specified user names to the specified roles for the configured applicationName.
        /// </summary>
        /// <param name="usernames">A string array of user names to be added to the specified roles.</param>
        /// <param name="roleNames">A string array of the role names to add the specified user names to.</param>
        public override void AddUsersToRoles(string[] usernames, string[] roleNames)
        {
            // The arrays are joined into one comma-separated string each, e.g. {"ann","bob"}
            // becomes "ann,bob"; a user name containing a comma would therefore be read as two
            // names.
            string usernamesString = string.Join(",", usernames);
            string roleNamesString = string.Join(",", roleNames);
            SelvavexSqlHelper.UsersInRolesAddUsersToRoles(this.ApplicationName, usernamesString, roleNamesString, DateTime.UtcNow.ToUniversalTime());
        }

        /// <summary>
        /// Adds a new role to the data source for the configured applicationName.
        /// </summary>
        /// <param name="roleName">The name of the role to create.</param>
        /// <exception cref="T:System.Configuration.Provider.ProviderException">
        /// <paramref name="roleName"/> already is defined in the data source for the application.
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">
        /// <paramref name="roleName"/> is null.
        /// </exception>
        /// <exception cref="T:System.ArgumentException">
        /// 	<paramref name="roleName"/> is an empty string ("") or contains a comma.-or-
        ///                     <paramref name="roleName"/> is greater than 512 characters.
        /// </exception>
        public override void CreateRole(string roleName)
        {
            if (roleName == null)
            {
                throw new ArgumentNullException("roleName", "Role is null.");
            }
            if (roleName.Length == 0)
            {
                throw new ArgumentException("Cannot create an empty role name.", "roleName");
            }
            // Role lists are passed to the database as one comma-joined string, so a comma inside
            // a name would split it into two roles.
            if (roleName.Contains(","))
            {
                throw new ArgumentException("Role cannot contain a comma.", "roleName");
            }
            // The limit is 512 characters, so a 512-character name is accepted and 513 is rejected.
            if (roleName.Length > 512)
            {
                throw new ArgumentException("Role name is too long.", "roleName");
            }
            // The helper is expected to report one affected row for a new role; any other count,
            // such as zero for a name that already exists, becomes a ProviderException.
            int count = SelvavexSqlHelper.RolesCreateRole(this.ApplicationName, roleName);
            if (count != 1)
            {
                throw new ProviderException();
            }
        }

        /// <summary>
        /// Removes a role from the data source for the configured applicationName.
        /// </summary>
        /// <param name="roleName">The name of the role to delete.</param>
        /// <param name="throwOnPopulatedRole">If true, throw an exception if <paramref name="roleName"/> has one or more members and do not delete <paramref name="roleName"/>.</param>
        /// <exception cref="T:System.NotSupportedException">
        /// This provider does not support deleting roles.</exception>
        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
        {
            // Role deletion is not supported; the call always throws, whatever
            // throwOnPopulatedRole is.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets a list of users in the specified role for the configured applicationName.
        /// </summary>
        /// <param name="roleName">The name of the role to search for.</param>
        /// <param name="usernameToMatch">The user name to search for.</param>
        /// <exception cref="T:System.NotSupportedException">
        /// This provider does not support searching users in a role.</exception>
        public override string[] FindUsersInRole(string roleName, string usernameToMatch)
        {
            // Searching users in a role is not supported; the call always throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets a list of all the roles for the configured applicationName.
        /// </summary>
        /// <returns>
        /// A string array containing the names of all the roles stored in the data source for the configured applicationName.
        /// </returns>
        public override string[] GetAllRoles()
        {
            // The reader is disposed by the using block even if reading a row throws; the array is
            // built inside it, before disposal.
            using (IDataReader reader = SelvavexSqlHelper.RolesGetAllRoles(this.ApplicationName))
            {
                StringCollection col = new StringCollection();

                while (reader.Read())
                {
                    // Only the first column of each row is read; a NULL value there makes
                    // GetString throw.
                    col.Add(reader.GetString(0));
                }
                string[] array = new string[col.Count];
                col.CopyTo(array, 0);
                return array;
            }
        }

        /// <summary>
        /// Gets a list of the roles that a specified user is in for the configured applicationName.
        /// </summary>
        /// <param name="username">The user to return a list of roles for.</param>
        /// <returns>
        /// A string array containing the names of all the roles that the specified user is in for the configured applicationName.
        /// </returns>
        public override string[] GetRolesForUser(string username)
        {
            // Names are collected first and then copied into an array of exactly the right size;
            // with no rows the result is an empty array, never null.
            StringCollection col = new StringCollection();
            using (IDataReader reader = SelvavexSqlHelper.UsersInRolesGetRolesForUser(this.ApplicationName, username))
            {
                while (reader.Read())
                {
                    col.Add(reader.GetString(0));
                }
            }

            string[] array = new string[col.Count];
            col.CopyTo(array, 0);
            return array;
        }

        /// <summary>
        /// Gets a list of users in the specified role for the configured applicationName.
        /// </summary>
        /// <param name="roleName">The name of the role to get the list of users for.</param>
        /// <returns>
        /// A string array containing the names of all the users who are members of the specified role for the configured applicationName.
        /// </returns>
        public override string[] GetUsersInRole(string roleName)
        {
            StringCollection col = new StringCollection();
            using (IDataReader reader = SelvavexSqlHelper.UsersInRolesGetUsersInRoles(this.ApplicationName, roleName))
            {
                while (reader.Read())
                {
                    col.Add(reader.GetString(0));
                }
            }
            string[] array = new string[col.Count];
            col.CopyTo(array, 0);
            return array;
        }

        /// <summary>
        /// Gets a value indicating whether the specified user is in the specified role for the configured applicationName.
        /// </summary>
        /// <param name="username">The user name to search for.</param>
        /// <param name="roleName">The role to search in.</param>
        /// <returns>
        /// true if the specified user is in the specified role for the configured applicationName; otherwise, false.
        /// </returns>
        public override bool IsUserInRole(string username, string roleName)
        {
            int count = SelvavexSqlHelper.UsersInRolesIsUserInRole(this.ApplicationName, username, roleName);
            // Only a count of exactly one means membership; zero or any other value returns false.
            return (1 == count);
        }

        /// <summary>
        /// Removes the specified user names from the specified roles for the configured applicationName.
        /// </summary>
        /// <param name="usernames">A string array of user names to be removed from the specified roles.</param>
        /// <param name="roleNames">A string array of role names to remove the specified user names from.</param>
        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
        {
            // Uses the same comma-joined format as AddUsersToRoles, so the same comma restriction
            // applies to names.
            string usernamesString = string.Join(",", usernames);
            string roleNamesString = string.Join(",", roleNames);
            SelvavexSqlHelper.UsersInRolesRemoveUsersFromRoles(this.ApplicationName, usernamesString, roleNamesString);
        }

        /// <summary>
        /// Gets a value indicating whether the specified role name already exists in the role data source for the configured applicationName.
        /// </summary>
        /// <param name="roleName">The name of the role to search for in the data source.</param>
        /// <returns>
        /// true if the role name already exists in the data source for the configured applicationName; otherwise, false.
        /// </returns>
        public override bool RoleExists(string roleName)
        {
            // Any positive count counts as existing, unlike IsUserInRole, which requires exactly
            // one.
            return SelvavexSqlHelper.RolesRoleExists(this.ApplicationName, roleName) > 0;
        }

        #endregion
    }
}
