/*
 * Maps each blog and membership operation onto one SQL Server stored procedure, calling it through
 * the Data Access Application Block's SqlHelper with a connection string read once from
 * configuration. Each public or internal method puts its arguments into a SqlParameter array built
 * with DataHelper and passes it to one of four private helpers: a reader, a row-count non-query, a
 * true/false non-query or a scalar. Readers come back with their connection still open, so the
 * caller owns them and must close them. Where a method builds an output parameter, it reads that
 * parameter's Value only after the helper call has returned.
 */
using System;
using System.Linq;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using System.Data;
using System.Configuration;


namespace Selvavex.Framework.SqlServer.Data
{
    /// <summary>
    /// Every member is static and the class is internal, so code outside this assembly cannot reach
    /// it, even through the members marked public. The class holds no state of its own apart from
    /// the connection string.
    /// </summary>
    internal class SelvavexSqlHelper
    {
        /// <summary>
        /// Assigned only in the static constructor, which the runtime runs once and thread-safely,
        /// so every thread reads the same value. All four private helpers pass it to SqlHelper,
        /// which opens a fresh connection from it on each call rather than sharing one.
        /// </summary>
        private static string _connectionString;

        /// <summary>
        /// Runs once, before the first member of this class is used. If the "Selvavex.MVC" entry is
        /// absent from configuration, ConnectionStrings returns null and the property access
        /// throws. The runtime then wraps that in a TypeInitializationException, and every later
        /// call into this class fails the same way.
        /// </summary>
        static SelvavexSqlHelper()
        {
            _connectionString = ConfigurationManager.ConnectionStrings["Selvavex.MVC"].ConnectionString;
        }

        #region "private methods"

        /// <summary>
        /// Return a reader without any parameters
        /// </summary>
        /// <param name="sql">STored Procedure name</param>
        /// <returns>data reader</returns>
        private static IDataReader GetReader(string sql)
        {
            // CommandType.StoredProcedure makes sql a procedure name, not SQL text. When SqlHelper
            // creates the connection from a connection string, it ties that connection to the
            // reader, and closing the reader closes the connection. Callers must dispose the
            // reader, or the connection stays out of the pool. GetBloggers and
            // GetCurrentInstalledVersion are the only callers.
            return SqlHelper.ExecuteReader(_connectionString, CommandType.StoredProcedure, sql);
        }

        /// <summary>
        /// return a reader with parameters
        /// </summary>
        /// <param name="sql">stored procedure name</param>
        /// <param name="p">parameters</param>
        /// <returns>data reader</returns>
        private static IDataReader GetReader(string sql, SqlParameter[] p)
        {
            // Same as the overload without parameters, but the array is attached to the command.
            // SqlClient sends stored procedure parameters by name, so the order of entries in p
            // does not matter, but every "@..." name must match one the procedure declares. Output
            // parameters on a command that returns a reader are filled in only after that reader
            // is closed.
            return SqlHelper.ExecuteReader(_connectionString, CommandType.StoredProcedure, sql, p);
        }

        /// <summary>
        /// Execute a non query stored procedure, returning number of rows affected
        /// </summary>
        /// <param name="sql">stored procedure</param>
        /// <param name="p">parameters</param>
        /// <returns>rows affected</returns>
        private static int NonQueryInt(string sql, SqlParameter[] p)
        {
            // Returns the affected-row count that SQL Server reports. A procedure running with SET
            // NOCOUNT ON makes this -1, not 0. SqlHelper opens and closes its own connection
            // inside this call, so once it returns, any output parameters in p already hold the
            // values the procedure set.
            return SqlHelper.ExecuteNonQuery(_connectionString, CommandType.StoredProcedure, sql, p);
        }

        /// <summary>
        /// Execute a non query, return bool if number of rows affected > 0
        /// </summary>
        /// <param name="sql">stored procedure name</param>
        /// <param name="p">parameters</param>
        /// <returns>true if any rows were affected</returns>
        private static bool NonQueryBool(string sql, SqlParameter[] p)
        {
            // Example: a procedure that inserts one row yields 1, so this returns true. Both 0 and
            // -1 (the NOCOUNT ON case) give false, so a false result does not by itself show that
            // nothing happened.
            return NonQueryInt(sql, p) > 0;
        }

        /// <summary>
        /// Passes back whatever SqlHelper.ExecuteScalar returns, untyped. Callers decide how to
        /// unbox it.
        /// </summary>
        private static object ExecuteScalar(string sql, SqlParameter[] p)
        {
            // The result is the first column of the first row of the first result set. It is null
            // when the procedure returns no rows and DBNull.Value when that cell is NULL, so
            // callers that cast it directly must handle both.
            return SqlHelper.ExecuteScalar(_connectionString, CommandType.StoredProcedure, sql, p);
        }
        #endregion

        #region "public methods"

        /// <summary>
        /// Returns the affected-row count from NonQueryInt, not an id for the new blogger.
        /// </summary>
        internal static int CreateBlogger(string Title, string SubFolder, string Host, string OwnerName)
        {
            // The timestamp comes from this application's clock in UTC, taken at the moment the
            // array is built, not from the database server's clock.
            SqlParameter[] p = new SqlParameter[] { 
            DataHelper.MakeInParam("@Title",Title), 
            DataHelper.MakeInParam("@SubFolder",SubFolder),
            DataHelper.MakeInParam("@Host",Host),
            DataHelper.MakeInParam("@OwnerName",OwnerName),
            DataHelper.MakeInParam("@CurrentTimeUtc", DateTime.UtcNow)
            };

            return NonQueryInt("Selvavex_createblogger", p);
        }

        /// <summary>
        /// Takes no parameters, so it uses the GetReader overload that attaches none. The returned
        /// reader holds an open connection until the caller closes it.
        /// </summary>
        internal static IDataReader GetBloggers()
        {
            return GetReader("selvavex_getbloggers");

        }

        /// <summary>
        /// Returns the raw scalar object, so a missing user shows up as null and a NULL first cell
        /// as DBNull.Value. The caller has to tell these apart from a real value.
        /// </summary>
        public static object  MembershipGetUserByEmail(string Email)
        {
              SqlParameter[] p = { 
                       
                       DataHelper.MakeInParam("@Email",Email)
							 };

              return ExecuteScalar("selvavex_Membership_GetUserByEmail", p);
        }
        /// <summary>
        /// Passes the current UTC time along with the id, so the procedure receives the
        /// application's clock value instead of reading its own.
        /// </summary>
        public static IDataReader MembershipGetUserByLiveID(string LiveID)
        {
            SqlParameter[] p = { 
                       
                       DataHelper.MakeInParam("@LiveId",LiveID),
                        DataHelper.MakeInParam("@CurrentTimeUtc",DateTime.UtcNow)
							 };

            return GetReader("selvavex_Membership_GetUserByLiveID", p);
        }

