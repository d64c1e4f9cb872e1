// A stand-in for Microsoft SQL Server, which cannot run on this machine. This file does the work of
// the project's stored procedures over the stand-in's own tables (Store.cs): install and version,
// applications and roles, membership, blogs, posts, comments and tags. Names, parameters and result
// columns are the ones Data/SelvavexSqlHelper.cs sends and Data/DataHelper.cs reads; rows affected,
// defaults and edge cases follow the T-SQL of 002's Scripts/StoredProcedures.sql (a statement under
// SET NOCOUNT ON reports no count). A procedure can be called only once an install script has
// created it, as on SQL Server.
using System.Globalization;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

/// <summary>
/// Runs the blog application's stored procedures in memory. Each procedure is a C# body registered
/// by name in a static table, together with its parameter names. Execute resolves a call only when
/// an install batch has registered the name through RunBatch. It rejects unknown or missing
/// arguments, then hands the body a Call. The body reads arguments through Call's typed accessors,
/// which convert values the way SQL Server does. It answers with result sets, row counts and output
/// values. Execute passes the Call's Changed flag back to the store's Run.
/// </summary>
enum ColType { Int, BigInt, Bit, DateTime, Guid, NVarChar }

record Column(string Name, ColType Type);

record RowCount(int Command, int Count);

static class Command
{
    public const int Select = 0xC1, Insert = 0xC3, Delete = 0xC4, Update = 0xC5;
}

/// <summary>A result set; columns are given as "Name type, Name type" in SQL type names.</summary>
sealed class ResultSet(string columns)
{
    public Column[] Columns { get; } = columns.Split(',').Select(c => c.Trim().Split(' ')).Select(c => new Column(c[0], c[1] switch
    {
        "int" => ColType.Int,
        "bigint" => ColType.BigInt,
        "bit" => ColType.Bit,
        "datetime" => ColType.DateTime,
        "uniqueidentifier" => ColType.Guid,
        _ => ColType.NVarChar,
    })).ToArray();

    public List<object?[]> Rows { get; } = new();

    public void Add(params object?[] row) => Rows.Add(row);
}

/// <summary>One execution of a procedure: its arguments, and what it answers.</summary>
sealed class Call(Db db, string procedure, List<Param> args)
{
    public Db Db { get; } = db;
    public List<object> Results { get; } = new();
    public Dictionary<string, object?> Outputs { get; } = new(StringComparer.OrdinalIgnoreCase);
    public bool Changed { get; set; }

    public ResultSet Select(string columns)
    {
        var rs = new ResultSet(columns);
        Results.Add(rs);
        return rs;
    }

    /// <summary>Rows affected by one statement, as ExecuteNonQuery adds them up.</summary>
    public void Affected(int count, int command, bool changesData = true)
    {
        Results.Add(new RowCount(command, count));
        if (changesData && count > 0) Changed = true;
    }

    public void Out(string name, object? value) => Outputs[name] = value;

    /// <summary>
    /// When an argument name appears more than once, the first one wins here. SQL Server rejects
    /// such a call with error 8143.
    /// </summary>
    object? Raw(string name) => args.FirstOrDefault(a => Procedures.Same(a.Name, name))?.Value;

    static SqlError Conversion(object value, string type) => new(8114, $"Error converting data type {value switch
    {
        string => "nvarchar",
        byte[] => "varbinary",
        DateTime => "datetime",
        DateTimeOffset => "datetimeoffset",
        TimeSpan => "time",
        decimal => "numeric",
        double or float => "float",
        _ => value.GetType().Name.ToLowerInvariant(),
    }} to {type}.", 5);

    /// <summary>
    /// A datetime argument read as text comes out as yyyy-MM-dd HH:mm:ss.fff. SQL Server's implicit
    /// datetime-to-nvarchar conversion uses style 0 instead, which gives a month name, day, year
    /// and a 12-hour time.
    /// </summary>
    public string? Str(string name) => Raw(name) switch
    {
        null => null,
        string s => s,
        bool b => b ? "1" : "0",
        Guid g => g.ToString().ToUpperInvariant(),
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
        byte[] bytes => Convert.ToHexString(bytes),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        var v => v.ToString(),
    };

    public int? Int(string name)
    {
        var v = Raw(name);
        try
        {
            return v switch
            {
                null => null,
                int i => i,
                bool b => b ? 1 : 0,
                string s when s.Trim().Length == 0 => 0,     // SQL Server converts '' to 0
                string s => int.Parse(s.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture),
                IConvertible c => checked((int)decimal.Truncate(c.ToDecimal(CultureInfo.InvariantCulture))),
                _ => throw Conversion(v, "int"),
            };
        }
        catch (Exception e) when (e is FormatException or OverflowException or InvalidCastException) { throw Conversion(v!, "int"); }
    }

    public bool? Bool(string name) => Raw(name) switch
    {
        null => null,
        bool b => b,
        string s when s.Trim() is "1" || s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) => true,
        string s when s.Trim() is "0" || s.Trim().Equals("false", StringComparison.OrdinalIgnoreCase) => false,
        string s => throw Conversion(s, "bit"),
        _ => Int(name) != 0,
    };

    public DateTime? Date(string name) => Raw(name) switch
    {
        null => null,
        DateTime d => d,
        DateTimeOffset o => o.DateTime,
        string s when DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) => d,
        var v => throw Conversion(v, "datetime"),
    };

    SqlError Null(string name) => new(50000, $"{procedure}: parameter {name} must not be NULL.");
    public string ReqStr(string name) => Str(name) ?? throw Null(name);
    public int ReqInt(string name) => Int(name) ?? throw Null(name);
    public bool ReqBool(string name) => Bool(name) ?? throw Null(name);
}

static class Procedures
{
    sealed record Procedure(string[] Parameters, Action<Call> Body);

    static readonly Dictionary<string, Procedure> All = new(StringComparer.OrdinalIgnoreCase);
    static readonly DateTime Never = new(1754, 1, 1);

