/*
 * Implements ASP.NET membership over the stored procedures wrapped by SelvavexSqlHelper, and keeps
 * each password as a Base64 SHA-256 hash of a random salt followed by the UTF-16 password.
 * Initialize must run first, since it reads the connection string and the limits that the other
 * members report. CreateUser and ChangePassword make a fresh salt with CreateSalt and hash through
 * EncodePassword. ValidateUser and ChangePassword go through CheckPassword, which rehashes the
 * given password with the stored salt and compares the two. Only creating, reading, validating and
 * changing a password are supported; the other members throw NotSupportedException.
 */
using System;
using System.Web;
using System.Configuration;
using System.Collections.Specialized;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Web.Security;
using System.Globalization;
using Selvavex.Framework.SqlServer.Data;

namespace Selvavex.Framework.SqlServer.Memberships
{
    /// <summary>
    /// Selvavex的会员提供者
    /// One set of users for the whole site: the membership procedures take no application name.
    /// Passwords are stored salted and hashed (SHA-256); the procedures store what they are given.
    /// </summary>
    public class SelvavexMembershipProvider : MembershipProvider
    {
        /// <summary>
        /// Format code passed to the create and set-password procedures with each hash; it has the
        /// same value as MembershipPasswordFormat.Hashed, which PasswordFormat reports.
        /// </summary>
        private const int HashedPasswordFormat = 1;

        /// <summary>
        /// Defaults to the root; only the ApplicationName property reads or writes it, and no
        /// procedure call here passes it.
        /// </summary>
        private string applicationName = "/";
        private string connectionString;
        /// <summary>
        /// Filled by Initialize from config, with defaults of 6, 0, 5 and 10 for length,
        /// non-alphanumeric count, attempt count and window; the length is checked by CreateUser
        /// and ChangePassword, and the attempt count and window go to the update procedure in
        /// ValidateUser.
        /// </summary>
        private int minRequiredPasswordLength;
        private int minRequiredNonAlphanumericCharacters;
        private bool requiresUniqueEmail;
        private int maxInvalidPasswordAttempts;
        private int passwordAttemptWindow;

        /// <summary>
        /// Initializes the provider.
        /// 初始化服务提供者
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            // ProviderBase.Initialize rejects an empty name, so a default is put in first.
            if (string.IsNullOrEmpty(name))
            {
                name = "SelvavexMembershipProvider";
            }

            base.Initialize(name, config);
            string connectionStringName = config["connectionStringName"];
            // A missing key fails with HttpException; a key that names no connection string, or
            // one with an empty value, fails with the plain Exception below.
            if (string.IsNullOrEmpty(connectionStringName))
            {
                throw new HttpException(string.Format(CultureInfo.CurrentUICulture, "配置中缺少以下项:{0}", "connectionStringName"));
            }
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[connectionStringName];
            this.connectionString = settings != null ? settings.ConnectionString : null;
            if (string.IsNullOrEmpty(this.connectionString))
            {
                throw new Exception(string.Format(CultureInfo.CurrentUICulture, "以下项缺失:{0}", new object[] { connectionStringName }));
            }
            // The key is removed once used; the keys read below stay in config.
            config.Remove("connectionStringName");

            if (!string.IsNullOrEmpty(config["applicationName"]))
            {
                applicationName = config["applicationName"];
            }
            // Each limit falls back to its default only when the key is absent; a present but
            // non-numeric value makes int.Parse throw FormatException, and a too-large one
            // OverflowException.
            minRequiredPasswordLength = ReadInt(config, "minRequiredPasswordLength", 6);
            minRequiredNonAlphanumericCharacters = ReadInt(config, "minRequiredNonalphanumericCharacters", 0);
            maxInvalidPasswordAttempts = ReadInt(config, "maxInvalidPasswordAttempts", 5);
            passwordAttemptWindow = ReadInt(config, "passwordAttemptWindow", 10);
            // An absent key means true; otherwise bool.Parse accepts only true or false in any
            // case and throws FormatException on anything else, a blank value included.
            requiresUniqueEmail = config["requiresUniqueEmail"] == null || bool.Parse(config["requiresUniqueEmail"]);
        }