        /// <summary>
        /// The two arguments are passed in the opposite order to the method signature. This is
        /// harmless because the parameters are bound by name.
        /// </summary>
        public static int MembershipAssociationWithLiveID(string username, string LiveID)
        {
            SqlParameter[] p = { 
                       
                       DataHelper.MakeInParam("@LiveId",LiveID),
                          DataHelper.MakeInParam("@Username",username),
                           DataHelper.MakeInParam("@CurrentTimeUtc",DateTime.UtcNow)

							 };

            return NonQueryInt("Selvavex_Membership_associationwithLiveId", p);
        }

        /// <summary>
        /// The nullable arguments go to MakeInParam unchanged. How a null is sent to the procedure
        /// depends on DataHelper, not on this method.
        /// </summary>
        public static IDataReader MembershipGetPasswordWithFormat(string UserName, bool? UpdateLastLoginActivityDate, DateTime? CurrentTimeUtc)
        {
              SqlParameter[] p = { 
                       
                       DataHelper.MakeInParam("@UserName",UserName),
							                        DataHelper.MakeInParam("@UpdateLastLoginActivityDate",UpdateLastLoginActivityDate),
                           DataHelper.MakeInParam("@CurrentTimeUtc",CurrentTimeUtc)

							 };

            return GetReader("Selvavex_Membership_getpasswordwithformat", p);
                       


        }
        /// <summary>
        /// The blogger id travels as a string. Any conversion to the column's type happens in
        /// SqlClient or in the procedure, so a malformed id surfaces there as an error.
        /// </summary>
        internal static IDataReader GetMonthArchive(string bloggerID)
        {
            SqlParameter[] p = {
                                   DataHelper.MakeInParam("@bloggerId",bloggerID)
	                       };

            return GetReader("selvavex_getMontharchive", p);

        }

        internal static IDataReader GetTagsByBloggerId(string Id)
        {
            SqlParameter[] p = { 
                               
                               DataHelper.MakeInParam("@blogId",Id)
							 };

            return GetReader("selvavex_GetTagsByBlogger", p);

        }

        /// <summary>
        /// Like the other paged readers here, it forwards pageIndex and pageSize unchecked. The
        /// paging rules, such as the first index and what a size of zero means, are up to the
        /// procedure.
        /// </summary>
        internal static IDataReader GetHostPosts(int pageIndex, int pageSize, bool activeOnly)
        {
            SqlParameter[] p = { 
                               
                               DataHelper.MakeInParam("@PageIndex",pageIndex),
                               DataHelper.MakeInParam("@pageSize",pageSize),
                               DataHelper.MakeInParam("@activeOnly",activeOnly)
							 };

            return GetReader("selvavex_getHostPosts", p);

        }

        /// <summary>
        /// Returns a live reader whose connection the caller must close.
        /// </summary>
        internal static IDataReader GetTagsByPost(string postId)
        {
            SqlParameter[] p = { 

                               DataHelper.MakeInParam("@PostId", postId)
							 };

            return GetReader("selvavex_gettagsbypost", p);
        }

        internal static int CreateTag(string blogId, string TagTitle, string Description)
        {

            // Created before the array so this method keeps a reference to it. After the call,
            // parm.Value holds whatever the procedure wrote into @Id.
            SqlParameter parm = DataHelper.MakeOutParam("@Id", SqlDbType.Int, 4);

            SqlParameter[] p = 
                { 
                               
                               DataHelper.MakeInParam("@blogId",blogId),
                               DataHelper.MakeInParam("@TagTitle",TagTitle),
                               DataHelper.MakeInParam("@Description",Description),
                               parm
							 };

            // The affected-row count is thrown away. The call is made only so the procedure runs
            // and fills @Id.
            NonQueryInt("selvavex_CreateTag", p);

            // Example: if the procedure sets @Id to 42, this returns 42. If it leaves @Id NULL,
            // Value is DBNull and the unboxing cast throws InvalidCastException.
            return (int)parm.Value;

        }


        /// <summary>
        /// Unlike CreateTag, it reads no output parameter, so the caller gets a row count and not
        /// the new column's id.
        /// </summary>
        internal static int CreateColumn(string blogId, string ColumnName)
        {

            SqlParameter[] p = { 
                               DataHelper.MakeInParam("@BlogId",blogId),
                               DataHelper.MakeInParam("@ColumnName",ColumnName)
							 };

            return NonQueryInt("selvavex_CreateColumn", p);
        }

        /// <summary>
        /// Returns the affected-row count. With NOCOUNT off, 0 means no tag matched TagId.
        /// </summary>
        internal static int UpdateTag(string TagId, string TagTitle, string Description)
        {

            SqlParameter[] p = { 
                               
                               DataHelper.MakeInParam("@TagId",TagId),
                               DataHelper.MakeInParam("@TagTitle",TagTitle),
                                DataHelper.MakeInParam("@Description",Description)
							 };

            return NonQueryInt("Selvavex_UpdateTag", p);
        }

        /// <summary>
        /// Same pattern as UpdateTag: a row count from NonQueryInt, with the column id passed as a
        /// string.
        /// </summary>
        internal static int UpdateColumn(string columnId, string ColumnName)
        {
            SqlParameter[] p = { 
                               
                               DataHelper.MakeInParam("@ColumnId",columnId),
                               DataHelper.MakeInParam("@ColumnName",ColumnName)
							 };

            return NonQueryInt("selvavex_UpdateColumn", p);
        }

        /// <summary>
        /// The row count reports what the procedure touched. If the procedure deletes dependent
        /// rows as well, the number can be greater than 1.
        /// </summary>
        internal static int DeleteTag(string TagId)
        {

            SqlParameter[] p = { 
                               
                               DataHelper.MakeInParam("@TagId",TagId)
							 };

            return NonQueryInt("selvavex_DeleteTag", p);
        }

        /// <summary>
        /// Returns the affected-row count. Any cleanup of related rows is left to the procedure.
        /// </summary>
        internal static int DeleteColumn(string ColumnId)
        {
            SqlParameter[] p = { 
                               
                               DataHelper.MakeInParam("@ColumnId",ColumnId)
							 };

            return NonQueryInt("selvavex_DeleteColumn", p);
        }