    /// <summary>Parameters are listed by name; "?" marks one the T-SQL gives a default, which may be left out (it reads as NULL).</summary>
    static void Define(string name, string parameters, Action<Call> body) =>
        All[name] = new Procedure(parameters.Split(' ', StringSplitOptions.RemoveEmptyEntries), body);

    static Procedures()
    {
        const string Paging = "@PageIndex @PageSize @ActiveOnly?";
        // install and status
        Define("selvavex_VersionGetCurrent", "", VersionGetCurrent);
        Define("selvavex_VersionAdd", "@Major @Minor @Build", VersionAdd);
        Define("selvavex_Applications_CreateApplication", "@ApplicationName @ApplicationId?", CreateApplication);
        Define("selvavex_Roles_CreateRole", "@ApplicationName @RoleName", CreateRole);
        // roles
        Define("selvavex_UsersInRoles_AddUsersToRoles", "@ApplicationName @UserNames @RoleNames @CurrentTimeUtc?", AddUsersToRoles);
        Define("selvavex_UsersInRoles_IsUserInRole", "@ApplicationName @UserName @RoleName", IsUserInRole);
        Define("selvavex_UsersInRoles_GetRolesForUser", "@ApplicationName @UserName", GetRolesForUser);
        Define("selvavex_UsersInRoles_GetUsersInRoles", "@ApplicationName @RoleName", GetUsersInRoles);
        // membership: one set of users for the whole site
        Define("selvavex_Membership_CreateUser", "@UserName @Password @PasswordSalt? @Email? @PasswordQuestion? @PasswordAnswer? @IsApproved? @CurrentTimeUtc? @CreateDate? @UniqueEmail? @PasswordFormat? @UserId?", CreateUser);
        Define("selvavex_Membership_GetPasswordWithFormat", "@UserName @UpdateLastLoginActivityDate? @CurrentTimeUtc?", GetPasswordWithFormat);
        Define("selvavex_Membership_UpdateUserInfo", "@UserName @IsPasswordCorrect @UpdateLastLoginActivityDate? @MaxInvalidPasswordAttempts? @PasswordAttemptWindow? @CurrentTimeUtc? @LastLoginDate? @LastActivityDate?", UpdateUserInfo);
        Define("selvavex_Membership_GetUserByName", "@UserName @CurrentTimeUtc? @UpdateLastActivity?", GetUserByName);
        Define("selvavex_Membership_SetPassword", "@UserName @NewPassword @PasswordSalt? @CurrentTimeUtc? @PasswordFormat?", SetPassword);
        Define("selvavex_Membership_GetUserByEmail", "@Email", GetUserByEmail);
        Define("selvavex_Membership_GetUserByLiveID", "@LiveId @CurrentTimeUtc?", GetUserByLiveId);
        Define("selvavex_Membership_AssociationWithLiveID", "@LiveId @UserName @CurrentTimeUtc?", AssociateLiveId);
        // blogs
        Define("selvavex_CreateBlogger", "@Title @SubFolder @Host @OwnerName @CurrentTimeUtc?", CreateBlogger);
        Define("selvavex_GetBloggers", "", GetBloggers);
        Define("selvavex_UpdateBlogger", "@BlogId @Title @SubTitle? @SkinId? @TimeZone? @ItemCount? @News? @Flag? @BlogType? @TrackingCode? @CustomMetaTags? @SourceRssUrl? @OwnerName? @CustomCssText?", UpdateBlogger);
        Define("selvavex_GetMonthArchive", "@BloggerId", GetMonthArchive);
        // posts
        Define("selvavex_GetPostsByBlogger", "@BloggerId " + Paging, c => PostsOfBlog(c, _ => true));
        Define("selvavex_GetPostsByYear", "@BloggerId @Year " + Paging, c => { int y = c.ReqInt("@Year"); PostsOfBlog(c, p => p.DateAdded.Year == y); });
        Define("selvavex_GetPostsByMonth", "@BloggerId @Year @Month " + Paging, c =>
        {
            int y = c.ReqInt("@Year"), m = c.ReqInt("@Month");
            PostsOfBlog(c, p => p.DateAdded.Year == y && p.DateAdded.Month == m);
        });
        Define("selvavex_GetPostsByDay", "@BloggerId @Year @Month @Day " + Paging, c =>
        {
            int y = c.ReqInt("@Year"), m = c.ReqInt("@Month"), d = c.ReqInt("@Day");
            PostsOfBlog(c, p => p.DateAdded.Year == y && p.DateAdded.Month == m && p.DateAdded.Day == d);
        });
        Define("selvavex_GetPostsByTag", "@BloggerId @TagId " + Paging, c =>
        {
            int tag = c.ReqInt("@TagId");
            var tagged = c.Db.PostTags.Where(l => l.TagId == tag).Select(l => l.PostId).ToHashSet();
            PostsOfBlog(c, p => tagged.Contains(p.ID));
        });
        Define("selvavex_GetHostPosts", Paging, GetHostPosts);
        Define("selvavex_GetPost", "@BloggerId @PostId @ActiveOnly?", GetPost);
        Define("selvavex_InsertPost", "@Title @AuthorName? @Text? @Column? @Description? @BlogId @DateAdded? @PostConfig? @Slug? @DateSyndicated? @ID?", InsertPost);
        Define("selvavex_UpdatePost", "@Id @Title @Text? @Author? @Description? @DateUpdated? @PostConfig? @Slug? @BlogId", UpdatePost);
        Define("selvavex_DeletePost", "@PostId", DeletePost);
        Define("selvavex_InsertViewCounts", "@BloggerId @PostId @IsWeb", InsertViewCounts);
        Define("selvavex_GetMainFeeds", "@TotalCount", c => Feeds(c, null));
        Define("selvavex_GetFeeds", "@BlogId @TotalCount", c => Feeds(c, c.ReqInt("@BlogId")));
        // comments (feedback)
        Define("selvavex_GetComments", "@PostId " + Paging, GetComments);
        Define("selvavex_GetCommentsByBlogger", "@BlogId " + Paging, GetCommentsByBlogger);
        Define("selvavex_InsertFeedback", "@BlogId? @Title? @Body? @PostId @Author? @IsBlogAuthor? @Email? @Url? @FeedbackType? @StatusFlag? @IpAddress? @DateCreated? @DateModified? @IsAnonymouse? @Id?", InsertFeedback);
        Define("selvavex_DeleteFeedback", "@Id", DeleteFeedback);
        // tags
        Define("selvavex_GetTagsByBlogger", "@BlogId", GetTagsByBlogger);
        Define("selvavex_GetTagsByPost", "@PostId", GetTagsByPost);
        Define("selvavex_CreateTag", "@BlogId @TagTitle @Description? @Id?", CreateTag);
        Define("selvavex_DeleteTag", "@TagId", DeleteTag);
        Define("selvavex_BuildTagsForPost", "@BlogId @PostId @TagList?", BuildTagsForPost);
    }

