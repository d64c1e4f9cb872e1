/*
 * Converts rows from an IDataReader into membership users and blog model objects (blogs, comments,
 * date archives, tags, posts) and builds SqlParameter objects for commands. Every column is read
 * through a Read* helper, which returns a fixed default (zero, false, null, Guid.Empty,
 * IPAddress.None or NullValue.NullDateTime) when the value is DBNull or the column is absent from
 * the row. The Load* methods read only the current row, so the caller must already have advanced
 * the reader; GetMaxItems is the one method that advances it itself. The CheckNull overloads turn
 * NullValue sentinels back into null, or null into an empty string, before values are written
 * back.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Net;
using System.Globalization;
using System.Web.Security;
using Selvavex.Framework.SkinManager;
using Selvavex.Framework.Models;
using Selvavex.Framework.Models.Helper;

namespace Selvavex.Framework.SqlServer.Data
{
    /// <summary>
    /// Holds no state, so members can be called in any order; the only ordering rule is the reader
    /// position each reader-based method expects.
    /// </summary>
    internal static class DataHelper
    {
        #region SqlMemberships

        /// <summary>
        /// The user is attached to the name of the configured default membership provider. Each
        /// date passes through ToLocalTime, so a missing date (NullValue.NullDateTime) is treated
        /// as UTC and may be shifted, leaving a value that no longer equals NullValue.NullDateTime.
        /// </summary>
        internal static MembershipUser LoadUserFromReader(IDataReader reader)
        {
            return new MembershipUser(
                Membership.Provider.Name,
                ReadString(reader, "UserName"),
                ReadGuid(reader, "UserId"),
                ReadString(reader, "Email"),
                ReadString(reader, "PasswordQuestion"),
                ReadString(reader, "Comment"),
                ReadBoolean(reader, "IsApproved"),
                ReadBoolean(reader, "IsLockedOut"),
                ReadDate(reader, "CreateDate").ToLocalTime(),
                ReadDate(reader, "LastLoginDate").ToLocalTime(),
                ReadDate(reader, "LastActivityDate").ToLocalTime(),
                ReadDate(reader, "LastPasswordChangedDate").ToLocalTime(),
                ReadDate(reader, "LastLockoutDate").ToLocalTime());
        }

        #endregion

        #region Base Sql Implementation

        #region Load* Entity

        /// <summary>
        /// 从数据读取器读取博客的信息
        /// </summary>
        /// <param name="reader">数据读取器</param>
        /// <returns>博客信息</returns>
        internal static Blogger LoadBlogger(IDataReader reader)
        {
            Blogger blogger = new Blogger();
            // Numeric keys are stored on the model as strings, so a missing or DBNull BlogId
            // becomes "0" rather than null.
            blogger.Id = ReadInt32(reader, "BlogId").ToString();
            blogger.SubFolder = ReadString(reader, "Subfolder");
            blogger.SubTitle = ReadString(reader, "SubTitle");
            blogger.Title = ReadString(reader, "Title");

            blogger.TimeZoneId = ReadInt32(reader, "TimeZone");
            blogger.PageSize = ReadInt32(reader, "ItemCount");
            blogger.TrackingCode = ReadString(reader, "TrackingCode");
            blogger.PostCount = ReadInt32(reader, "PostCount");
            blogger.CommentCount = ReadInt32(reader, "CommentCount");
            blogger.PingTrackCount = ReadInt32(reader, "PingTrackCount");
            blogger.News = ReadString(reader, "News");
            blogger.CustomMetaTags = ReadString(reader, "CustomMetaTags");
            // Unlike the other dates, LastUpdated falls back to 1 January 2003 instead of
            // NullValue.NullDateTime when it is DBNull or missing.
            blogger.DateModified = ReadDate(reader, "LastUpdated", new DateTime(2003, 1, 1));


            blogger.Host = ReadString(reader, "Host");
            blogger.Author = ReadString(reader, "Owner");

            // The integer is cast straight to the enum, so a stored value with no matching member
            // is kept as an undefined enum value without error, and a missing column gives the
            // zero member.
            blogger.Type = (BloggerType)ReadInt32(reader, "BlogType");
            blogger.Flag = (BlogConfigFlags)ReadInt32(reader, "Flag");
            blogger.SourceRssUrl = ReadString(reader, "SourceRssUrl");
            blogger.CustomCssText = ReadString(reader, "CustomCssText");


            // The SkinID string is resolved to a skin object through SkinManager during every
            // load, so the lookup runs once per blog row.
            blogger.Skin = SkinManager.SkinManager.GetSkinByName(ReadString(reader, "SkinID"));
            return blogger;

        }

        /// <summary>
        /// 从数据库读取器里读取出评论的信息
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        internal static Comment LoadComment(IDataReader reader)
        {
            Comment comment = new Comment();

            comment.BlogId = ReadInt32(reader, "blogId").ToString();
            comment.PostId = ReadInt32(reader, "PostId").ToString();
            comment.Id = ReadInt32(reader, "ID").ToString();

            comment.Title = ReadString(reader, "Title");
            comment.Content = ReadString(reader, "Body");
            comment.Author = ReadString(reader, "Author");

            comment.Email = ReadString(reader, "Email");
            // A DBNull, missing or unparsable address becomes IPAddress.None instead of throwing.
            comment.IpAddress = ReadIpAddress(reader, "IpAddress");
            // As with the blog enums, Type and Status take whatever integer is stored, with 0 when
            // the column is DBNull or missing.
            comment.Type = (CommentType)ReadInt32(reader, "FeedbackType");
            comment.IsAnonymouse = ReadBoolean(reader, "IsAnonymouse");
            comment.IsBlogAuthor = ReadBoolean(reader, "IsBlogAuthor");
            comment.DateCreated = ReadDate(reader, "DateCreated");
            comment.DateModified = ReadDate(reader, "DateModified");
            comment.Status = (CommentStatusFlags)ReadInt32(reader, "StatusFlag");

            return comment;
        }

        /// <summary>
        /// 从数据读取器读取出日期归档
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        internal static DateArchiver LoadDateArchiver(IDataReader reader)
        {
            DateArchiver archiver = new DateArchiver();
            archiver.BlogId = ReadInt32(reader, "BlogId").ToString();
            // The stored parts are zero-padded into a fixed text form and parsed back, for example
            // year 2008, Month 3, Day 7 gives "2008/03/07". A missing Day column reads as 0,
            // giving "2008/03/00", and ParseExact then throws a FormatException that this method
            // does not catch.
            string date = string.Format(
                CultureInfo.InvariantCulture,
                "{0:0000}/{1:00}/{2:00}",
                ReadInt32(reader, "year"),
                ReadInt32(reader, "Month"),
                ReadInt32(reader, "Day"));
            archiver.ArchiverDate = DateTime.ParseExact(date, "yyyy/MM/dd",
                CultureInfo.InvariantCulture);
            archiver.Count = ReadInt32(reader, "Count");

            return archiver;
        }

        
        /// <summary>
        /// 从数据读取器读取出标签归档
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        internal static Tag LoadTag(IDataReader reader)
        {
            Tag tag = new Tag();
            // The title column must be present and non-null, because ReadString returns null in
            // those cases and Trim is called on the result.
            tag.Title = ReadString(reader, "title").Trim();
            tag.BlogId = ReadInt32(reader, "BlogId").ToString();
            tag.Count = ReadInt32(reader, "Count");
            tag.Description = ReadString(reader, "Description");
            tag.Id = ReadInt32(reader, "Id").ToString();

            return tag;
        }

        /// <summary>
        /// 从数据读取器读取出文章信息
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        internal static Post LoadPost(IDataReader reader)
        {
            Post post = new Post();

            post.BlogId = ReadInt32(reader, "BlogId").ToString();

            post.DateCreated = ReadDate(reader, "DateAdded");
            post.DateModified = ReadDate(reader, "DateUpdated");
            post.Id = ReadInt32(reader, "ID").ToString();
            post.AggViewCount = ReadInt32(reader, "AggCount");
            post.PageViewCount = ReadInt32(reader, "WebCount");
            post.Description = ReadString(reader, "Description");
            post.Slug = ReadString(reader, "Slug");
            // The explicit 0 matches the default used by the two-argument overload.
            post.FeedbackCount = ReadInt32(reader, "FeedBackCount", 0);
            post.Content = ReadString(reader, "Text");
            post.Title = ReadString(reader, "Title");
            post.Flag = (PostConfigFlags)ReadInt32(reader, "PostConfig", 0);
            post.Author = ReadString(reader, "Author");
            post.Score = ReadInt32(reader, "Score");
            post.Column = ReadString(reader, "Column");
            return post;
        }
        #endregion

        #region Read*

        /// <summary>
        /// 以给定的读取器和指定列名读取<see cref="System.Int32"/>值
        /// </summary>
        /// <param name="reader">数据读取器</param>
        /// <param name="columnName">列名</param>
        /// <returns>读取的<see cref="System.Int32"/>值</returns>
        public static int ReadInt32(IDataReader reader, string columnName)
        {
            // Delegates with a default of 0, so a DBNull or missing column cannot be told apart
            // from a stored zero.
            return ReadInt32(reader, columnName, 0);
        }

        /// <summary>
        /// 以给定的读取器和指定列名读取 <see cref="System.Int32"/> 值
        /// </summary>
        /// <param name="reader">数据读取器</param>
        /// <param name="columnName">列名</param>
        /// <returns>读取的<see cref="System.Int32"/>值</returns>
        /// <remarks>如果列值为 null 或无法正确读取返回 <paramref name="defaultValue"/></remarks>
        public static int ReadInt32(IDataReader reader, string columnName, int defaultValue)
        {
            try
            {
                // The reader's name indexer throws IndexOutOfRangeException for a column that is
                // not in the row, which is why that exception becomes the default. The unboxing
                // cast requires the value to be exactly Int32: a smallint or bigint column throws
                // InvalidCastException, which is not caught.
                if (reader[columnName] != DBNull.Value)
                    return (Int32)reader[columnName];
                return defaultValue;
            }
            catch (IndexOutOfRangeException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// 以给定的读取器和指定列名读取<see cref="System.Boolean"/>值
        /// </summary>
        /// <param name="reader">数据读取器</param>
        /// <param name="columnName">列名</param>
        /// <returns>读取的<see cref="System.Boolean"/>值，当列值为null时返回 <c>false</c> 值</returns>
        public static bool ReadBoolean(IDataReader reader, string columnName)
        {
            try
            {
                // The value must unbox as bool, which is how a SQL bit column arrives; DBNull and
                // a missing column both give false.
                if (reader[columnName] != DBNull.Value)
                    return (bool)reader[columnName];
                return false;
            }
            catch (IndexOutOfRangeException)
            {
                return false;
            }
        }

        /// <summary>
        /// 以给定的读取器和指定列名读取<see cref="System.Guid"/>值
        /// </summary>
        /// <param name="reader">数据读取器</param>
        /// <param name="columnName">列名</param>
        /// <returns>读取的<see cref="System.Guid"/>值，当列值为null时返回<c>Guid.Empty</c>值</returns>
        public static Guid ReadGuid(IDataReader reader, string columnName)
        {
            try
            {
                // The value must unbox as Guid, as a uniqueidentifier column does; DBNull and a
                // missing column both give Guid.Empty, the same value NullValue.IsNull treats as
                // null.
                if (reader[columnName] != DBNull.Value)
                    return (Guid)reader[columnName];
                return Guid.Empty;
            }
            catch (IndexOutOfRangeException)
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// 以给定的读取器和指定列名读取可为<see langword="null"/>的<see cref="System.Int32"/>值
        /// </summary>
        /// <param name="reader">数据读取器</param>
        /// <param name="columnName">列名</param>
        /// <returns>读取的可为<see langword="null"/>的<see cref="System.Int32"/>值</returns>
        public static int? ReadNullableInt(IDataReader reader, string columnName)
        {
            try
            {
                // Unlike ReadInt32, this keeps DBNull and a missing column distinct from zero by
                // returning null.
                if (reader[columnName] != DBNull.Value)
                    return (int)reader[columnName];
                return null;
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
        }

        /// <summary>
        /// 以给定的读取器和指定列名读取<see cref="System.String"/>值
        /// </summary>
        /// <param name="reader">数据读取器</param>
        /// <param name="columnName">列名</param>
        /// <returns>读取的<see cref="System.String"/>值</returns>
        public static string ReadString(IDataReader reader, string columnName)
        {
            try
            {
                // Only a string-typed column is accepted by the cast; DBNull and a missing column
                // both give null, never an empty string.
                if (reader[columnName] != DBNull.Value)
                    return (string)reader[columnName];
                return null;
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
        }

        /// <summary>
        /// 以给定的读取器和指定列名读取<see cref="System.Net.IPAddress"/>值
        /// </summary>
        /// <param name="reader">数据读取器</param>
        /// <param name="columnName">列名</param>
        /// <returns>读取的<see cref="System.Net.IPAddress"/>值</returns>
        public static IPAddress ReadIpAddress(IDataReader reader, string columnName)
        {
            try
            {
                // IPAddress.None is the broadcast address, so a stored broadcast address cannot be
                // told apart from a DBNull, missing or badly formatted one.
                if (reader[columnName] != DBNull.Value)
                    return IPAddress.Parse((string)reader[columnName]);
                return IPAddress.None;
            }
            catch (FormatException)
            {
                return IPAddress.None;
            }
            catch (IndexOutOfRangeException)
            {
                return IPAddress.None;
            }

        }

        /// <summary>
        /// 以给定的读取器和指定列名读取<see cref="System.Uri"/>值
        /// </summary>
        /// <param name="reader">数据读取器</param>
        /// <param name="columnName">列名</param>
        /// <returns>读取的<see cref="System.Uri"/>值，列值无法转换时返回 <c>null</c></returns>
        public static Uri ReadUri(IDataReader reader, string columnName)
        {
            try
            {
                // The Uri constructor throws UriFormatException, which derives from
                // FormatException and is therefore caught below; relative strings such as
                // "/post/1" also fail here and give null.
                if (reader[columnName] != DBNull.Value)
                    return new Uri((string)reader[columnName]);
                return null;
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// 以给定的读取器和指定列名读取<see cref="DateTime"/>值
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        /// <seealso cref="NullValue.NullDateTime"/>
        public static DateTime ReadDate(IDataReader reader, string columnName)
        {
            // The default is DateTime.MinValue through NullValue.NullDateTime, so callers test the
            // result with NullValue.IsNull.
            return ReadDate(reader, columnName, NullValue.NullDateTime);
        }

        /// <summary>
        /// 以给定的读取器和指定列名读取<see cref="DateTime"/>值
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        /// <seealso cref="NullValue.NullDateTime"/>
        public static DateTime ReadDate(IDataReader reader, string columnName, DateTime defaultValue)
        {
            try
            {
                // The value must unbox as DateTime, as SQL datetime columns do; other types throw
                // InvalidCastException, which is not caught.
                if (reader[columnName] != DBNull.Value)
                    return (DateTime)reader[columnName];
                return defaultValue;
            }
            catch (IndexOutOfRangeException)
            {
                return defaultValue;
            }
        }
        #endregion

        #region Data Manipulate Helper

        /// <summary>
        /// Because Value is declared as object, this always selects the (name, value) constructor
        /// with the type inferred from the value, even for a literal 0 that would otherwise bind to
        /// the SqlDbType overload.
        /// </summary>
        public static SqlParameter MakeInParam(string ParamName, object Value)
        {
            return new SqlParameter(ParamName, Value);
        }

        public static SqlParameter MakeOutParam(string ParamName, SqlDbType DbType, int Size)
        {
            // Passing null as the value together with Output direction makes MakeParam leave Value
            // unset.
            return MakeParam(ParamName, DbType, Size, ParameterDirection.Output, null);
        }

        public static SqlParameter MakeReturnValueParam()
        {
            // The caller reads the stored procedure's integer return code from this parameter's
            // Value after the command has run.
            SqlParameter p = new SqlParameter("@RETURN_VALUE", SqlDbType.Int);
            p.Direction = ParameterDirection.ReturnValue;
            return p;
        }

        public static SqlParameter MakeParam(string ParamName, SqlDbType DbType, Int32 Size,
                                             ParameterDirection Direction, object Value)
        {

            SqlParameter param;

            // A Size of zero or less uses the constructor without a size, leaving the provider's
            // default size for the type.
            if (Size > 0)
            {
                param = new SqlParameter(ParamName, DbType, Size);
            }
            else
            {
                param = new SqlParameter(ParamName, DbType);
            }

            param.Direction = Direction;
            // Value is skipped only for an Output parameter given null; any other direction,
            // including InputOutput, has Value assigned even when it is null.
            if (!(Direction == ParameterDirection.Output && Value == null))
            {
                param.Value = Value;
            }

            return param;
        }

        /// <summary>
        /// Maps the Int32.MinValue sentinel to null, so for example -2147483648 becomes null and 5
        /// stays 5.
        /// </summary>
        public static int? CheckNull(int obj)
        {
            if (NullValue.IsNull(obj))
                return null;
            else
                return obj;
        }

        /// <summary>
        /// Works in the opposite direction from the other overloads, turning null into an empty
        /// string rather than a sentinel into null.
        /// </summary>
        public static string CheckNull(string obj)
        {
            if (obj == null)
                return string.Empty;
            else
                return obj;
        }

        /// <summary>
        /// Both null and "" become null; whitespace such as " " is returned unchanged.
        /// </summary>
        public static string ReturnNullIfEmpty(string obj)
        {
            if (string.IsNullOrEmpty(obj))
                return null;
            else
                return obj;
        }

        /// <summary>
        /// Maps DateTime.MinValue, the NullDateTime sentinel, to null and leaves every other date
        /// as it is.
        /// </summary>
        public static DateTime? CheckNull(DateTime dateTime)
        {
            if (NullValue.IsNull(dateTime))
                return null;
            else
                return dateTime;
        }

        /// <summary>
        /// Returns object rather than Guid?, so a non-empty Guid comes back boxed and Guid.Empty
        /// comes back as null.
        /// </summary>
        public static object CheckNull(Guid guid)
        {
            if (NullValue.IsNull(guid))
                return null;
            else
                return guid;
        }

        #endregion

        /// <summary>
        /// Calls Read once and ignores its result, then reads TotalRecords from that row, so the
        /// current result set must contain at least one row; a missing or DBNull column gives 0.
        /// </summary>
        internal static int GetMaxItems(IDataReader reader)
        {
            reader.Read();
            return ReadInt32(reader, "TotalRecords");
        }

        #endregion
    }
}