        internal static IDataReader GetMainFeeds(int totalCount)
        {

            SqlParameter[] p = { 
                               DataHelper.MakeInParam("@totalcount",totalCount)
							 };

            return GetReader("selvavex_getMainFeeds", p);

        }
        /// <summary>
        /// Same as GetMainFeeds, but the blog id is added, so the same count is applied within one
        /// blog.
        /// </summary>
        internal static IDataReader GetFeeds(string blogId, int totalCount)
        {

            SqlParameter[] p = { 
                               DataHelper.MakeInParam("@BlogId",blogId),
                               DataHelper.MakeInParam("@totalcount",totalCount)
							 };

            return GetReader("selvavex_getFeeds", p);

        }
        internal static IDataReader GetPostsByBlogger(string bloggerId, int pageIndex, int pageSize, bool activeOnly)
        {

            SqlParameter[] p = { 
                               DataHelper.MakeInParam("@BloggerId",bloggerId),
                               DataHelper.MakeInParam("@pageIndex",pageIndex),
                               DataHelper.MakeInParam("@pageSize",pageSize),
                                DataHelper.MakeInParam("@activeOnly",activeOnly)
							 };

            return GetReader("selvavex_getpostsbyblogger", p);

        }
        /// <summary>
        /// activeOnly is sent along with the post id, so whether an inactive post is returned is
        /// decided by the procedure.
        /// </summary>
        internal static IDataReader GetPostById(string bloggerId, string Id, bool activeOnly)
        {

            SqlParameter[] p = { 
                               DataHelper.MakeInParam("@BloggerId",bloggerId),
                               DataHelper.MakeInParam("@postid",Id),
                                DataHelper.MakeInParam("@activeonly",activeOnly)
							 };

            return GetReader("selvavex_getpost", p);

        }

        /// <summary>
        /// year, month and day are not validated here. A value such as month 13 reaches the
        /// procedure unchanged, and the procedure decides what happens.
        /// </summary>
        internal static IDataReader GetPostsByDay(string bloggerId, int pageIndex, int pageSize, bool activeOnly, int year, int month, int day)
        {

            // The trailing comma after the last initializer is legal C# and adds no extra element,
            // so the array holds seven parameters.
            SqlParameter[] p = { 
                               DataHelper.MakeInParam("@BloggerId",bloggerId),
                               DataHelper.MakeInParam("@pageindex",pageIndex),
                               DataHelper.MakeInParam("@pagesize",pageSize),
                                DataHelper.MakeInParam("@activeonly",activeOnly),
                                DataHelper.MakeInParam("@year",year),
                                DataHelper.MakeInParam("@month",month),
                                DataHelper.MakeInParam("@day",day),                            
							 };

            return GetReader("selvavex_getPostsbyday", p);

        }
        /// <summary>
        /// Same shape as GetPostsByDay without the day, so the filter covers a whole month.
        /// </summary>
        internal static IDataReader GetPostsByMonth(string bloggerId, int pageIndex, int pageSize, bool activeOnly, int year, int month)
        {

            SqlParameter[] p = { 
                               DataHelper.MakeInParam("@BloggerId",bloggerId),
                               DataHelper.MakeInParam("@pageindex",pageIndex),
                               DataHelper.MakeInParam("@pagesize",pageSize),
                                DataHelper.MakeInParam("@activeonly",activeOnly),
                                DataHelper.MakeInParam("@year",year),
                                DataHelper.MakeInParam("@month",month)
							 };

            return GetReader("selvavex_getpostsbymonth", p);

        }
        /// <summary>
        /// Same shape again, with only the year as the date filter.
        /// </summary>
        internal static IDataReader GetPostsByYear(string bloggerId, int pageIndex, int pageSize, bool activeOnly, int year)
        {

            SqlParameter[] p = { 
                               DataHelper.MakeInParam("@BloggerId",bloggerId),
                               DataHelper.MakeInParam("@pageindex",pageIndex),
                               DataHelper.MakeInParam("@pagesize",pageSize),
                                DataHelper.MakeInParam("@activeonly",activeOnly),
                                DataHelper.MakeInParam("@year",year)
							 };

            return GetReader("selvavex_getpostsbyyear", p);

        }
        /// <summary>
        /// The trailing comma in the initializer adds no element, so exactly four parameters are
        /// sent.
        /// </summary>
        internal static IDataReader GetComments(string postId, int pageIndex, int pageSize, bool activeOnly)
        {

            SqlParameter[] p = { 
                               DataHelper.MakeInParam("@postid",postId),
                               DataHelper.MakeInParam("@pageindex",pageIndex),
                               DataHelper.MakeInParam("@pagesize",pageSize),
                                DataHelper.MakeInParam("@activeonly",activeOnly),
							 };

            return GetReader("selvavex_getcomments", p);

        }

        /// <summary>
        /// Returns the affected-row count. With NOCOUNT off, 0 means the id matched no post.
        /// </summary>
        internal static int DeletePost(string PostId)
        {
            SqlParameter[] p = { 
                               
                               DataHelper.MakeInParam("@PostId",PostId)
							 };

            return NonQueryInt("selvavex_deletepost", p);
        }

        internal static int UpdateBlogger(string Id, string Title,        
            string SubTitle, string SkinId, int TimeZoneId, string News, int ItemCount,int Flag,int BlogType,
            string TrackingCode,string CustomMetaTags,string SourceRssUrl,string OwnerName,string CustomCssText)
        {
            // Two arguments are sent under different names (TimeZoneId as @TimeZone and Id as
            // @BlogId). ItemCount is listed before News. The order has no effect because binding
            // is by name.
            SqlParameter[] p = { 
                               
                               DataHelper.MakeInParam("@BlogId",Id) ,
                               DataHelper.MakeInParam("@Title",Title),
                               DataHelper.MakeInParam("@Subtitle",SubTitle) ,
                               DataHelper.MakeInParam("@SkinId",SkinId) ,
                               DataHelper.MakeInParam("@TimeZone",TimeZoneId)  ,                            
                               DataHelper.MakeInParam("@ItemCount",ItemCount),
                               DataHelper.MakeInParam("@News",News)  ,
                                DataHelper.MakeInParam("@Flag",Flag)  ,
                                DataHelper.MakeInParam("@BlogType",BlogType)  ,
                                DataHelper.MakeInParam("@Trackingcode",TrackingCode),
                                DataHelper.MakeInParam("@CustomMetaTags",CustomMetaTags),
                                DataHelper.MakeInParam("@SourceRssUrl",SourceRssUrl),
                                DataHelper.MakeInParam("@OwnerName",OwnerName),
                                DataHelper.MakeInParam("@CustomCssText",CustomCssText)
							 };

            // Returns the affected-row count, so a caller can tell whether a row with that BlogId
            // was found.
            return NonQueryInt("selvavex_Updateblogger", p);
        }