    #region calling

    /// <summary>Runs an RPC call the way SQL Server resolves it: the procedure must exist, the arguments must match.</summary>
    public static Call Execute(Store store, Session session, string name, List<Param> args)
    {
        // Any schema or database prefix is dropped, so other.Name resolves to the same procedure
        // as dbo.Name. SQL Server would look for Name in schema other.
        string bare = BareName(name);
        Call? call = null;
        store.Run(session, db =>
        {
            if (!db.Procedures.Contains(bare, StringComparer.OrdinalIgnoreCase) || !All.TryGetValue(bare, out var procedure))
                throw new SqlError(2812, $"Could not find stored procedure '{name}'.", 62);
            if (args.FirstOrDefault(a => !procedure.Parameters.Any(p => Same(p.TrimEnd('?'), a.Name))) is { } extra)
                throw new SqlError(8145, $"{extra.Name} is not a parameter for procedure {bare}.", 2);
            if (procedure.Parameters.FirstOrDefault(p => !p.EndsWith('?') && !args.Any(a => Same(p, a.Name))) is { } missing)
                throw new SqlError(201, $"Procedure or function '{bare}' expects parameter '{missing}', which was not supplied.", 4);
            call = new Call(db, bare, args);
            procedure.Body(call);
            return call.Changed;
        });
        return call!;
    }

    static readonly Regex Comments = new(@"--[^\r\n]*|/\*[\s\S]*?\*/");
    static readonly Regex Definitions = new(
        @"\bCREATE\s+(?:OR\s+ALTER\s+)?PROC(?:EDURE)?\s+(?<create>[^\s(;,]+)|\bDROP\s+PROC(?:EDURE)?\s+(?:IF\s+EXISTS\s+)?(?<drop>[^\s(;,]+(?:\s*,\s*[^\s(;,]+)*)",
        RegexOptions.IgnoreCase);

    /// <summary>A SQL batch of an install script: CREATE PROCEDURE makes the name callable, DROP PROCEDURE removes it.</summary>
    public static bool RunBatch(Db db, string sql)
    {
        bool changed = false;
        // Only procedure names are taken from the script. The T-SQL body of each procedure is
        // never run, so a change to a script's procedure text changes nothing here. Dropping a
        // name that does not exist is ignored, even without IF EXISTS, where SQL Server raises
        // error 3701.
        foreach (Match m in Definitions.Matches(Comments.Replace(sql, " ")))
        {
            if (m.Groups["create"].Success)
            {
                string name = BareName(m.Groups["create"].Value);
                // A plain CREATE PROCEDURE for a name that already exists is skipped silently. SQL
                // Server raises error 2714 for it, and only CREATE OR ALTER replaces an existing
                // procedure.
                if (db.Procedures.Contains(name, StringComparer.OrdinalIgnoreCase)) continue;
                db.Procedures.Add(name);
                changed = true;
            }
            else
                foreach (string name in m.Groups["drop"].Value.Split(',').Select(BareName))
                    changed |= db.Procedures.RemoveAll(p => Same(p, name)) > 0;
        }
        if (changed) db.Procedures.Sort(StringComparer.OrdinalIgnoreCase);
        return changed;
    }

    /// <summary>"[dbo].[Name]", "dbo.Name" and "Name" all name the procedure Name.</summary>
    static string BareName(string name) => name.Trim().Split('.')[^1].Trim('[', ']', '"', ' ');

    /// <summary>Text comparison as in SQL Server's default collation: case-insensitive, trailing blanks ignored.</summary>
    public static bool Same(string? a, string? b) => string.Equals(a?.TrimEnd(), b?.TrimEnd(), StringComparison.OrdinalIgnoreCase);