        private static int ReadInt(NameValueCollection config, string key, int defaultValue)
        {
            // Parsed with the invariant culture, so the config text reads the same whatever the
            // server's culture.
            return config[key] == null ? defaultValue : int.Parse(config[key], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The application the callers scope roles by; users themselves are shared by all.
        /// </summary>
        public override string ApplicationName
        {
            get { return applicationName; }
            set { applicationName = value; }
        }

        public override int MinRequiredPasswordLength
        {
            get { return minRequiredPasswordLength; }
        }

        public override int MinRequiredNonAlphanumericCharacters
        {
            get { return minRequiredNonAlphanumericCharacters; }
        }

        public override bool RequiresUniqueEmail
        {
            get { return requiresUniqueEmail; }
        }

        public override int MaxInvalidPasswordAttempts
        {
            get { return maxInvalidPasswordAttempts; }
        }

        public override int PasswordAttemptWindow
        {
            get { return passwordAttemptWindow; }
        }

        public override MembershipPasswordFormat PasswordFormat
        {
            // Always Hashed, matching the format code stored with each password; reset, retrieval
            // and question-and-answer are all reported as off.
            get { return MembershipPasswordFormat.Hashed; }
        }

        public override bool EnablePasswordReset
        {
            get { return false; }
        }

        public override bool EnablePasswordRetrieval
        {
            get { return false; }
        }

        public override bool RequiresQuestionAndAnswer
        {
            get { return false; }
        }

        public override string PasswordStrengthRegularExpression
        {
            get { return string.Empty; }
        }

        #region MembershipProvider 成员

        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
        {
            // The checks run in order and the first that fails sets the status; no row is written
            // in any of these cases.
            if (string.IsNullOrEmpty(username))
            {
                status = MembershipCreateStatus.InvalidUserName;
                return null;
            }
            // With the default minimum of 6, a five-character password stops here with
            // InvalidPassword; null counts as invalid too.
            if (password == null || password.Length < MinRequiredPasswordLength)
            {
                status = MembershipCreateStatus.InvalidPassword;
                return null;
            }
            // The name is checked before the email, so a request that clashes on both reports
            // DuplicateUserName.
            if (GetUser(username, false) != null)
            {
                status = MembershipCreateStatus.DuplicateUserName;
                return null;
            }
            // The email is checked only when RequiresUniqueEmail is set; any non-empty user name
            // found for it means the email is taken.
            if (RequiresUniqueEmail && !string.IsNullOrEmpty(GetUserNameByEmail(email)))
            {
                status = MembershipCreateStatus.DuplicateEmail;
                return null;
            }

            // Each user gets a fresh salt, and the same salt string is stored and hashed with so
            // CheckPassword can rehash later; one UTC instant is passed for both date arguments.
            string salt = CreateSalt();
            DateTime now = DateTime.UtcNow;
            Guid? userId;
            int count = SelvavexSqlHelper.MembershipCreateUser(username, EncodePassword(password, salt), salt, email,
                passwordQuestion, passwordAnswer, isApproved, now, now, RequiresUniqueEmail, HashedPasswordFormat, out userId);
            // A non-positive count from the procedure is reported as ProviderError and no user is
            // returned.
            if (count <= 0)
            {
                status = MembershipCreateStatus.ProviderError;
                return null;
            }
            status = MembershipCreateStatus.Success;
            // The user is read back from the database rather than built here, so the result holds
            // what was stored.
            return GetUser(username, false);
        }

        /// <summary>
        /// Checks the password and records the attempt, which may lock the user out.
        /// </summary>
        public override bool ValidateUser(string username, string password)
        {
            bool found;
            bool isApproved;
            bool isLockedOut;
            bool correct = CheckPassword(username, password, out found, out isApproved, out isLockedOut);
            // Unknown users, an empty name or a null password return false without any attempt
            // being recorded.
            if (!found)
            {
                return false;
            }
            DateTime now = DateTime.UtcNow;
            // Each attempt on an existing user is recorded with whether it was correct, together
            // with the attempt limit and window the procedure uses for lockout.
            SelvavexSqlHelper.MembershipUpdateUserInfo(username, correct, true, MaxInvalidPasswordAttempts,
                PasswordAttemptWindow, now, now, now);
            // The approval and lock flags are those read before this attempt was recorded; a
            // correct password still fails for an unapproved or locked user.
            return correct && isApproved && !isLockedOut;
        }

        public override MembershipUser GetUser(string username, bool userIsOnline)
        {
            // The current UTC time and userIsOnline go to the procedure; only the first row is
            // used, and the reader is disposed before returning.
            using (IDataReader reader = SelvavexSqlHelper.MembershipGetUserByName(username, DateTime.UtcNow, userIsOnline))
            {
                if (reader.Read())
                {
                    return DataHelper.LoadUserFromReader(reader);
                }
                return null;
            }
        }

        public override string GetUserNameByEmail(string email)
        {
            object name = SelvavexSqlHelper.MembershipGetUserByEmail(email);
            // The as cast yields null for any result that is not a string, which CreateUser's
            // empty check treats as no match.
            return name as string;
        }

        public override bool ChangePassword(string username, string oldPassword, string newPassword)
        {
            bool found;
            bool isApproved;
            bool isLockedOut;
            // A wrong old password, an unknown user or a locked account returns false before the
            // new password is looked at.
            if (!CheckPassword(username, oldPassword, out found, out isApproved, out isLockedOut) || isLockedOut)
            {
                return false;
            }
            // The length is checked only after the old password is verified, and a short new
            // password throws instead of returning false.
            if (newPassword == null || newPassword.Length < MinRequiredPasswordLength)
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "密码长度至少为{0}", MinRequiredPasswordLength), "newPassword");
            }
            // A new salt is stored together with the new hash, so the stored pair always belongs
            // together.
            string salt = CreateSalt();
            // True when the procedure reports at least one row changed.
            return SelvavexSqlHelper.MembershipSetPassword(username, EncodePassword(newPassword, salt), salt, DateTime.UtcNow, HashedPasswordFormat) > 0;
        }

        #endregion

        /// <summary>
        /// Compares the password with the stored hash; found tells whether the user exists.
        /// </summary>
        private bool CheckPassword(string username, string password, out bool found, out bool isApproved, out bool isLockedOut)
        {
            found = false;
            isApproved = false;
            isLockedOut = false;
            // All out flags stay false on this early return and when no row is found.
            if (string.IsNullOrEmpty(username) || password == null)
            {
                return false;
            }
            string stored;
            string salt;
            // Reads the stored hash, salt and the approval and lock flags from the first row only.
            using (IDataReader reader = SelvavexSqlHelper.MembershipGetPasswordWithFormat(username, false, DateTime.UtcNow))
            {
                if (!reader.Read())
                {
                    return false;
                }
                found = true;
                stored = DataHelper.ReadString(reader, "Password");
                salt = DataHelper.ReadString(reader, "PasswordSalt");
                isApproved = DataHelper.ReadBoolean(reader, "IsApproved");
                isLockedOut = DataHelper.ReadBoolean(reader, "IsLockedOut");
            }
            // Compares Base64 strings: the same salt and password always give the same hash text.
            return stored == EncodePassword(password, salt);
        }

        private static string CreateSalt()
        {
            // 16 random bytes become a 24-character Base64 string, which is what is stored as
            // PasswordSalt.
            byte[] salt = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            return Convert.ToBase64String(salt);
        }

        private static string EncodePassword(string password, string salt)
        {
            // Hashes the salt bytes followed by the password's UTF-16 bytes. Example: a 16-byte
            // salt plus "abc" (6 bytes) makes 22 input bytes, and the 32-byte SHA-256 digest
            // becomes 44 Base64 characters.
            byte[] saltBytes = Convert.FromBase64String(salt ?? "");
            byte[] passwordBytes = Encoding.Unicode.GetBytes(password);
            byte[] all = new byte[saltBytes.Length + passwordBytes.Length];
            Buffer.BlockCopy(saltBytes, 0, all, 0, saltBytes.Length);
            Buffer.BlockCopy(passwordBytes, 0, all, saltBytes.Length, passwordBytes.Length);
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(all));
            }
        }

        #region Not supported

        /// <summary>
        /// Every member from here on throws NotSupportedException, lookup by provider key included,
        /// so callers must use the name-based GetUser.
        /// </summary>
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
        {
            throw new NotSupportedException();
        }

        public override bool DeleteUser(string username, bool deleteAllRelatedData)
        {
            throw new NotSupportedException();
        }

        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            throw new NotSupportedException();
        }

        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            throw new NotSupportedException();
        }

        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
        {
            throw new NotSupportedException();
        }

        public override int GetNumberOfUsersOnline()
        {
            throw new NotSupportedException();
        }

        public override string GetPassword(string username, string answer)
        {
            throw new NotSupportedException();
        }

        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
        {
            throw new NotSupportedException();
        }

        public override string ResetPassword(string username, string answer)
        {
            throw new NotSupportedException();
        }

        public override bool UnlockUser(string userName)
        {
            throw new NotSupportedException();
        }

        public override void UpdateUser(MembershipUser user)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