        internal static int UpdatePost(string PostId, string Title, string Content, string Author, string Description,DateTime DateUpdated,
            int config,string Slug,string BlogId)
        {
            // Content is sent as @Text, config as @PostConfig and PostId as @Id. These are the
            // names the procedure is called with.
            SqlParameter[] p = { 
                               
  
                               DataHelper.MakeInParam("@Id",PostId)  ,
                               DataHelper.MakeInParam("@Title",Title),
                               DataHelper.MakeInParam("@Text",Content),
                               DataHelper.MakeInParam("@Author",Author),
                               DataHelper.MakeInParam("@Description",Description)  ,
                               DataHelper.MakeInParam("@DateUpdated",DateUpdated),
                               DataHelper.MakeInParam("@PostConfig",config),
                               DataHelper.MakeInParam("@Slug",Slug),
                               DataHelper.MakeInParam("@BlogId",BlogId)
							 };

            // Returns the affected-row count from NonQueryInt.
            return NonQueryInt("selvavex_Updatepost", p);
        }


        internal static int InsertPost(string Title, string Author, string Content, string Column, string Description, string BlogId,
        DateTime? DateAdded,int? PostConfig,string Slug
            , DateTime? DateSyndicated, int? ID)
        {
            // Holds the new post's id after the call. The method builds its own output parameter
            // for this and reads the value back from it.
            SqlParameter parm = DataHelper.MakeOutParam("@ID", SqlDbType.Int, 4);

            // Author is sent as @AuthorName and Content as @Text. The nullable arguments go to
            // MakeInParam unchanged.
            SqlParameter[] p = { 
                     DataHelper.MakeInParam("@Title",Title),
                     DataHelper.MakeInParam("@AuthorName",Author),
                     DataHelper.MakeInParam("@Text",Content),
                     DataHelper.MakeInParam("@Column",Column  ),
                     DataHelper.MakeInParam("@Description",Description ),                        
                     DataHelper.MakeInParam("@BlogId",BlogId),
                     DataHelper.MakeInParam("@DateAdded",DateAdded),
                     DataHelper.MakeInParam("@PostConfig",PostConfig),
                     DataHelper.MakeInParam("@Slug",Slug),
                     DataHelper.MakeInParam("@DateSyndicated",DateSyndicated),
                                parm
							 };

            // The row count is discarded. Only the output parameter matters here.
            NonQueryInt("selvavex_InsertPost", p);

            // Returns the id the procedure wrote into @ID. If it is left NULL, the unboxing cast
            // throws InvalidCastException.
            return (int)parm.Value;
        }

        internal static int InsertFeedback(string Title, string Body, string BlogId, string PostId, 
            string Author, bool? IsBlogAuthor, string Email, string Url, int? FeedbackType, int? StatusFlag,
            string IpAddress,DateTime? DateCreated, DateTime? DateModified, bool IsAnonymouse, int? Id)
        {
            // After the call, this output parameter holds the new feedback row's id.
            SqlParameter parm = DataHelper.MakeOutParam("@Id", SqlDbType.Int, 4);

            // IsAnonymouse is a plain bool while the other flags are nullable, so it always sends
            // a true or false value.
            SqlParameter[] p = { 
                               DataHelper.MakeInParam("@BlogId",BlogId),
                               DataHelper.MakeInParam("@Title",Title),
                                DataHelper.MakeInParam("@Body",Body),
                                DataHelper.MakeInParam("@PostId",PostId),
                               DataHelper.MakeInParam("@Author",Author),
                               DataHelper.MakeInParam("@IsBlogAuthor",IsBlogAuthor),
                                DataHelper.MakeInParam("@Email",Email),
                                DataHelper.MakeInParam("@Url",Url),
                                  DataHelper.MakeInParam("@FeedbackType",FeedbackType),
                               DataHelper.MakeInParam("@StatusFlag",StatusFlag),
                               DataHelper.MakeInParam("@IpAddress",IpAddress),
                                DataHelper.MakeInParam("@DateCreated",DateCreated),
                               DataHelper.MakeInParam("@DateModified",DateModified),
                               DataHelper.MakeInParam("@IsAnonymouse",IsAnonymouse),
                               parm
							 };

            // Runs the insert only for its side effect. The procedure fills @Id.
            NonQueryInt("selvavex_InsertFeedback", p);

            // Example: the procedure sets @Id to 7, so the method returns 7. A NULL @Id makes this
            // cast throw InvalidCastException.
            return (int)parm.Value;

        }

        internal static int DeleteFeedback(string feedbackId)
        {
            // The trailing comma adds no element. The array holds only @Id.
            SqlParameter[] p = { 
                               DataHelper.MakeInParam("@Id",feedbackId),
							 };

            // Returns the affected-row count for the delete.
            return NonQueryInt("selvavex_deletefeedback", p);
        }



        internal static IDataReader GetPostsByTag(string bloggerId, int pageIndex, int pageSize, bool activeOnly, string tagId)
        {
            SqlParameter[] p = { 
                               DataHelper.MakeInParam("@BloggerId",bloggerId), 
                               DataHelper.MakeInParam("@Pageindex",pageIndex),
                               DataHelper.MakeInParam("@Pagesize",pageSize),
                               DataHelper.MakeInParam("@activeOnly",activeOnly),
                               DataHelper.MakeInParam("@tagid",tagId)                              
							 };

            return GetReader("selvavex_GetPostsByTag", p);
        }
        internal static IDataReader GetCommentsByBlogger(string bloggerId, int pageIndex, int pageSize, bool activeOnly)
        {
            SqlParameter[] p = { 
                                DataHelper.MakeInParam("@BlogId",bloggerId), 
                                DataHelper.MakeInParam("@pageindex",pageIndex),
                                DataHelper.MakeInParam("@pagesize",pageSize),
                                DataHelper.MakeInParam("@activeOnly",activeOnly)
							 };
            return GetReader("selvavex_getcommentsbyblogger", p);
        }

        internal static bool InsertViewCount(string bloggerId, string postId, bool isWeb)
        {
            SqlParameter[] p = { 
                                DataHelper.MakeInParam("@BloggerId",bloggerId), 
                                DataHelper.MakeInParam("@PostId",postId),
                                DataHelper.MakeInParam("@IsWeb",isWeb)
							 };


            // Returns true only when the reported row count is above 0. A procedure running with
            // SET NOCOUNT ON reports -1, and this then returns false even if it wrote a row.
            return NonQueryBool("selvavex_insertviewcounts", p);
        }