    static List<string> SplitList(string? list) =>
        (list ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();

    #endregion

    #region install, applications and roles

    static void VersionGetCurrent(Call c)
    {
        var rs = c.Select("Major int, Minor int, Build int");
        var latest = c.Db.Versions.OrderByDescending(v => (v.Major, v.Minor, v.Build)).FirstOrDefault();
        if (latest != null) rs.Add(latest.Major, latest.Minor, latest.Build);
    }

    static void VersionAdd(Call c)
    {
        var row = new VersionRow { Major = c.ReqInt("@Major"), Minor = c.ReqInt("@Minor"), Build = c.ReqInt("@Build"), DateInstalled = DateTime.UtcNow };
        c.Db.Versions.Add(row);
        c.Affected(1, Command.Insert);
    }

    static ApplicationRow? FindApplication(Db db, string? name) => db.Applications.FirstOrDefault(a => Same(a.ApplicationName, name));

    static ApplicationRow EnsureApplication(Call c, string name)
    {
        if (FindApplication(c.Db, name) is { } found) return found;
        var app = new ApplicationRow { ApplicationId = Guid.NewGuid(), ApplicationName = name };
        c.Db.Applications.Add(app);
        c.Changed = true;
        return app;
    }

    static void CreateApplication(Call c) => c.Out("@ApplicationId", EnsureApplication(c, c.ReqStr("@ApplicationName")).ApplicationId);

    static List<RoleRow> RolesOf(Db db, string? applicationName) =>
        FindApplication(db, applicationName) is { } app ? db.Roles.Where(r => r.ApplicationId == app.ApplicationId).ToList() : new();

    static bool InRole(Db db, UserRow user, RoleRow role) => db.UsersInRoles.Any(l => l.UserId == user.UserId && l.RoleId == role.RoleId);

    /// <summary>One row affected for a new role, none for a role the application already has.</summary>
    static void CreateRole(Call c)
    {
        string applicationName = c.ReqStr("@ApplicationName"), roleName = c.ReqStr("@RoleName");
        var app = EnsureApplication(c, applicationName);
        if (RolesOf(c.Db, applicationName).Any(r => Same(r.RoleName, roleName))) { c.Affected(0, Command.Insert); return; }
        c.Db.Roles.Add(new RoleRow { RoleId = Guid.NewGuid(), ApplicationId = app.ApplicationId, RoleName = roleName });
        c.Affected(1, Command.Insert);
    }

    /// <summary>Comma lists of users and roles; unknown names are skipped, existing memberships kept.</summary>
    static void AddUsersToRoles(Call c)
    {
        var roles = RolesOf(c.Db, c.Str("@ApplicationName"));
        var users = SplitList(c.Str("@UserNames")).Select(n => FindUser(c.Db, n)).ToList();
        var wanted = SplitList(c.Str("@RoleNames")).Select(n => roles.FirstOrDefault(r => Same(r.RoleName, n))).ToList();
        int added = 0;
        foreach (var user in users.OfType<UserRow>())
            foreach (var role in wanted.OfType<RoleRow>().Where(r => !InRole(c.Db, user, r)))
            {
                c.Db.UsersInRoles.Add(new UserInRoleRow { UserId = user.UserId, RoleId = role.RoleId });
                added++;
            }
        c.Affected(added, Command.Insert);
    }

    /// <summary>Answers by rows affected: 1 when the user is in the role, else 0.</summary>
    static void IsUserInRole(Call c)
    {
        var user = FindUser(c.Db, c.Str("@UserName"));
        var role = RolesOf(c.Db, c.Str("@ApplicationName")).FirstOrDefault(r => Same(r.RoleName, c.Str("@RoleName")));
        bool member = user != null && role != null && InRole(c.Db, user, role);
        c.Affected(member ? 1 : 0, Command.Insert, changesData: false);
    }

    static void GetRolesForUser(Call c)
    {
        var user = FindUser(c.Db, c.Str("@UserName"));
        var rs = c.Select("RoleName nvarchar");
        if (user == null) return;
        foreach (var role in RolesOf(c.Db, c.Str("@ApplicationName")).Where(r => InRole(c.Db, user, r)).OrderBy(r => r.RoleName, StringComparer.OrdinalIgnoreCase))
            rs.Add(role.RoleName);
    }

    static void GetUsersInRoles(Call c)
    {
        var role = RolesOf(c.Db, c.Str("@ApplicationName")).FirstOrDefault(r => Same(r.RoleName, c.Str("@RoleName")));
        var rs = c.Select("UserName nvarchar");
        if (role == null) return;
        foreach (var user in c.Db.Users.Where(u => InRole(c.Db, u, role)).OrderBy(u => u.UserName, StringComparer.OrdinalIgnoreCase))
            rs.Add(user.UserName);
    }

    #endregion

    #region membership

    const string UserColumns = "UserName nvarchar, UserId uniqueidentifier, Email nvarchar, PasswordQuestion nvarchar, Comment nvarchar, " +
        "IsApproved bit, IsLockedOut bit, CreateDate datetime, LastLoginDate datetime, LastActivityDate datetime, " +
        "LastPasswordChangedDate datetime, LastLockoutDate datetime";

    static object?[] UserValues(UserRow u) =>
        [u.UserName, u.UserId, u.Email, u.PasswordQuestion, u.Comment, u.IsApproved, u.IsLockedOut,
         u.CreateDate, u.LastLoginDate, u.LastActivityDate, u.LastPasswordChangedDate, u.LastLockoutDate];

    static UserRow? FindUser(Db db, string? name) => name == null ? null : db.Users.FirstOrDefault(u => Same(u.UserName, name));

    /// <summary>1 row affected and @UserId on success; 0 and NULL for a taken name, or (with @UniqueEmail = 1) a taken e-mail.</summary>
    static void CreateUser(Call c)
    {
        string name = c.ReqStr("@UserName"), password = c.ReqStr("@Password");
        string? email = c.Str("@Email"), salt = c.Str("@PasswordSalt"), question = c.Str("@PasswordQuestion"), answer = c.Str("@PasswordAnswer");
        DateTime now = c.Date("@CurrentTimeUtc") ?? DateTime.UtcNow, created = c.Date("@CreateDate") ?? now;
        bool approved = c.Bool("@IsApproved") ?? true, uniqueEmail = c.Bool("@UniqueEmail") ?? false;
        int format = c.Int("@PasswordFormat") ?? 0;
        var id = Guid.NewGuid();
        c.Out("@UserId", null);
        if (FindUser(c.Db, name) != null || uniqueEmail && email != null && c.Db.Users.Any(u => Same(u.Email, email)))
        {
            c.Affected(0, Command.Insert);
            return;
        }
        c.Db.Users.Add(new UserRow
        {
            UserId = id, UserName = name, Email = email, Password = password, PasswordSalt = salt, PasswordFormat = format,
            PasswordQuestion = question, PasswordAnswer = answer, IsApproved = approved,
            CreateDate = created, LastLoginDate = created, LastActivityDate = created, LastPasswordChangedDate = created,
            LastLockoutDate = Never, FailedPasswordAttemptWindowStart = Never, FailedPasswordAnswerAttemptWindowStart = Never,
        });
        c.Out("@UserId", id);
        c.Affected(1, Command.Insert);
    }

    /// <summary>The stored password row (none for an unknown user), then with @UpdateLastLoginActivityDate = 1 the login stamp.</summary>
    static void GetPasswordWithFormat(Call c)
    {
        var user = FindUser(c.Db, c.Str("@UserName"));
        DateTime now = c.Date("@CurrentTimeUtc") ?? DateTime.UtcNow;
        var rs = c.Select("Password nvarchar, PasswordFormat int, PasswordSalt nvarchar, FailedPasswordAttemptCount int, " +
            "FailedPasswordAnswerAttemptCount int, IsApproved bit, IsLockedOut bit, LastLoginDate datetime, LastActivityDate datetime");
        if (user == null) return;
        rs.Add(user.Password, user.PasswordFormat, user.PasswordSalt, user.FailedPasswordAttemptCount, user.FailedPasswordAnswerAttemptCount,
            user.IsApproved, user.IsLockedOut, user.LastLoginDate, user.LastActivityDate);
        if (c.Bool("@UpdateLastLoginActivityDate") != true) return;
        user.LastLoginDate = user.LastActivityDate = now;
        c.Changed = true;
    }

    /// <summary>
    /// Records a login attempt of a user who is not locked out (1 row affected). A correct password
    /// resets the failure count (and stamps the dates when asked); a wrong one counts failures in a
    /// window of @PasswordAttemptWindow minutes from the first, and locks out at the limit.
    /// </summary>
    static void UpdateUserInfo(Call c)
    {
        var user = FindUser(c.Db, c.Str("@UserName"));
        bool correct = c.Bool("@IsPasswordCorrect") == true, stamp = c.Bool("@UpdateLastLoginActivityDate") == true;
        int maxAttempts = c.Int("@MaxInvalidPasswordAttempts") ?? 0, window = c.Int("@PasswordAttemptWindow") ?? 0;
        DateTime now = c.Date("@CurrentTimeUtc") ?? DateTime.UtcNow;
        DateTime? lastLogin = c.Date("@LastLoginDate"), lastActivity = c.Date("@LastActivityDate");
        if (user == null || user.IsLockedOut) { c.Affected(0, Command.Update); return; }
        if (correct)
        {
            user.FailedPasswordAttemptCount = 0;
            user.FailedPasswordAttemptWindowStart = Never;
            if (stamp) (user.LastLoginDate, user.LastActivityDate) = (lastLogin ?? now, lastActivity ?? now);
        }
        else
        {
            bool windowOver = user.FailedPasswordAttemptCount == 0 || now > user.FailedPasswordAttemptWindowStart.AddMinutes(window);
            user.FailedPasswordAttemptCount = windowOver ? 1 : user.FailedPasswordAttemptCount + 1;
            if (windowOver) user.FailedPasswordAttemptWindowStart = now;
            if (maxAttempts > 0 && user.FailedPasswordAttemptCount >= maxAttempts) (user.IsLockedOut, user.LastLockoutDate) = (true, now);
        }
        c.Affected(1, Command.Update);
    }

    static void GetUserByName(Call c)
    {
        var user = FindUser(c.Db, c.Str("@UserName"));
        if (user != null && c.Bool("@UpdateLastActivity") == true)
        {
            user.LastActivityDate = c.Date("@CurrentTimeUtc") ?? DateTime.UtcNow;
            c.Changed = true;
        }
        var rs = c.Select(UserColumns);
        if (user != null) rs.Add(UserValues(user));
    }

    static void SetPassword(Call c)
    {
        string name = c.ReqStr("@UserName"), password = c.ReqStr("@NewPassword");
        string? salt = c.Str("@PasswordSalt");
        int? format = c.Int("@PasswordFormat");
        DateTime now = c.Date("@CurrentTimeUtc") ?? DateTime.UtcNow;
        var user = FindUser(c.Db, name);
        if (user == null) { c.Affected(0, Command.Update); return; }
        (user.Password, user.PasswordSalt, user.PasswordFormat, user.LastPasswordChangedDate) = (password, salt, format ?? user.PasswordFormat, now);
        c.Affected(1, Command.Update);
    }

    /// <summary>The first user (by creation) with that e-mail, as one scalar; no row when none has it.</summary>
    static void GetUserByEmail(Call c)
    {
        string? email = c.Str("@Email");
        var rs = c.Select("UserName nvarchar");
        if (c.Db.Users.Where(u => email != null && Same(u.Email, email)).OrderBy(u => u.CreateDate).FirstOrDefault() is { } user) rs.Add(user.UserName);
    }

    /// <summary>The user linked to the Live ID, whose activity is stamped.</summary>
    static void GetUserByLiveId(Call c)
    {
        string? liveId = c.Str("@LiveId");
        DateTime now = c.Date("@CurrentTimeUtc") ?? DateTime.UtcNow;
        var rs = c.Select(UserColumns);
        if (liveId == null || c.Db.Users.FirstOrDefault(u => Same(u.LiveId, liveId)) is not { } user) return;
        user.LastActivityDate = now;
        c.Changed = true;
        rs.Add(UserValues(user));
    }

    /// <summary>Links the user to the Live ID, taking it from any other user; 1 row affected when the user exists.</summary>
    static void AssociateLiveId(Call c)
    {
        string liveId = c.ReqStr("@LiveId");
        var user = FindUser(c.Db, c.Str("@UserName"));
        DateTime now = c.Date("@CurrentTimeUtc") ?? DateTime.UtcNow;
        foreach (var other in c.Db.Users.Where(u => u != user && Same(u.LiveId, liveId))) (other.LiveId, c.Changed) = (null, true);
        if (user == null) { c.Affected(0, Command.Update); return; }
        (user.LiveId, user.LastActivityDate) = (liveId, now);
        c.Affected(1, Command.Update);
    }

    #endregion

    #region blogs

    const string BlogColumns = "BlogId int, Title nvarchar, SubTitle nvarchar, Subfolder nvarchar, Host nvarchar, Owner nvarchar, SkinID nvarchar, " +
        "TimeZone int, ItemCount int, News nvarchar, Flag int, BlogType int, TrackingCode nvarchar, CustomMetaTags nvarchar, " +
        "SourceRssUrl nvarchar, CustomCssText nvarchar, PostCount int, CommentCount int, PingTrackCount int, LastUpdated datetime";

    /// <summary>Counts from the data: active posts, the latest update of any post (NULL with none), approved comments and ping/trackbacks.</summary>
    static object?[] BlogValues(Db db, BlogRow b)
    {
        var all = db.Posts.Where(p => p.BlogId == b.BlogId).ToList();
        var posts = all.Where(IsActive).ToList();
        var feedback = db.Feedback.Where(f => f.BlogId == b.BlogId && IsApproved(f)).ToList();
        DateTime? lastUpdated = all.Count == 0 ? null : all.Max(p => p.DateUpdated);
        return [b.BlogId, b.Title, b.SubTitle, b.Subfolder, b.Host, b.Owner, b.SkinID, b.TimeZone, b.ItemCount, b.News, b.Flag, b.BlogType,
            b.TrackingCode, b.CustomMetaTags, b.SourceRssUrl, b.CustomCssText, posts.Count, feedback.Count(f => f.FeedbackType != 2),
            feedback.Count(f => f.FeedbackType == 2), lastUpdated];
    }

    static SqlError ForeignKey(string constraint, string table, string column) =>
        new(547, $"The INSERT statement conflicted with the FOREIGN KEY constraint \"{constraint}\". The conflict occurred in database \"Selvavex\", table \"dbo.{table}\", column '{column}'.", 0);

    /// <summary>
    /// A new blog (1 row affected; 0 when the subfolder is taken): skin "Default", 10 posts a page,
    /// time zone 0, no switches (Flag 0), BlogType 0.
    /// </summary>
    static void CreateBlogger(Call c)
    {
        string subfolder = c.ReqStr("@SubFolder"), owner = c.ReqStr("@OwnerName");
        string? title = c.Str("@Title"), host = c.Str("@Host");
        DateTime now = c.Date("@CurrentTimeUtc") ?? DateTime.UtcNow;
        if (c.Db.Blogs.Any(b => Same(b.Subfolder, subfolder))) { c.Affected(0, Command.Insert); return; }
        c.Db.Blogs.Add(new BlogRow
        {
            BlogId = c.Db.NextId("Blogs", c.Db.Blogs.Select(b => b.BlogId)), Title = title ?? "", Subfolder = subfolder, Host = host ?? "",
            Owner = owner, SkinID = "Default", TimeZone = 0, ItemCount = 10, Flag = 0, BlogType = 0, DateCreated = now,
        });
        c.Affected(1, Command.Insert);
    }

    static void GetBloggers(Call c)
    {
        var rs = c.Select(BlogColumns);
        foreach (var blog in c.Db.Blogs.OrderBy(b => b.BlogId)) rs.Add(BlogValues(c.Db, blog));
    }

    static void UpdateBlogger(Call c)
    {
        int id = c.ReqInt("@BlogId");
        int? timeZone = c.Int("@TimeZone"), itemCount = c.Int("@ItemCount"), flag = c.Int("@Flag"), blogType = c.Int("@BlogType");
        string? title = c.Str("@Title"), subTitle = c.Str("@SubTitle"), skin = c.Str("@SkinId"), news = c.Str("@News"), tracking = c.Str("@TrackingCode"),
            metaTags = c.Str("@CustomMetaTags"), rss = c.Str("@SourceRssUrl"), owner = c.Str("@OwnerName"), css = c.Str("@CustomCssText");
        var b = c.Db.Blogs.FirstOrDefault(b => b.BlogId == id);
        if (b == null) { c.Affected(0, Command.Update); return; }
        (b.Title, b.SubTitle, b.SkinID, b.News, b.TrackingCode) = (title ?? "", subTitle, skin ?? "Default", news, tracking);
        (b.CustomMetaTags, b.SourceRssUrl, b.Owner, b.CustomCssText) = (metaTags, rss, owner ?? b.Owner, css);
        (b.TimeZone, b.ItemCount, b.Flag, b.BlogType) = (timeZone ?? 0, itemCount > 0 ? itemCount.Value : b.ItemCount, flag ?? 0, blogType ?? 0);
        c.Affected(1, Command.Update);
    }

    /// <summary>One row a month with active posts, newest first; Day is the 1st, so the row makes a valid date.</summary>
    static void GetMonthArchive(Call c)
    {
        int blogId = c.ReqInt("@BloggerId");
        var rs = c.Select("BlogId int, year int, Month int, Day int, Count int");
        foreach (var month in c.Db.Posts.Where(p => p.BlogId == blogId && IsActive(p)).GroupBy(p => (p.DateAdded.Year, p.DateAdded.Month)).OrderByDescending(g => g.Key))
            rs.Add(blogId, month.Key.Year, month.Key.Month, 1, month.Count());
    }

    #endregion

    #region posts

    const string PostColumns = "ID int, BlogId int, Title nvarchar, Author nvarchar, Description nvarchar, Slug nvarchar, Column nvarchar, " +
        "PostConfig int, DateAdded datetime, DateUpdated datetime, DateSyndicated datetime, FeedBackCount int, WebCount int, AggCount int, " +
        "Score int, Text nvarchar";

    static bool IsActive(PostRow p) => (p.PostConfig & 1) != 0;                              // PostConfigFlags.IsActive

    static object?[] PostValues(Db db, PostRow p) =>
        [p.ID, p.BlogId, p.Title, p.Author, p.Description, p.Slug, p.Column, p.PostConfig, p.DateAdded, p.DateUpdated, p.DateSyndicated,
         db.Feedback.Count(f => f.PostId == p.ID && IsApproved(f)), p.WebCount, p.AggCount, p.Score, p.Text];

    static IEnumerable<PostRow> Newest(IEnumerable<PostRow> posts) => posts.OrderByDescending(p => p.DateAdded).ThenByDescending(p => p.ID);

    /// <summary>A zero-based page of rows, then a second result set with the TotalRecords row.</summary>
    static void Page<T>(Call c, IEnumerable<T> rows, string columns, Func<T, object?[]> values)
    {
        int index = c.ReqInt("@PageIndex"), size = c.ReqInt("@PageSize");
        var all = rows.ToList();
        var page = c.Select(columns);
        if (index >= 0 && size > 0)
            foreach (var row in all.Skip((int)Math.Min(int.MaxValue, (long)index * size)).Take(size)) page.Add(values(row));
        c.Select("TotalRecords int").Add(all.Count);
    }

    static void PostsOfBlog(Call c, Func<PostRow, bool> filter)
    {
        int blogId = c.ReqInt("@BloggerId");
        bool activeOnly = c.Bool("@ActiveOnly") != false;
        Page(c, Newest(c.Db.Posts.Where(p => p.BlogId == blogId && (!activeOnly || IsActive(p)) && filter(p))), PostColumns, p => PostValues(c.Db, p));
    }

    static void GetHostPosts(Call c)
    {
        bool activeOnly = c.Bool("@ActiveOnly") != false;
        Page(c, Newest(c.Db.Posts.Where(p => !activeOnly || IsActive(p))), PostColumns, p => PostValues(c.Db, p));
    }

    /// <summary>The post only if it belongs to that blog.</summary>
    static void GetPost(Call c)
    {
        int blogId = c.ReqInt("@BloggerId"), id = c.ReqInt("@PostId");
        bool activeOnly = c.Bool("@ActiveOnly") != false;
        var rs = c.Select(PostColumns);
        if (c.Db.Posts.FirstOrDefault(p => p.ID == id && p.BlogId == blogId && (!activeOnly || IsActive(p))) is { } post) rs.Add(PostValues(c.Db, post));
    }

    static void InsertPost(Call c)
    {
        int blogId = c.ReqInt("@BlogId");
        DateTime added = c.Date("@DateAdded") ?? DateTime.UtcNow;
        var post = new PostRow
        {
            BlogId = blogId, Title = c.Str("@Title") ?? "", Author = c.Str("@AuthorName"), Text = c.Str("@Text"), Column = c.Str("@Column"),
            Description = c.Str("@Description"), Slug = c.Str("@Slug"), PostConfig = c.Int("@PostConfig") ?? 0,
            DateAdded = added, DateUpdated = added, DateSyndicated = c.Date("@DateSyndicated"),
        };
        if (!c.Db.Blogs.Any(b => b.BlogId == blogId)) throw ForeignKey("FK_selvavex_Posts_Blogs", "selvavex_Blogs", "BlogId");
        post.ID = c.Db.NextId("Posts", c.Db.Posts.Select(p => p.ID));
        c.Db.Posts.Add(post);
        c.Out("@ID", post.ID);
        c.Affected(1, Command.Insert);
    }

    static void UpdatePost(Call c)
    {
        int id = c.ReqInt("@Id"), blogId = c.ReqInt("@BlogId");
        string? title = c.Str("@Title"), text = c.Str("@Text"), author = c.Str("@Author"), description = c.Str("@Description"), slug = c.Str("@Slug");
        DateTime updated = c.Date("@DateUpdated") ?? DateTime.UtcNow;
        int? config = c.Int("@PostConfig");
        var post = c.Db.Posts.FirstOrDefault(p => p.ID == id && p.BlogId == blogId);
        if (post == null) { c.Affected(0, Command.Update); return; }
        (post.Title, post.Text, post.Author, post.Description, post.Slug) = (title ?? "", text, author, description, slug);
        (post.DateUpdated, post.PostConfig) = (updated, config ?? post.PostConfig);
        c.Affected(1, Command.Update);
    }

    /// <summary>Removes the post with its tag links and its comments; rows affected counts the post only.</summary>
    static void DeletePost(Call c)
    {
        int id = c.ReqInt("@PostId");
        c.Changed |= c.Db.PostTags.RemoveAll(l => l.PostId == id) + c.Db.Feedback.RemoveAll(f => f.PostId == id) > 0;
        c.Affected(c.Db.Posts.RemoveAll(p => p.ID == id), Command.Delete);
    }

    /// <summary>One more web view (@IsWeb = 1) or aggregator view (0) of the post.</summary>
    static void InsertViewCounts(Call c)
    {
        int blogId = c.ReqInt("@BloggerId"), id = c.ReqInt("@PostId");
        bool web = c.ReqBool("@IsWeb");
        var post = c.Db.Posts.FirstOrDefault(p => p.ID == id && p.BlogId == blogId);
        if (post == null) { c.Affected(0, Command.Update); return; }
        if (web) post.WebCount++;
        else post.AggCount++;
        c.Affected(1, Command.Update);
    }

    /// <summary>The newest active posts of one blog, or of all blogs.</summary>
    static void Feeds(Call c, int? blogId)
    {
        int count = c.ReqInt("@TotalCount");
        var rs = c.Select(PostColumns);
        foreach (var post in Newest(c.Db.Posts.Where(p => IsActive(p) && (blogId == null || p.BlogId == blogId))).Take(Math.Max(0, count)))
            rs.Add(PostValues(c.Db, post));
    }

    #endregion

    #region comments

    const string CommentColumns = "ID int, blogId int, PostId int, Title nvarchar, Author nvarchar, Email nvarchar, Url nvarchar, IpAddress nvarchar, " +
        "FeedbackType int, StatusFlag int, IsBlogAuthor bit, IsAnonymouse bit, DateCreated datetime, DateModified datetime, Body nvarchar";

    static bool IsApproved(FeedbackRow f) => (f.StatusFlag & 1) != 0;                        // CommentStatusFlags.Approved

    static object?[] CommentValues(FeedbackRow f) =>
        [f.ID, f.BlogId, f.PostId, f.Title, f.Author, f.Email, f.Url, f.IpAddress, f.FeedbackType, f.StatusFlag, f.IsBlogAuthor,
         f.IsAnonymouse, f.DateCreated, f.DateModified, f.Body];

    static IEnumerable<FeedbackRow> Newest(IEnumerable<FeedbackRow> feedback) => feedback.OrderByDescending(f => f.DateCreated).ThenByDescending(f => f.ID);

    /// <summary>Page index -1 gives all the post's comments and no second result set.</summary>
    static void GetComments(Call c)
    {
        int postId = c.ReqInt("@PostId");
        bool activeOnly = c.Bool("@ActiveOnly") != false;
        var comments = Newest(c.Db.Feedback.Where(f => f.PostId == postId && (!activeOnly || IsApproved(f))));
        if (c.ReqInt("@PageIndex") != -1) { Page(c, comments, CommentColumns, CommentValues); return; }
        var rs = c.Select(CommentColumns);
        foreach (var comment in comments) rs.Add(CommentValues(comment));
    }

    /// <summary>The comments on all posts of a blog; active only: approved comments on active posts.</summary>
    static void GetCommentsByBlogger(Call c)
    {
        int blogId = c.ReqInt("@BlogId");
        bool activeOnly = c.Bool("@ActiveOnly") != false;
        var posts = c.Db.Posts.Where(p => !activeOnly || IsActive(p)).Select(p => p.ID).ToHashSet();
        Page(c, Newest(c.Db.Feedback.Where(f => f.BlogId == blogId && posts.Contains(f.PostId) && (!activeOnly || IsApproved(f)))), CommentColumns, CommentValues);
    }

    /// <summary>@Id = the new comment's id, on the post's blog; no row (and @Id NULL) for an unknown post.</summary>
    static void InsertFeedback(Call c)
    {
        int? postId = c.Int("@PostId");
        DateTime created = c.Date("@DateCreated") ?? DateTime.UtcNow;
        var row = new FeedbackRow
        {
            PostId = postId ?? 0, Title = c.Str("@Title"), Body = c.Str("@Body"), Author = c.Str("@Author"), Email = c.Str("@Email"),
            Url = c.Str("@Url"), IpAddress = c.Str("@IpAddress"), IsBlogAuthor = c.Bool("@IsBlogAuthor") ?? false,
            IsAnonymouse = c.Bool("@IsAnonymouse") ?? false, FeedbackType = c.Int("@FeedbackType") ?? 1, StatusFlag = c.Int("@StatusFlag") ?? 0,
            DateCreated = created, DateModified = c.Date("@DateModified") ?? created,
        };
        c.Out("@Id", null);
        if (c.Db.Posts.FirstOrDefault(p => p.ID == postId) is not { } post) { c.Affected(0, Command.Insert); return; }
        row.BlogId = post.BlogId;
        row.ID = c.Db.NextId("Feedback", c.Db.Feedback.Select(f => f.ID));
        c.Db.Feedback.Add(row);
        c.Out("@Id", row.ID);
        c.Affected(1, Command.Insert);
    }

    static void DeleteFeedback(Call c)
    {
        int id = c.ReqInt("@Id");
        c.Affected(c.Db.Feedback.RemoveAll(f => f.ID == id), Command.Delete);
    }

    #endregion

    #region tags

    const string TagColumns = "Id int, BlogId int, title nvarchar, Description nvarchar, Count int";

    /// <summary>Count is the number of active posts carrying the tag.</summary>
    static void SelectTags(Call c, IEnumerable<TagRow> tags)
    {
        var active = c.Db.Posts.Where(IsActive).Select(p => p.ID).ToHashSet();
        var rs = c.Select(TagColumns);
        foreach (var t in tags.OrderBy(t => t.Title, StringComparer.OrdinalIgnoreCase))
            rs.Add(t.Id, t.BlogId, t.Title ?? "", t.Description, c.Db.PostTags.Count(l => l.TagId == t.Id && active.Contains(l.PostId)));
    }

    static void GetTagsByBlogger(Call c)
    {
        int blogId = c.ReqInt("@BlogId");
        SelectTags(c, c.Db.Tags.Where(t => t.BlogId == blogId));
    }

    static void GetTagsByPost(Call c)
    {
        int postId = c.ReqInt("@PostId");
        var linked = c.Db.PostTags.Where(l => l.PostId == postId).Select(l => l.TagId).ToHashSet();
        SelectTags(c, c.Db.Tags.Where(t => linked.Contains(t.Id)));
    }

    /// <summary>@Id = the tag's id; a title the blog already has gives back the existing tag. No rows-affected count.</summary>
    static void CreateTag(Call c)
    {
        int blogId = c.ReqInt("@BlogId");
        string title = (c.Str("@TagTitle") ?? "").Trim();
        string? description = c.Str("@Description");
        if (c.Db.Tags.FirstOrDefault(t => t.BlogId == blogId && Same(t.Title, title)) is { } existing) { c.Out("@Id", existing.Id); return; }
        if (!c.Db.Blogs.Any(b => b.BlogId == blogId)) throw ForeignKey("FK_selvavex_Tags_Blogs", "selvavex_Blogs", "BlogId");
        var tag = new TagRow { Id = c.Db.NextId("Tags", c.Db.Tags.Select(t => t.Id)), BlogId = blogId, Title = title, Description = description };
        c.Db.Tags.Add(tag);
        c.Out("@Id", tag.Id);
        c.Changed = true;
    }

    /// <summary>Removes the tag and its post links; rows affected counts the tag only.</summary>
    static void DeleteTag(Call c)
    {
        int id = c.ReqInt("@TagId");
        c.Changed |= c.Db.PostTags.RemoveAll(l => l.TagId == id) > 0;
        c.Affected(c.Db.Tags.RemoveAll(t => t.Id == id), Command.Delete);
    }

    /// <summary>The comma list of tag ids (of this blog's tags) replaces the post's tags; rows affected = links made.</summary>
    static void BuildTagsForPost(Call c)
    {
        int blogId = c.ReqInt("@BlogId"), postId = c.ReqInt("@PostId");
        var items = SplitList(c.Str("@TagList"));
        var tags = c.Db.Tags.Where(t => t.BlogId == blogId && items.Contains(t.Id.ToString(CultureInfo.InvariantCulture))).Select(t => t.Id).ToList();
        if (tags.Count > 0 && !c.Db.Posts.Any(p => p.ID == postId)) throw ForeignKey("FK_selvavex_PostTags_Posts", "selvavex_Posts", "ID");
        c.Changed |= c.Db.PostTags.RemoveAll(l => l.PostId == postId) > 0;
        c.Db.PostTags.AddRange(tags.Select(id => new PostTagRow { PostId = postId, TagId = id }));
        c.Affected(tags.Count, Command.Insert);
    }

    #endregion
}