        /// <summary>
        /// Returns the affected-row count, so the number can depend on how many tags the procedure
        /// adds or removes.
        /// </summary>
        internal static int BuildTagsForPost(string blogId, string postId, string[] tagId)
        {
            SqlParameter[] p = { 
                                DataHelper.MakeInParam("@BlogId",blogId), 
                                DataHelper.MakeInParam("@Postid",postId),
                                DataHelper.MakeInParam("@taglist",string.Join(",",tagId))
							 };


            return NonQueryInt("selvavex_BuildTagsForPost", p);
        }
        /// <summary>
        /// Filters comments by the author's username, not by a blog. The paging and activeOnly
        /// values are passed as in the other comment readers.
        /// </summary>
        internal static IDataReader GetCommentsByAuthor(string username, int pageIndex, int pageSize, bool activeOnly)
        {
            SqlParameter[] p = { 
                               DataHelper.MakeInParam("@author",username),
                               DataHelper.MakeInParam("@pageIndex",pageIndex),
                               DataHelper.MakeInParam("@pagesize",pageSize),
                               DataHelper.MakeInParam("@activeOnly",activeOnly)
							 };

            return GetReader("selvavex_getcommentsbyauthor", p);

        }

        /// <summary>
        /// Reads the installed version with no parameters. The caller owns the returned reader and
        /// its open connection.
        /// </summary>
        internal static IDataReader GetCurrentInstalledVersion()
        {
            return GetReader("selvavex_VersionGetCurrent");

        }

        /// <summary>
        /// All eight values are forwarded one-to-one. The method returns the affected-row count
        /// from NonQueryInt.
        /// </summary>
        public static int MembershipUpdateUserInfo(string UserName, bool? IsPasswordCorrect
            , bool? UpdateLastLoginActivityDate, int? MaxInvalidPasswordAttempts, int? PasswordAttemptWindow, DateTime? CurrentTimeUtc,
            DateTime? LastLoginDate, DateTime? LastActivityDate)
        {
            SqlParameter[] p = {
                                DataHelper.MakeInParam("@UserName",UserName),
                                DataHelper.MakeInParam("@IsPasswordCorrect",IsPasswordCorrect),
                                DataHelper.MakeInParam("@UpdateLastLoginActivityDate",UpdateLastLoginActivityDate),
                                DataHelper.MakeInParam("@MaxInvalidPasswordAttempts",MaxInvalidPasswordAttempts),
                                DataHelper.MakeInParam("@PasswordAttemptWindow",PasswordAttemptWindow),
                                DataHelper.MakeInParam("@CurrentTimeUtc",CurrentTimeUtc),
                                DataHelper.MakeInParam("@LastLoginDate",LastLoginDate ),
                                DataHelper.MakeInParam("@LastActivityDate",LastActivityDate)
                               };
            return NonQueryInt("Selvavex_MemberShip_UpdateUserInfo", p);
        }

        /// <summary>
        /// Returns a live reader over the procedure's result set. The caller reads the stored
        /// password data from it and must close it.
        /// </summary>
        public static IDataReader MembershipGetPassword(string UserName, int? MaxInvalidPasswordAttempts,
        int? PasswordAttemptWindow, DateTime? CurrentTimeUtc, string PasswordAnswer)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@UserName",UserName),
                               DataHelper.MakeInParam("@MaxInvalidPasswordAttempts",MaxInvalidPasswordAttempts),
                               DataHelper.MakeInParam("@PasswordAttemptWindow",PasswordAttemptWindow),
                               DataHelper.MakeInParam("@CurrentTimeUtc",CurrentTimeUtc),
                               DataHelper.MakeInParam("@PasswordAnswer",PasswordAnswer)                        
                              };
            return GetReader("Selvavex_MemberShip_GetPassword", p);
        }

        public static int MembershipGetNumberOfUsersOnline(int? MinutesSinceLastInActive, DateTime? CurrentTimeUtc, int? OnlineUserCount)
        {
            SqlParameter parm = DataHelper.MakeOutParam("@OnlineUserCount", SqlDbType.Int, 4);
            SqlParameter[] p ={
                              DataHelper.MakeInParam("@MinutesSinceLastInActive",MinutesSinceLastInActive),
                              DataHelper.MakeInParam("@CurrentTimeUtc",CurrentTimeUtc),
                              parm
                              };
            // The row count is discarded. The call runs only so the output parameter gets filled.
            NonQueryInt("Selvavex_MemberShip_GetNumberOfUsersOnline", p);
            // A NULL output value gives DBNull here, and the unboxing cast then throws
            // InvalidCastException.
            return (int)parm.Value;

        }

        /// <summary>
        /// The password and salt are forwarded as given. Any hashing or encoding happens before
        /// this method is called, according to PasswordFormat.
        /// </summary>
        public static int MembershipSetPassword(string UserName, string NewPassword, string PasswordSalt, DateTime? CurrentTimeUtc
            , int? PasswordFormat)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@UserName",UserName),
                               DataHelper.MakeInParam("@NewPassword",NewPassword),
                               DataHelper.MakeInParam("@PasswordSalt",PasswordSalt),
                               DataHelper.MakeInParam("@CurrentTimeUtc",CurrentTimeUtc),
                               DataHelper.MakeInParam("@PasswordFormat",PasswordFormat),
                              };
            return NonQueryInt("Selvavex_MemberShip_SetPassword", p);
        }

        /// <summary>
        /// Sends the new password with the lockout settings and the answer, so the procedure can
        /// check the answer and change the password in one call. Returns the affected-row count.
        /// </summary>
        public static int MembershipResetPassword(string UserName, string NewPassword, int? MaxInvalidPasswordAttempts, int? PasswordAttemptWindow,
            string PasswordSalt, DateTime? CurrentTimeUtc, int? PasswordFormat, string PasswordAnswer)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@UserName",UserName),
                               DataHelper.MakeInParam("@NewPassword",NewPassword),
                               DataHelper.MakeInParam("@PasswordSalt",PasswordSalt),
                               DataHelper.MakeInParam("@MaxInvalidPasswordAttempts",MaxInvalidPasswordAttempts),
                               DataHelper.MakeInParam("@PasswordAttemptWindow",PasswordAttemptWindow),
                               DataHelper.MakeInParam("@CurrentTimeUtc",CurrentTimeUtc),
                               DataHelper.MakeInParam("@PasswordFormat",PasswordFormat),
                               DataHelper.MakeInParam("@PasswordAnswer",PasswordAnswer)
                              };
            return NonQueryInt("Selvavex_MemberShip_ResetPassword", p);
        }

        /// <summary>
        /// Returns the affected-row count. With NOCOUNT off, 0 means no user with that name was
        /// found.
        /// </summary>
        public static int MembershipUnlockUser(string UserName)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@UserName",UserName)
                              };
            return NonQueryInt("Selvavex_MemberShip_UnlockUser", p);
        }

        /// <summary>
        /// UniqueEmail is an int here but a bool in MembershipCreateUser. Each value goes to
        /// MakeInParam with the type it has in that signature.
        /// </summary>
        public static int MembershipUpdateUser(string UserName, string Email, string Comment, bool? IsApproved, DateTime? LastLoginDate, DateTime? LastActivityDate, int? UniqueEmail, DateTime? CurrentTimeUtc)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@UserName",UserName),
                               DataHelper.MakeInParam("@Email",Email),
                               DataHelper.MakeInParam("@Comment",Comment),
                               DataHelper.MakeInParam("@IsApproved",IsApproved),
                               DataHelper.MakeInParam("@LastLoginDate",LastLoginDate),
                               DataHelper.MakeInParam("@LastActivityDate",LastActivityDate),
                               DataHelper.MakeInParam("@UniqueEmail",UniqueEmail),
                               DataHelper.MakeInParam("@CurrentTimeUtc",CurrentTimeUtc)
                              };
            return NonQueryInt("Selvavex_MemberShip_UpdateUser", p);
        }

        /// <summary>
        /// The new question and answer are forwarded exactly as received. Returns the affected-row
        /// count.
        /// </summary>
        public static int MembershipChangePasswordQuestionAndAnswer(string UserName, string NewPasswordQuestion, string NewPasswordAnswer)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@UserName",UserName),
                               DataHelper.MakeInParam("@NewPasswordQuestion",NewPasswordQuestion),
                               DataHelper.MakeInParam("@NewPasswordAnswer",NewPasswordAnswer)
                              };
            return NonQueryInt("Selvavex_MemberShip_ChangePasswordQuestionAndAnswer", p);
        }

        /// <summary>
        /// Returns a live reader with the stored profile data for the user. The caller must close
        /// it.
        /// </summary>
        public static IDataReader ProfileGetProperties(string UserName, DateTime? CurrentTimeUtc)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@UserName",UserName),
                               DataHelper.MakeInParam("@CurrentTimeUtc",CurrentTimeUtc)
                              };
            return GetReader("Selvavex_Profile_GetProperties", p);
        }

        /// <summary>
        /// The result is the raw scalar object, so what it holds (for example a count of deleted
        /// profiles) depends on the procedure's first selected value. It can also be null or
        /// DBNull.
        /// </summary>
        public static object ProfileDeleteInactiveProfiles(int? ProfileAuthOptions, DateTime? InactiveSinceDate)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@ProfileAuthOptions",ProfileAuthOptions),
                               DataHelper.MakeInParam("@InactiveSinceDate",InactiveSinceDate)
                              };
            return ExecuteScalar("selvavex_Profile_DeleteInactiveProfiles", p);
        }

        /// <summary>
        /// Uses the same parameters as ProfileDeleteInactiveProfiles but calls a procedure that
        /// counts instead of deleting. The object result has to be unboxed by the caller.
        /// </summary>
        public static object ProfileGetNumberOfInactiveProfiles(int? ProfileAuthOptions, DateTime? InactiveSinceDate)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@ProfileAuthOptions",ProfileAuthOptions),
                               DataHelper.MakeInParam("@InactiveSinceDate",InactiveSinceDate)
                              };
            return ExecuteScalar("selvavex_Profile_GetNumberOfInactiveProfiles", p);
        }

        /// <summary>
        /// Returns the affected-row count from ExecuteNonQuery, not the procedure's RETURN value or
        /// any selected value.
        /// </summary>
        public static int UsersInRolesIsUserInRole(string ApplicationName, string UserName, string RoleName)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@ApplicationName",ApplicationName),
                               DataHelper.MakeInParam("@Username",UserName),
                               DataHelper.MakeInParam("@RoleName",RoleName)
                              };
            return NonQueryInt("selvavex_usersInRoles_IsUserInRole", p);
        }

        /// <summary>
        /// Returns a live reader over the user's roles. The caller must close it to release the
        /// connection.
        /// </summary>
        public static IDataReader UsersInRolesGetRolesForUser(string ApplicationName, string UserName)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@ApplicationName",ApplicationName),
                               DataHelper.MakeInParam("@UserName",UserName)                               
                              };
            return GetReader("selvavex_UsersInRoles_GetRolesForUser", p);
        }

        /// <summary>
        /// DeleteOnlyIfRoleIsEmpty is forwarded as given, so the procedure applies the condition.
        /// The caller sees only the affected-row count.
        /// </summary>
        public static int RolesDeleteRole(string ApplicationName, string RoleName, bool? DeleteOnlyIfRoleIsEmpty)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@ApplicationName",ApplicationName),
                               DataHelper.MakeInParam("@RoleName",RoleName),
                               DataHelper.MakeInParam("@DeleteOnlyIfRoleIsEmpty",DeleteOnlyIfRoleIsEmpty)
                              };
            return NonQueryInt("selvavex_Roles_DeleteRole", p);
        }

        /// <summary>
        /// Like UsersInRolesIsUserInRole, the result is the affected-row count from NonQueryInt.
        /// </summary>
        public static int RolesRoleExists(string ApplicationName, string RoleName)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@ApplicationName",ApplicationName),
                               DataHelper.MakeInParam("@RoleName",RoleName)                               
                              };
            return NonQueryInt("selvavex_Roles_RoleExists", p);
        }

        /// <summary>
        /// UserNames and RoleNames are each sent as a single string. Splitting them into lists is
        /// left to the procedure.
        /// </summary>
        public static int UsersInRolesAddUsersToRoles(string ApplicationName, string UserNames, string RoleNames
            , DateTime? CurrentTimeUtc)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@ApplicationName",ApplicationName),
                               DataHelper.MakeInParam("@Usernames",UserNames),
                               DataHelper.MakeInParam("@RoleNames",RoleNames),
                               DataHelper.MakeInParam("@CurrentTimeUtc",CurrentTimeUtc)
                              };
            return NonQueryInt("selvavex_UsersInRoles_AddUsersToRoles", p);
        }

        /// <summary>
        /// Same list-as-string form as UsersInRolesAddUsersToRoles, without the timestamp.
        /// </summary>
        public static int UsersInRolesRemoveUsersFromRoles(string ApplicationName, string UserNames, string RoleNames)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@ApplicationName",ApplicationName),
                               DataHelper.MakeInParam("@Usernames",UserNames),
                               DataHelper.MakeInParam("@RoleNames",RoleNames)
                              };
            return NonQueryInt("selvavex_UsersInRoles_RemoveUsersFromRoles", p);
        }

        /// <summary>
        /// Returns a live reader over every role the procedure lists for the application name.
        /// </summary>
        public static IDataReader RolesGetAllRoles(string ApplicationName)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@ApplicationName",ApplicationName)
                              };
            return GetReader("selvavex_Roles_GetAllRoles", p);
        }

        /// <summary>
        /// Returns a live reader. Closing it is what releases the connection.
        /// </summary>
        public static IDataReader UsersInRolesGetUsersInRoles(string ApplicationName, string RoleName)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@ApplicationName",ApplicationName),
                               DataHelper.MakeInParam("@RoleName",RoleName)
                              };
            return GetReader("selvavex_UsersInRoles_GetUsersInRoles", p);
        }

        public static IDataReader UsersInRolesFindUsersInRole(string ApplicationName, string RoleName, string UserNameToMatch)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@ApplicationName",ApplicationName),
                               DataHelper.MakeInParam("@RoleName",RoleName),
                               DataHelper.MakeInParam("@UsernameToMatch",UserNameToMatch)
                              };
            return GetReader("selvavex_UsersInRoles_FindUsersInRole", p);
        }

        /// <summary>
        /// PathId is sent as an input value. The method returns the affected-row count and gives
        /// back no id.
        /// </summary>
        public static int PathsCreatePath(Guid? ApplicationId, string Path, Guid? PathId)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@ApplicationId",ApplicationId),
                               DataHelper.MakeInParam("@Path",Path),
                               DataHelper.MakeInParam("@PathId",PathId)
                              };
            return NonQueryInt("selvavex_Paths_CreatePath", p);
        }

        public static int PersonalizationGetApplicationId(string ApplicationName, out Guid? ApplicationId)
        {
            // The value the procedure writes here is read back into ApplicationId after the call.
            SqlParameter parm = DataHelper.MakeOutParam("@ApplicationId", SqlDbType.UniqueIdentifier, 4);
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@ApplicationName",ApplicationName),
                               parm
                              };
            // ret keeps the affected-row count, so the method can return it alongside the out
            // value.
            int ret = NonQueryInt("selvavex_Personalization_GetApplicationId", p);
            // The as-cast turns DBNull into a null Guid? without throwing, unlike the (int) casts
            // elsewhere in this class.
            ApplicationId = parm.Value as Guid?;
            return ret;
        }

        public static int SetupRestorePermissions(string name)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@name",name)
                              };
            return NonQueryInt("Selvavex_setup_restorepermissions", p);
        }

        public static int SetupRemoveAllRoleMembers(string name)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@name",name)                              
                              };
            return NonQueryInt("Selvavex_setup_removeallrolemembers", p);
        }

        /// <summary>
        /// The two nullable flags are forwarded as given. Returns the affected-row count.
        /// </summary>
        public static int RegisterSchemaVersion(string Feature, string CompatibleSchemaVersion
            , bool? IsCurrentVersion, bool? RemoveIncompatibleSchema)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@Feature",Feature),
                               DataHelper.MakeInParam("@Compatibleschemaversion", CompatibleSchemaVersion),
                               DataHelper.MakeInParam("@IsCurrentVersion",IsCurrentVersion),
                               DataHelper.MakeInParam("@RemoveIncompatibleschema",RemoveIncompatibleSchema)
                              };
            return NonQueryInt("Selvavex_registerschemaversion", p);
        }

        /// <summary>
        /// Returns the affected-row count from NonQueryInt, not the procedure's RETURN value.
        /// </summary>
        public static int CheckSchemaVersion(string Feature, string CompatibleSchemaVersion)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@Feature",Feature),
                               DataHelper.MakeInParam("@CompatibleSchemaVersion",CompatibleSchemaVersion)
                              };
            return NonQueryInt("Selvavex_checkschemaversion", p);
        }

        /// <summary>
        /// Takes the same two values as CheckSchemaVersion and returns the affected-row count.
        /// </summary>
        public static int UnRegisterSchemaVersion(string Feature, string CompatibleSchemaVersion)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@Feature",Feature),
                               DataHelper.MakeInParam("@CompatibleSchemaVersion", CompatibleSchemaVersion)                             
                              };
            return NonQueryInt("Selvavex_UnRegisterSchemaVersion", p);
        }

        /// <summary>
        /// All six values are forwarded. The returned reader stays tied to its connection until the
        /// caller closes it.
        /// </summary>
        public static IDataReader ProfileGetProfiles(string ApplicationName, int? ProfileAuthOptions, int? PageIndex, int? PageSize, string UserNameToMatch, DateTime? InactiveSinceDate)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@ApplicationName",ApplicationName),
                               DataHelper.MakeInParam("@ProfileAuthOptions",ProfileAuthOptions),
                               DataHelper.MakeInParam("@PageIndex", PageIndex),
                               DataHelper.MakeInParam("@PageSize",PageSize),
                               DataHelper.MakeInParam("@UserNameToMatch",UserNameToMatch),
                               DataHelper.MakeInParam("@InactiveSinceDate",InactiveSinceDate)
                              };
            return GetReader("selvavex_Profile_GetProfiles", p);
        }

        /// <summary>
        /// UpdateLastActivity is passed so the lookup can also update the user's activity time in
        /// the same call.
        /// </summary>
        public static IDataReader MembershipGetUserByName(string UserName, DateTime? CurrentTimeUtc, bool? UpdateLastActivity)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@Username",UserName),
                               DataHelper.MakeInParam("@CurrentTimeUtc",CurrentTimeUtc),
                               DataHelper.MakeInParam("@UpdateLastActivity", UpdateLastActivity)                              
                              };
            return GetReader("Selvavex_Membership_GetUserByName", p);
        }

        /// <summary>
        /// Same lookup as MembershipGetUserByName, but by user id.
        /// </summary>
        public static IDataReader MembershipGetUserByUserId(Guid? UserId, DateTime? CurrentTimeUtc, bool? UpdateLastActivity)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@Userid",UserId),
                               DataHelper.MakeInParam("@CurrentTimeUtc",CurrentTimeUtc),
                               DataHelper.MakeInParam("@UpdateLastActivity", UpdateLastActivity)                               
                              };
            return GetReader("Selvavex_Membership_GetUserByUserId", p);
        }

        /// <summary>
        /// Unlike the other readers here, this one reads the rows into memory itself so that the
        /// total can be returned as well.
        /// </summary>
        public static IDataReader MembershipFindUsersByNameOrEmail(string ApplicationName, string UserNameToMatch, string EmailToMatch, int? PageIndex, int? PageSize, int? TotalCount, out int totalRecords)
        {
            SqlParameter parm = DataHelper.MakeOutParam("@TotalCount", SqlDbType.Int, 4);
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@ApplicationName",ApplicationName),
                               DataHelper.MakeInParam("@UsernameToMatch",UserNameToMatch),
                               DataHelper.MakeInParam("@EmailToMatch", EmailToMatch),
                               DataHelper.MakeInParam("@PageIndex",PageIndex),
                               DataHelper.MakeInParam("@PageSize", PageSize),
                               parm
                              };
            // SqlClient fills the output parameter only once the reader is closed, so the rows are
            // read into memory first and the connection is released before the count is read.
            IDataReader reader= GetReader("selvavex_MemberShip_FindUsersByNameOrEmail", p);
            // Holds a copy of every returned row, so the reader handed back does not depend on the
            // database connection.
            DataTable users = new DataTable();
            using (reader)
            {
                // Load reads the whole result set. When the using block ends, the reader is
                // disposed, which also closes SqlHelper's connection, and the @TotalCount output
                // becomes readable.
                users.Load(reader);
            }
            // A NULL @TotalCount gives DBNull here, and the unboxing cast then throws
            // InvalidCastException.
            totalRecords = (int)parm.Value;
            // The caller receives a DataTableReader over the in-memory rows. Closing it releases
            // no database resources.
            return users.CreateDataReader();
        }

        /// <summary>
        /// Returns the live reader directly, so its connection stays open until the caller closes
        /// it, unlike MembershipFindUsersByNameOrEmail, which copies the rows into memory.
        /// </summary>
        public static IDataReader MembershipGetAllUsers(string ApplicationName, int? PageIndex, int? PageSize, int? TotalCount)
        {
            SqlParameter parm = DataHelper.MakeOutParam("@TotalCount", SqlDbType.Int, 4);
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@ApplicationName",ApplicationName),
                               DataHelper.MakeInParam("@PageIndex",PageIndex),
                               DataHelper.MakeInParam("@PageSize", PageSize),
                               parm
                              };
            return GetReader("selvavex_MemberShip_GetAllUsers", p);
        }

        public static int UsersDeleteUser(string UserName, int? TablesToDeleteFrom, int? NumTablesDeletedFrom)
        {
            SqlParameter parm = DataHelper.MakeOutParam("@NumTablesDeletedFrom", SqlDbType.Int, 4);
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@UserName",UserName),
                               DataHelper.MakeInParam("@TablesToDeleteFrom" , TablesToDeleteFrom),
                               parm
                              };
            return NonQueryInt("selvavex_Users_deleteuser", p);
        }

        public static int ApplicationsCreateApplication(string ApplicationName, Guid? ApplicationId)
        {
            SqlParameter parm = DataHelper.MakeOutParam("@ApplicationId", SqlDbType.UniqueIdentifier, 4);
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@ApplicationName",ApplicationName),
                               parm
                              };
            return NonQueryInt("selvavex_Applications_CreateApplication", p);
        }

        /// <summary>
        /// TablesToCheck is forwarded as given. The returned reader holds whatever the procedure
        /// selects.
        /// </summary>
        public static IDataReader AnyDataInTables(int? TablesToCheck)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@TablesToCheck",TablesToCheck)
                              };
            return GetReader("selvavex_AnyDataInTables", p);
        }

        /// <summary>
        /// PageSettings is sent as a byte array, and the method returns the affected-row count.
        /// </summary>
        public static int PersonalizationAllUsersSetPageSettings(string ApplicationName, string Path, byte[] PageSettings , DateTime? CurrentTimeUtc)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@ApplicationName" , ApplicationName),
                               DataHelper.MakeInParam("@Path" , Path),
                               DataHelper.MakeInParam("@PageSettings" , PageSettings),
                               DataHelper.MakeInParam("@CurrentTimeUtc" , CurrentTimeUtc)                              
                              };
            return NonQueryInt("selvavex_PersonalizationAllUsers_SetPageSettings", p);
        }
        /// <summary>
        /// Returns the affected-row count. With NOCOUNT off, a count of 0 means the procedure
        /// inserted no row.
        /// </summary>
        public static int RolesCreateRole(string ApplicationName, string RoleName)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@ApplicationName", ApplicationName),
                               DataHelper.MakeInParam("@RoleName", RoleName)
                              };
            return NonQueryInt("selvavex_Roles_CreateRole", p);
        }

        /// <summary>
        /// Property names, string values and binary values are sent as three separate arguments.
        /// Returns the affected-row count.
        /// </summary>
        public static int ProfileSetProperties(string ApplicationName, string PropertyNames, string PropertyValuesString, byte[] PropertyValuesBinary, string UserName, bool? IsUserAnonymous, DateTime? CurrentTimeUtc)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@ApplicationName",ApplicationName),
                               DataHelper.MakeInParam("@PropertyNames",PropertyNames),
                               DataHelper.MakeInParam("@PropertyValuesString",PropertyValuesString),
                               DataHelper.MakeInParam("@PropertyValuesBinary",PropertyValuesBinary),
                               DataHelper.MakeInParam("@Username",UserName),
                               DataHelper.MakeInParam("@IsUserAnonymous",IsUserAnonymous),
                               DataHelper.MakeInParam("@CurrentTimeUtc",CurrentTimeUtc)                               
                              };
            return NonQueryInt("selvavex_Profile_setProperties", p);
        }

        public static int MembershipCreateUser(string UserName, string Password, string PasswordSalt, string Email, string PasswordQuestion, string PasswordAnswer, bool? IsApproved, DateTime? CurrentTimeUtc, DateTime? CreateDate, bool? UniqueEmail, int? PasswordFormat, out Guid? UserId)
        {
            // Holds the new user's id once the procedure has run.
            SqlParameter parm = DataHelper.MakeOutParam("@UserId", SqlDbType.UniqueIdentifier, 4);
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@Username" , UserName),
                               DataHelper.MakeInParam("@Password" , Password),
                               DataHelper.MakeInParam("@PasswordSalt" , PasswordSalt),
                               DataHelper.MakeInParam("@Email" , Email),
                               DataHelper.MakeInParam("@PasswordQuestion" , PasswordQuestion),
                               DataHelper.MakeInParam("@PasswordAnswer" , PasswordAnswer),
                               DataHelper.MakeInParam("@IsApproved" , IsApproved),
                               DataHelper.MakeInParam("@CurrentTimeUtc" , CurrentTimeUtc),
                               DataHelper.MakeInParam("@CreateDate" , CreateDate),
                               DataHelper.MakeInParam("@UniqueEmail" , UniqueEmail),
                               DataHelper.MakeInParam("@PasswordFormat" , PasswordFormat),
                               parm
                              };
            // ret keeps the affected-row count, which is returned as well as the id.
            int ret = NonQueryInt("selvavex_Membership_CreateUser", p);
            // If the procedure leaves @UserId NULL, the as-cast gives a null UserId instead of
            // throwing. Callers must check it before use.
            UserId = parm.Value as Guid?;
            return ret;
        }

        /// <summary>
        /// The result is the raw scalar object, so it can also be null when no row comes back or
        /// DBNull when the first cell is NULL.
        /// </summary>
        public static object ProfileDeleteProfiles(string UserNames)
        {
            SqlParameter[] p ={
                               DataHelper.MakeInParam("@Usernames",UserNames)                              
                              };
            return ExecuteScalar("Selvavex_Profile_DeleteProfiles", p);
        }

        #endregion

    }
}
