/*
 * Selvavex stored procedures (SQL Server 2008 or later), run after the Installation.*.sql scripts.
 * The schema owner is the template parameter "owner", written in braces in every object name and
 * filled (e.g. with dbo) before execution. Batches are separated by lines that hold only GO.
 *
 * Conventions:
 * - names and parameters as Data/SelvavexSqlHelper.cs sends them, result columns as
 *   Data/DataHelper.cs reads them (int columns are int, flags are bit);
 * - procedures whose rows-affected count is read leave NOCOUNT off for the statement that
 *   produces it, and switch it on around the statements that must not add to it;
 * - paged procedures take a zero-based page index and return the page, then one row TotalRecords;
 * - "active only" means active posts (PostConfig & 1) and approved comments (StatusFlag & 1);
 * - lists are newest first.
 */

/* Splits a comma list into trimmed, non-empty items. */
CREATE FUNCTION [{owner}].[selvavex_SplitList] (@List nvarchar(max))
RETURNS @Items TABLE ([Item] nvarchar(4000) NOT NULL)
AS
BEGIN
    DECLARE @Start int, @End int, @Length int, @Item nvarchar(4000)
    SELECT @Start = 1, @Length = ISNULL(DATALENGTH(@List) / 2, 0)
    WHILE @Start <= @Length
    BEGIN
        SET @End = CHARINDEX(N',', @List, @Start)
        IF @End = 0 SET @End = @Length + 1
        SET @Item = LTRIM(RTRIM(SUBSTRING(@List, @Start, @End - @Start)))
        IF @Item <> N'' INSERT INTO @Items ([Item]) VALUES (@Item)
        SET @Start = @End + 1
    END
    RETURN
END
GO

/* Posts with the columns DataHelper.LoadPost reads; FeedBackCount counts approved feedback. */
CREATE VIEW [{owner}].[selvavex_PostsView]
AS
SELECT p.[ID], p.[BlogId], p.[Title], p.[Author], p.[Text], p.[Column], p.[Description], p.[Slug],
       p.[DateAdded], p.[DateUpdated], p.[DateSyndicated], p.[PostConfig], p.[Score], p.[WebCount], p.[AggCount],
       (SELECT COUNT(*) FROM [{owner}].[selvavex_Feedback] f
        WHERE f.[PostId] = p.[ID] AND (f.[StatusFlag] & 1) = 1) AS [FeedBackCount]
FROM [{owner}].[selvavex_Posts] p
GO

/* Tags with the columns DataHelper.LoadTag reads; Count counts the tag's active posts. */
CREATE VIEW [{owner}].[selvavex_TagsView]
AS
SELECT t.[Id], t.[BlogId], t.[Title], t.[Description],
       (SELECT COUNT(*) FROM [{owner}].[selvavex_PostTags] pt
        JOIN [{owner}].[selvavex_Posts] p ON p.[ID] = pt.[PostId]
        WHERE pt.[TagId] = t.[Id] AND (p.[PostConfig] & 1) = 1) AS [Count]
FROM [{owner}].[selvavex_Tags] t
GO

/* ---------------------------------------------------------------- install and status */

CREATE PROCEDURE [{owner}].[selvavex_VersionGetCurrent]
AS
SET NOCOUNT ON
SELECT TOP 1 [Major], [Minor], [Build]
FROM [{owner}].[selvavex_Version]
ORDER BY [Major] DESC, [Minor] DESC, [Build] DESC, [Id] DESC
GO

CREATE PROCEDURE [{owner}].[selvavex_versionadd]
    @Major int,
    @Minor int,
    @Build int
AS
INSERT INTO [{owner}].[selvavex_Version] ([Major], [Minor], [Build], [DateCreated])
VALUES (@Major, @Minor, @Build, GETUTCDATE())
GO

/* Returns the id of the named application, creating the application when it is new. */
CREATE PROCEDURE [{owner}].[Selvavex_Applications_CreateApplication]
    @ApplicationName nvarchar(256),
    @ApplicationId uniqueidentifier = NULL OUTPUT
AS
SET NOCOUNT ON
SET @ApplicationId = NULL
SELECT @ApplicationId = [ApplicationId]
FROM [{owner}].[selvavex_Applications] WITH (UPDLOCK, HOLDLOCK)
WHERE [LoweredApplicationName] = LOWER(@ApplicationName)
IF @ApplicationId IS NULL
BEGIN
    SET @ApplicationId = NEWID()
    INSERT INTO [{owner}].[selvavex_Applications] ([ApplicationId], [ApplicationName], [LoweredApplicationName])
    VALUES (@ApplicationId, @ApplicationName, LOWER(@ApplicationName))
END
GO

/* ---------------------------------------------------------------- roles */

/* Rows affected: 1 for a new role, 0 for a role that exists in the application. */
CREATE PROCEDURE [{owner}].[selvavex_Roles_CreateRole]
    @ApplicationName nvarchar(256),
    @RoleName nvarchar(256)
AS
DECLARE @ApplicationId uniqueidentifier
SET NOCOUNT ON
EXEC [{owner}].[Selvavex_Applications_CreateApplication] @ApplicationName, @ApplicationId OUTPUT
SET NOCOUNT OFF
INSERT INTO [{owner}].[selvavex_Roles] ([ApplicationId], [RoleName], [LoweredRoleName])
SELECT @ApplicationId, @RoleName, LOWER(@RoleName)
WHERE NOT EXISTS (SELECT 1 FROM [{owner}].[selvavex_Roles] WITH (UPDLOCK, HOLDLOCK)
                  WHERE [ApplicationId] = @ApplicationId AND [LoweredRoleName] = LOWER(@RoleName))
GO

/* Adds every listed user to every listed role of the application; unknown names are skipped. */
CREATE PROCEDURE [{owner}].[selvavex_UsersInRoles_AddUsersToRoles]
    @ApplicationName nvarchar(256),
    @Usernames nvarchar(max),
    @RoleNames nvarchar(max),
    @CurrentTimeUtc datetime = NULL
AS
INSERT INTO [{owner}].[selvavex_UsersInRoles] ([UserId], [RoleId])
SELECT DISTINCT u.[UserId], r.[RoleId]
FROM [{owner}].[selvavex_SplitList](@Usernames) un
JOIN [{owner}].[selvavex_Users] u ON u.[LoweredUserName] = LOWER(un.[Item])
CROSS JOIN [{owner}].[selvavex_SplitList](@RoleNames) rn
JOIN [{owner}].[selvavex_Roles] r ON r.[LoweredRoleName] = LOWER(rn.[Item])
JOIN [{owner}].[selvavex_Applications] a ON a.[ApplicationId] = r.[ApplicationId]
WHERE a.[LoweredApplicationName] = LOWER(@ApplicationName)
  AND NOT EXISTS (SELECT 1 FROM [{owner}].[selvavex_UsersInRoles] x
                  WHERE x.[UserId] = u.[UserId] AND x.[RoleId] = r.[RoleId])
GO

/* Rows affected: 1 when the user is in the role, 0 otherwise (the membership row is copied). */
CREATE PROCEDURE [{owner}].[selvavex_usersInRoles_IsUserInRole]
    @ApplicationName nvarchar(256),
    @Username nvarchar(256),
    @RoleName nvarchar(256)
AS
DECLARE @Found TABLE ([UserId] uniqueidentifier NOT NULL)
INSERT INTO @Found ([UserId])
SELECT ur.[UserId]
FROM [{owner}].[selvavex_UsersInRoles] ur
JOIN [{owner}].[selvavex_Users] u ON u.[UserId] = ur.[UserId]
JOIN [{owner}].[selvavex_Roles] r ON r.[RoleId] = ur.[RoleId]
JOIN [{owner}].[selvavex_Applications] a ON a.[ApplicationId] = r.[ApplicationId]
WHERE a.[LoweredApplicationName] = LOWER(@ApplicationName)
  AND u.[LoweredUserName] = LOWER(@Username)
  AND r.[LoweredRoleName] = LOWER(@RoleName)
GO

CREATE PROCEDURE [{owner}].[selvavex_UsersInRoles_GetRolesForUser]
    @ApplicationName nvarchar(256),
    @UserName nvarchar(256)
AS
SET NOCOUNT ON
SELECT r.[RoleName]
FROM [{owner}].[selvavex_UsersInRoles] ur
JOIN [{owner}].[selvavex_Users] u ON u.[UserId] = ur.[UserId]
JOIN [{owner}].[selvavex_Roles] r ON r.[RoleId] = ur.[RoleId]
JOIN [{owner}].[selvavex_Applications] a ON a.[ApplicationId] = r.[ApplicationId]
WHERE a.[LoweredApplicationName] = LOWER(@ApplicationName)
  AND u.[LoweredUserName] = LOWER(@UserName)
ORDER BY r.[RoleName]
GO

CREATE PROCEDURE [{owner}].[selvavex_UsersInRoles_GetUsersInRoles]
    @ApplicationName nvarchar(256),
    @RoleName nvarchar(256)
AS
SET NOCOUNT ON
SELECT u.[UserName]
FROM [{owner}].[selvavex_UsersInRoles] ur
JOIN [{owner}].[selvavex_Users] u ON u.[UserId] = ur.[UserId]
JOIN [{owner}].[selvavex_Roles] r ON r.[RoleId] = ur.[RoleId]
JOIN [{owner}].[selvavex_Applications] a ON a.[ApplicationId] = r.[ApplicationId]
WHERE a.[LoweredApplicationName] = LOWER(@ApplicationName)
  AND r.[LoweredRoleName] = LOWER(@RoleName)
ORDER BY u.[UserName]
GO

/* ---------------------------------------------------------------- membership (site-wide users) */

/* Rows affected 1 and @UserId set on success; 0 and @UserId NULL when the name (or, with
   @UniqueEmail = 1, the e-mail) is taken. */
CREATE PROCEDURE [{owner}].[selvavex_Membership_CreateUser]
    @Username nvarchar(256),
    @Password nvarchar(128),
    @PasswordSalt nvarchar(128) = NULL,
    @Email nvarchar(256) = NULL,
    @PasswordQuestion nvarchar(256) = NULL,
    @PasswordAnswer nvarchar(128) = NULL,
    @IsApproved bit = 1,
    @CurrentTimeUtc datetime = NULL,
    @CreateDate datetime = NULL,
    @UniqueEmail bit = 0,
    @PasswordFormat int = 0,
    @UserId uniqueidentifier = NULL OUTPUT
AS
SET @CurrentTimeUtc = ISNULL(@CurrentTimeUtc, GETUTCDATE())
SET @CreateDate = ISNULL(@CreateDate, @CurrentTimeUtc)
SET @UserId = NEWID()
INSERT INTO [{owner}].[selvavex_Users]
    ([UserId], [UserName], [LoweredUserName], [Email], [LoweredEmail], [Password], [PasswordFormat], [PasswordSalt],
     [PasswordQuestion], [PasswordAnswer], [IsApproved], [IsLockedOut], [CreateDate], [LastLoginDate],
     [LastActivityDate], [LastPasswordChangedDate], [FailedPasswordAttemptCount], [FailedPasswordAnswerAttemptCount])
SELECT @UserId, @Username, LOWER(@Username), @Email, LOWER(@Email), @Password, ISNULL(@PasswordFormat, 0), @PasswordSalt,
       @PasswordQuestion, @PasswordAnswer, ISNULL(@IsApproved, 1), 0, @CreateDate, @CreateDate,
       @CreateDate, @CreateDate, 0, 0
WHERE NOT EXISTS (SELECT 1 FROM [{owner}].[selvavex_Users] WITH (UPDLOCK, HOLDLOCK)
                  WHERE [LoweredUserName] = LOWER(@Username))
  AND NOT (ISNULL(@UniqueEmail, 0) = 1
           AND EXISTS (SELECT 1 FROM [{owner}].[selvavex_Users] WITH (UPDLOCK, HOLDLOCK)
                       WHERE [LoweredEmail] = LOWER(@Email)))
IF @@ROWCOUNT = 0 SET @UserId = NULL
GO

CREATE PROCEDURE [{owner}].[Selvavex_Membership_getpasswordwithformat]
    @UserName nvarchar(256),
    @UpdateLastLoginActivityDate bit = 0,
    @CurrentTimeUtc datetime = NULL
AS
SET NOCOUNT ON
SELECT [Password], [PasswordFormat], [PasswordSalt], [FailedPasswordAttemptCount], [FailedPasswordAnswerAttemptCount],
       [IsApproved], [IsLockedOut], [LastLoginDate], [LastActivityDate]
FROM [{owner}].[selvavex_Users]
WHERE [LoweredUserName] = LOWER(@UserName)
IF @UpdateLastLoginActivityDate = 1
    UPDATE [{owner}].[selvavex_Users]
    SET [LastLoginDate] = ISNULL(@CurrentTimeUtc, GETUTCDATE()), [LastActivityDate] = ISNULL(@CurrentTimeUtc, GETUTCDATE())
    WHERE [LoweredUserName] = LOWER(@UserName)
GO

/* Records a login attempt of a user who is not locked out (rows affected 1 when recorded). A correct
   password resets the failure count (and stamps the dates when asked); a wrong one counts within
   @PasswordAttemptWindow minutes and locks the user out at @MaxInvalidPasswordAttempts. */
CREATE PROCEDURE [{owner}].[Selvavex_MemberShip_UpdateUserInfo]
    @UserName nvarchar(256),
    @IsPasswordCorrect bit,
    @UpdateLastLoginActivityDate bit = 0,
    @MaxInvalidPasswordAttempts int = 0,
    @PasswordAttemptWindow int = 0,
    @CurrentTimeUtc datetime = NULL,
    @LastLoginDate datetime = NULL,
    @LastActivityDate datetime = NULL
AS
SET @CurrentTimeUtc = ISNULL(@CurrentTimeUtc, GETUTCDATE())
IF @IsPasswordCorrect = 1
    UPDATE [{owner}].[selvavex_Users]
    SET [FailedPasswordAttemptCount] = 0,
        [FailedPasswordAttemptWindowStart] = NULL,
        [LastLoginDate] = CASE WHEN @UpdateLastLoginActivityDate = 1 THEN ISNULL(@LastLoginDate, @CurrentTimeUtc) ELSE [LastLoginDate] END,
        [LastActivityDate] = CASE WHEN @UpdateLastLoginActivityDate = 1 THEN ISNULL(@LastActivityDate, @CurrentTimeUtc) ELSE [LastActivityDate] END
    WHERE [LoweredUserName] = LOWER(@UserName) AND [IsLockedOut] = 0
ELSE
    UPDATE u
    SET [FailedPasswordAttemptCount] = n.[NewCount],
        [FailedPasswordAttemptWindowStart] = CASE WHEN n.[NewCount] = 1 THEN @CurrentTimeUtc ELSE u.[FailedPasswordAttemptWindowStart] END,
        [IsLockedOut] = CASE WHEN @MaxInvalidPasswordAttempts > 0 AND n.[NewCount] >= @MaxInvalidPasswordAttempts THEN 1 ELSE 0 END,
        [LastLockoutDate] = CASE WHEN @MaxInvalidPasswordAttempts > 0 AND n.[NewCount] >= @MaxInvalidPasswordAttempts THEN @CurrentTimeUtc ELSE u.[LastLockoutDate] END
    FROM [{owner}].[selvavex_Users] u
    CROSS APPLY (SELECT CASE WHEN u.[FailedPasswordAttemptWindowStart] IS NULL
                               OR @CurrentTimeUtc > DATEADD(minute, ISNULL(@PasswordAttemptWindow, 0), u.[FailedPasswordAttemptWindowStart])
                             THEN 1 ELSE u.[FailedPasswordAttemptCount] + 1 END AS [NewCount]) n
    WHERE u.[LoweredUserName] = LOWER(@UserName) AND u.[IsLockedOut] = 0
GO

CREATE PROCEDURE [{owner}].[Selvavex_Membership_GetUserByName]
    @Username nvarchar(256),
    @CurrentTimeUtc datetime = NULL,
    @UpdateLastActivity bit = 0
AS
SET NOCOUNT ON
IF @UpdateLastActivity = 1
    UPDATE [{owner}].[selvavex_Users]
    SET [LastActivityDate] = ISNULL(@CurrentTimeUtc, GETUTCDATE())
    WHERE [LoweredUserName] = LOWER(@Username)
SELECT [UserName], [UserId], [Email], [PasswordQuestion], [Comment], [IsApproved], [IsLockedOut], [CreateDate],
       [LastLoginDate], [LastActivityDate], [LastPasswordChangedDate], [LastLockoutDate]
FROM [{owner}].[selvavex_Users]
WHERE [LoweredUserName] = LOWER(@Username)
GO

/* Stores the password and salt as given: hashing is the caller's. Rows affected 1 when the user exists. */
CREATE PROCEDURE [{owner}].[Selvavex_MemberShip_SetPassword]
    @UserName nvarchar(256),
    @NewPassword nvarchar(128),
    @PasswordSalt nvarchar(128) = NULL,
    @CurrentTimeUtc datetime = NULL,
    @PasswordFormat int = NULL
AS
UPDATE [{owner}].[selvavex_Users]
SET [Password] = @NewPassword,
    [PasswordSalt] = @PasswordSalt,
    [PasswordFormat] = ISNULL(@PasswordFormat, [PasswordFormat]),
    [LastPasswordChangedDate] = ISNULL(@CurrentTimeUtc, GETUTCDATE())
WHERE [LoweredUserName] = LOWER(@UserName)
GO

/* One scalar: the user name that has the e-mail (no row when none has it). */
CREATE PROCEDURE [{owner}].[selvavex_Membership_GetUserByEmail]
    @Email nvarchar(256)
AS
SET NOCOUNT ON
SELECT TOP 1 [UserName]
FROM [{owner}].[selvavex_Users]
WHERE [LoweredEmail] = LOWER(@Email)
ORDER BY [CreateDate]
GO

CREATE PROCEDURE [{owner}].[selvavex_Membership_GetUserByLiveID]
    @LiveId nvarchar(256),
    @CurrentTimeUtc datetime = NULL
AS
SET NOCOUNT ON
UPDATE [{owner}].[selvavex_Users]
SET [LastActivityDate] = ISNULL(@CurrentTimeUtc, GETUTCDATE())
WHERE [LiveId] = @LiveId
SELECT [UserName], [UserId], [Email], [PasswordQuestion], [Comment], [IsApproved], [IsLockedOut], [CreateDate],
       [LastLoginDate], [LastActivityDate], [LastPasswordChangedDate], [LastLockoutDate]
FROM [{owner}].[selvavex_Users]
WHERE [LiveId] = @LiveId
GO

/* Links the user to the Live ID (taken from any other user); rows affected 1 when the user exists. */
CREATE PROCEDURE [{owner}].[Selvavex_Membership_associationwithLiveId]
    @LiveId nvarchar(256),
    @Username nvarchar(256),
    @CurrentTimeUtc datetime = NULL
AS
SET NOCOUNT ON
UPDATE [{owner}].[selvavex_Users]
SET [LiveId] = NULL
WHERE [LiveId] = @LiveId AND [LoweredUserName] <> LOWER(@Username)
SET NOCOUNT OFF
UPDATE [{owner}].[selvavex_Users]
SET [LiveId] = @LiveId, [LastActivityDate] = ISNULL(@CurrentTimeUtc, GETUTCDATE())
WHERE [LoweredUserName] = LOWER(@Username)
GO

/* ---------------------------------------------------------------- blogs */

/* Rows affected 1 for a new blog, 0 when the subfolder is taken. Defaults: skin Default, 10 posts
   a page, time zone 0, no switches (Flag 0), BlogType 0. */
CREATE PROCEDURE [{owner}].[Selvavex_createblogger]
    @Title nvarchar(256),
    @SubFolder nvarchar(64),
    @Host nvarchar(256),
    @OwnerName nvarchar(256),
    @CurrentTimeUtc datetime = NULL
AS
INSERT INTO [{owner}].[selvavex_Blogs]
    ([Title], [Subfolder], [Host], [Owner], [SkinID], [TimeZone], [ItemCount], [Flag], [BlogType], [DateCreated])
SELECT ISNULL(@Title, N''), @SubFolder, ISNULL(@Host, N''), @OwnerName, N'Default', 0, 10, 0, 0,
       ISNULL(@CurrentTimeUtc, GETUTCDATE())
WHERE NOT EXISTS (SELECT 1 FROM [{owner}].[selvavex_Blogs] WITH (UPDLOCK, HOLDLOCK) WHERE [Subfolder] = @SubFolder)
GO

/* Every blog with its counts: active posts, approved comments and ping/trackbacks, and the last
   update of any of its posts (NULL when it has none). */
CREATE PROCEDURE [{owner}].[selvavex_getbloggers]
AS
SET NOCOUNT ON
SELECT b.[BlogId], b.[Title], b.[SubTitle], b.[Subfolder], b.[Host], b.[Owner], b.[SkinID], b.[TimeZone],
       b.[ItemCount], b.[Flag], b.[BlogType], b.[News], b.[TrackingCode], b.[CustomMetaTags], b.[SourceRssUrl],
       b.[CustomCssText], ISNULL(p.[PostCount], 0) AS [PostCount], ISNULL(f.[CommentCount], 0) AS [CommentCount],
       ISNULL(f.[PingTrackCount], 0) AS [PingTrackCount], p.[LastUpdated]
FROM [{owner}].[selvavex_Blogs] b
LEFT JOIN (SELECT [BlogId], SUM([PostConfig] & 1) AS [PostCount], MAX([DateUpdated]) AS [LastUpdated]
           FROM [{owner}].[selvavex_Posts]
           GROUP BY [BlogId]) p ON p.[BlogId] = b.[BlogId]
LEFT JOIN (SELECT [BlogId],
                  SUM(CASE WHEN [FeedbackType] = 2 THEN 0 ELSE 1 END) AS [CommentCount],
                  SUM(CASE WHEN [FeedbackType] = 2 THEN 1 ELSE 0 END) AS [PingTrackCount]
           FROM [{owner}].[selvavex_Feedback]
           WHERE ([StatusFlag] & 1) = 1
           GROUP BY [BlogId]) f ON f.[BlogId] = b.[BlogId]
ORDER BY b.[BlogId]
GO

CREATE PROCEDURE [{owner}].[selvavex_Updateblogger]
    @BlogId int,
    @Title nvarchar(256),
    @Subtitle nvarchar(512) = NULL,
    @SkinId nvarchar(64) = NULL,
    @TimeZone int = 0,
    @ItemCount int = 10,
    @News nvarchar(max) = NULL,
    @Flag int = 0,
    @BlogType int = 0,
    @Trackingcode nvarchar(max) = NULL,
    @CustomMetaTags nvarchar(max) = NULL,
    @SourceRssUrl nvarchar(512) = NULL,
    @OwnerName nvarchar(256) = NULL,
    @CustomCssText nvarchar(max) = NULL
AS
UPDATE [{owner}].[selvavex_Blogs]
SET [Title] = ISNULL(@Title, N''),
    [SubTitle] = @Subtitle,
    [SkinID] = ISNULL(@SkinId, N'Default'),
    [TimeZone] = ISNULL(@TimeZone, 0),
    [ItemCount] = CASE WHEN @ItemCount > 0 THEN @ItemCount ELSE [ItemCount] END,
    [News] = @News,
    [Flag] = ISNULL(@Flag, 0),
    [BlogType] = ISNULL(@BlogType, 0),
    [TrackingCode] = @Trackingcode,
    [CustomMetaTags] = @CustomMetaTags,
    [SourceRssUrl] = @SourceRssUrl,
    [Owner] = ISNULL(@OwnerName, [Owner]),
    [CustomCssText] = @CustomCssText
WHERE [BlogId] = @BlogId
GO

/* ---------------------------------------------------------------- posts */

CREATE PROCEDURE [{owner}].[selvavex_getpostsbyblogger]
    @BloggerId int,
    @pageIndex int,
    @pageSize int,
    @activeOnly bit = 1
AS
SET NOCOUNT ON
;WITH [Paged] AS (
    SELECT ROW_NUMBER() OVER (ORDER BY v.[DateAdded] DESC, v.[ID] DESC) AS [RowNumber], v.*
    FROM [{owner}].[selvavex_PostsView] v
    WHERE v.[BlogId] = @BloggerId AND (@activeOnly = 0 OR (v.[PostConfig] & 1) = 1))
SELECT * FROM [Paged]
WHERE [RowNumber] > @pageIndex * @pageSize AND [RowNumber] <= (@pageIndex + 1) * @pageSize
ORDER BY [RowNumber]
SELECT COUNT(*) AS [TotalRecords]
FROM [{owner}].[selvavex_Posts] p
WHERE p.[BlogId] = @BloggerId AND (@activeOnly = 0 OR (p.[PostConfig] & 1) = 1)
GO

CREATE PROCEDURE [{owner}].[selvavex_getPostsbyday]
    @BloggerId int,
    @pageindex int,
    @pagesize int,
    @activeonly bit = 1,
    @year int,
    @month int,
    @day int
AS
SET NOCOUNT ON
;WITH [Paged] AS (
    SELECT ROW_NUMBER() OVER (ORDER BY v.[DateAdded] DESC, v.[ID] DESC) AS [RowNumber], v.*
    FROM [{owner}].[selvavex_PostsView] v
    WHERE v.[BlogId] = @BloggerId AND (@activeonly = 0 OR (v.[PostConfig] & 1) = 1)
      AND YEAR(v.[DateAdded]) = @year AND MONTH(v.[DateAdded]) = @month AND DAY(v.[DateAdded]) = @day)
SELECT * FROM [Paged]
WHERE [RowNumber] > @pageindex * @pagesize AND [RowNumber] <= (@pageindex + 1) * @pagesize
ORDER BY [RowNumber]
SELECT COUNT(*) AS [TotalRecords]
FROM [{owner}].[selvavex_Posts] p
WHERE p.[BlogId] = @BloggerId AND (@activeonly = 0 OR (p.[PostConfig] & 1) = 1)
  AND YEAR(p.[DateAdded]) = @year AND MONTH(p.[DateAdded]) = @month AND DAY(p.[DateAdded]) = @day
GO

CREATE PROCEDURE [{owner}].[selvavex_getpostsbymonth]
    @BloggerId int,
    @pageindex int,
    @pagesize int,
    @activeonly bit = 1,
    @year int,
    @month int
AS
SET NOCOUNT ON
;WITH [Paged] AS (
    SELECT ROW_NUMBER() OVER (ORDER BY v.[DateAdded] DESC, v.[ID] DESC) AS [RowNumber], v.*
    FROM [{owner}].[selvavex_PostsView] v
    WHERE v.[BlogId] = @BloggerId AND (@activeonly = 0 OR (v.[PostConfig] & 1) = 1)
      AND YEAR(v.[DateAdded]) = @year AND MONTH(v.[DateAdded]) = @month)
SELECT * FROM [Paged]
WHERE [RowNumber] > @pageindex * @pagesize AND [RowNumber] <= (@pageindex + 1) * @pagesize
ORDER BY [RowNumber]
SELECT COUNT(*) AS [TotalRecords]
FROM [{owner}].[selvavex_Posts] p
WHERE p.[BlogId] = @BloggerId AND (@activeonly = 0 OR (p.[PostConfig] & 1) = 1)
  AND YEAR(p.[DateAdded]) = @year AND MONTH(p.[DateAdded]) = @month
GO

CREATE PROCEDURE [{owner}].[selvavex_getpostsbyyear]
    @BloggerId int,
    @pageindex int,
    @pagesize int,
    @activeonly bit = 1,
    @year int
AS
SET NOCOUNT ON
;WITH [Paged] AS (
    SELECT ROW_NUMBER() OVER (ORDER BY v.[DateAdded] DESC, v.[ID] DESC) AS [RowNumber], v.*
    FROM [{owner}].[selvavex_PostsView] v
    WHERE v.[BlogId] = @BloggerId AND (@activeonly = 0 OR (v.[PostConfig] & 1) = 1)
      AND YEAR(v.[DateAdded]) = @year)
SELECT * FROM [Paged]
WHERE [RowNumber] > @pageindex * @pagesize AND [RowNumber] <= (@pageindex + 1) * @pagesize
ORDER BY [RowNumber]
SELECT COUNT(*) AS [TotalRecords]
FROM [{owner}].[selvavex_Posts] p
WHERE p.[BlogId] = @BloggerId AND (@activeonly = 0 OR (p.[PostConfig] & 1) = 1)
  AND YEAR(p.[DateAdded]) = @year
GO

CREATE PROCEDURE [{owner}].[selvavex_GetPostsByTag]
    @BloggerId int,
    @Pageindex int,
    @Pagesize int,
    @activeOnly bit = 1,
    @tagid int
AS
SET NOCOUNT ON
;WITH [Paged] AS (
    SELECT ROW_NUMBER() OVER (ORDER BY v.[DateAdded] DESC, v.[ID] DESC) AS [RowNumber], v.*
    FROM [{owner}].[selvavex_PostsView] v
    WHERE v.[BlogId] = @BloggerId AND (@activeOnly = 0 OR (v.[PostConfig] & 1) = 1)
      AND EXISTS (SELECT 1 FROM [{owner}].[selvavex_PostTags] pt WHERE pt.[PostId] = v.[ID] AND pt.[TagId] = @tagid))
SELECT * FROM [Paged]
WHERE [RowNumber] > @Pageindex * @Pagesize AND [RowNumber] <= (@Pageindex + 1) * @Pagesize
ORDER BY [RowNumber]
SELECT COUNT(*) AS [TotalRecords]
FROM [{owner}].[selvavex_Posts] p
WHERE p.[BlogId] = @BloggerId AND (@activeOnly = 0 OR (p.[PostConfig] & 1) = 1)
  AND EXISTS (SELECT 1 FROM [{owner}].[selvavex_PostTags] pt WHERE pt.[PostId] = p.[ID] AND pt.[TagId] = @tagid)
GO

/* The posts of all blogs (the host home page). */
CREATE PROCEDURE [{owner}].[selvavex_getHostPosts]
    @PageIndex int,
    @pageSize int,
    @activeOnly bit = 1
AS
SET NOCOUNT ON
;WITH [Paged] AS (
    SELECT ROW_NUMBER() OVER (ORDER BY v.[DateAdded] DESC, v.[ID] DESC) AS [RowNumber], v.*
    FROM [{owner}].[selvavex_PostsView] v
    WHERE @activeOnly = 0 OR (v.[PostConfig] & 1) = 1)
SELECT * FROM [Paged]
WHERE [RowNumber] > @PageIndex * @pageSize AND [RowNumber] <= (@PageIndex + 1) * @pageSize
ORDER BY [RowNumber]
SELECT COUNT(*) AS [TotalRecords]
FROM [{owner}].[selvavex_Posts] p
WHERE @activeOnly = 0 OR (p.[PostConfig] & 1) = 1
GO

/* One row per month with active posts; Day is always 1 so that the date is valid. */
CREATE PROCEDURE [{owner}].[selvavex_getMontharchive]
    @bloggerId int
AS
SET NOCOUNT ON
SELECT [BlogId], YEAR([DateAdded]) AS [year], MONTH([DateAdded]) AS [Month], 1 AS [Day], COUNT(*) AS [Count]
FROM [{owner}].[selvavex_Posts]
WHERE [BlogId] = @bloggerId AND ([PostConfig] & 1) = 1
GROUP BY [BlogId], YEAR([DateAdded]), MONTH([DateAdded])
ORDER BY [year] DESC, [Month] DESC
GO

CREATE PROCEDURE [{owner}].[selvavex_getpost]
    @BloggerId int,
    @postid int,
    @activeonly bit = 1
AS
SET NOCOUNT ON
SELECT v.*
FROM [{owner}].[selvavex_PostsView] v
WHERE v.[ID] = @postid AND v.[BlogId] = @BloggerId AND (@activeonly = 0 OR (v.[PostConfig] & 1) = 1)
GO

CREATE PROCEDURE [{owner}].[selvavex_InsertPost]
    @Title nvarchar(256),
    @AuthorName nvarchar(256) = NULL,
    @Text nvarchar(max) = NULL,
    @Column nvarchar(256) = NULL,
    @Description nvarchar(max) = NULL,
    @BlogId int,
    @DateAdded datetime = NULL,
    @PostConfig int = 0,
    @Slug nvarchar(256) = NULL,
    @DateSyndicated datetime = NULL,
    @ID int = NULL OUTPUT
AS
SET @DateAdded = ISNULL(@DateAdded, GETUTCDATE())
INSERT INTO [{owner}].[selvavex_Posts]
    ([BlogId], [Title], [Author], [Text], [Column], [Description], [Slug], [DateAdded], [DateUpdated], [DateSyndicated], [PostConfig])
VALUES (@BlogId, ISNULL(@Title, N''), @AuthorName, @Text, @Column, @Description, @Slug, @DateAdded, @DateAdded,
        @DateSyndicated, ISNULL(@PostConfig, 0))
SET @ID = SCOPE_IDENTITY()
GO

/* Rows affected 1 when the post existed; its feedback and tag links go with it. */
CREATE PROCEDURE [{owner}].[selvavex_deletepost]
    @PostId int
AS
SET XACT_ABORT ON
BEGIN TRANSACTION
SET NOCOUNT ON
DELETE FROM [{owner}].[selvavex_PostTags] WHERE [PostId] = @PostId
DELETE FROM [{owner}].[selvavex_Feedback] WHERE [PostId] = @PostId
SET NOCOUNT OFF
DELETE FROM [{owner}].[selvavex_Posts] WHERE [ID] = @PostId
COMMIT TRANSACTION
GO

CREATE PROCEDURE [{owner}].[selvavex_Updatepost]
    @Id int,
    @Title nvarchar(256),
    @Text nvarchar(max) = NULL,
    @Author nvarchar(256) = NULL,
    @Description nvarchar(max) = NULL,
    @DateUpdated datetime = NULL,
    @PostConfig int = NULL,
    @Slug nvarchar(256) = NULL,
    @BlogId int
AS
UPDATE [{owner}].[selvavex_Posts]
SET [Title] = ISNULL(@Title, N''),
    [Text] = @Text,
    [Author] = @Author,
    [Description] = @Description,
    [DateUpdated] = ISNULL(@DateUpdated, GETUTCDATE()),
    [PostConfig] = ISNULL(@PostConfig, [PostConfig]),
    [Slug] = @Slug
WHERE [ID] = @Id AND [BlogId] = @BlogId
GO

/* Rows affected 1: @IsWeb = 1 counts a web view, 0 an aggregator view. */
CREATE PROCEDURE [{owner}].[selvavex_insertviewcounts]
    @BloggerId int,
    @PostId int,
    @IsWeb bit
AS
UPDATE [{owner}].[selvavex_Posts]
SET [WebCount] = [WebCount] + CASE WHEN @IsWeb = 1 THEN 1 ELSE 0 END,
    [AggCount] = [AggCount] + CASE WHEN @IsWeb = 1 THEN 0 ELSE 1 END
WHERE [ID] = @PostId AND [BlogId] = @BloggerId
GO

/* The newest active posts of all blogs (the main feed). */
CREATE PROCEDURE [{owner}].[selvavex_getMainFeeds]
    @totalcount int
AS
SET NOCOUNT ON
SELECT TOP (@totalcount) v.*
FROM [{owner}].[selvavex_PostsView] v
WHERE (v.[PostConfig] & 1) = 1
ORDER BY v.[DateAdded] DESC, v.[ID] DESC
GO

/* The newest active posts of one blog (its feed). */
CREATE PROCEDURE [{owner}].[selvavex_getFeeds]
    @BlogId int,
    @totalcount int
AS
SET NOCOUNT ON
SELECT TOP (@totalcount) v.*
FROM [{owner}].[selvavex_PostsView] v
WHERE v.[BlogId] = @BlogId AND (v.[PostConfig] & 1) = 1
ORDER BY v.[DateAdded] DESC, v.[ID] DESC
GO

/* ---------------------------------------------------------------- comments (feedback) */

/* Page index -1 returns all the post's comments and no TotalRecords set. */
CREATE PROCEDURE [{owner}].[selvavex_getcomments]
    @postid int,
    @pageindex int,
    @pagesize int,
    @activeonly bit = 1
AS
SET NOCOUNT ON
;WITH [Paged] AS (
    SELECT ROW_NUMBER() OVER (ORDER BY f.[DateCreated] DESC, f.[ID] DESC) AS [RowNumber],
           f.[ID], f.[BlogId], f.[PostId], f.[Title], f.[Body], f.[Author], f.[Email], f.[Url], f.[IpAddress],
           f.[FeedbackType], f.[StatusFlag], f.[IsBlogAuthor], f.[IsAnonymouse], f.[DateCreated], f.[DateModified]
    FROM [{owner}].[selvavex_Feedback] f
    WHERE f.[PostId] = @postid AND (@activeonly = 0 OR (f.[StatusFlag] & 1) = 1))
SELECT * FROM [Paged]
WHERE @pageindex = -1
   OR ([RowNumber] > @pageindex * @pagesize AND [RowNumber] <= (@pageindex + 1) * @pagesize)
ORDER BY [RowNumber]
IF @pageindex <> -1
    SELECT COUNT(*) AS [TotalRecords]
    FROM [{owner}].[selvavex_Feedback] f
    WHERE f.[PostId] = @postid AND (@activeonly = 0 OR (f.[StatusFlag] & 1) = 1)
GO

/* The comments on all posts of a blog; active only: approved comments on active posts. */
CREATE PROCEDURE [{owner}].[selvavex_getcommentsbyblogger]
    @BlogId int,
    @pageindex int,
    @pagesize int,
    @activeOnly bit = 1
AS
SET NOCOUNT ON
;WITH [Paged] AS (
    SELECT ROW_NUMBER() OVER (ORDER BY f.[DateCreated] DESC, f.[ID] DESC) AS [RowNumber],
           f.[ID], f.[BlogId], f.[PostId], f.[Title], f.[Body], f.[Author], f.[Email], f.[Url], f.[IpAddress],
           f.[FeedbackType], f.[StatusFlag], f.[IsBlogAuthor], f.[IsAnonymouse], f.[DateCreated], f.[DateModified]
    FROM [{owner}].[selvavex_Feedback] f
    JOIN [{owner}].[selvavex_Posts] p ON p.[ID] = f.[PostId]
    WHERE f.[BlogId] = @BlogId
      AND (@activeOnly = 0 OR ((f.[StatusFlag] & 1) = 1 AND (p.[PostConfig] & 1) = 1)))
SELECT * FROM [Paged]
WHERE [RowNumber] > @pageindex * @pagesize AND [RowNumber] <= (@pageindex + 1) * @pagesize
ORDER BY [RowNumber]
SELECT COUNT(*) AS [TotalRecords]
FROM [{owner}].[selvavex_Feedback] f
JOIN [{owner}].[selvavex_Posts] p ON p.[ID] = f.[PostId]
WHERE f.[BlogId] = @BlogId
  AND (@activeOnly = 0 OR ((f.[StatusFlag] & 1) = 1 AND (p.[PostConfig] & 1) = 1))
GO

/* @Id = the new feedback's id; the blog is the post's. */
CREATE PROCEDURE [{owner}].[selvavex_InsertFeedback]
    @BlogId int = NULL,
    @Title nvarchar(256) = NULL,
    @Body nvarchar(max) = NULL,
    @PostId int,
    @Author nvarchar(256) = NULL,
    @IsBlogAuthor bit = 0,
    @Email nvarchar(256) = NULL,
    @Url nvarchar(512) = NULL,
    @FeedbackType int = 1,
    @StatusFlag int = 0,
    @IpAddress nvarchar(64) = NULL,
    @DateCreated datetime = NULL,
    @DateModified datetime = NULL,
    @IsAnonymouse bit = 0,
    @Id int = NULL OUTPUT
AS
SET @Id = NULL
SET @DateCreated = ISNULL(@DateCreated, GETUTCDATE())
INSERT INTO [{owner}].[selvavex_Feedback]
    ([BlogId], [PostId], [Title], [Body], [Author], [Email], [Url], [IpAddress], [FeedbackType], [StatusFlag],
     [IsBlogAuthor], [IsAnonymouse], [DateCreated], [DateModified])
SELECT p.[BlogId], p.[ID], @Title, @Body, @Author, @Email, @Url, @IpAddress, ISNULL(@FeedbackType, 1), ISNULL(@StatusFlag, 0),
       ISNULL(@IsBlogAuthor, 0), ISNULL(@IsAnonymouse, 0), @DateCreated, ISNULL(@DateModified, @DateCreated)
FROM [{owner}].[selvavex_Posts] p
WHERE p.[ID] = @PostId
IF @@ROWCOUNT = 1 SET @Id = SCOPE_IDENTITY()
GO

CREATE PROCEDURE [{owner}].[selvavex_deletefeedback]
    @Id int
AS
DELETE FROM [{owner}].[selvavex_Feedback] WHERE [ID] = @Id
GO

/* ---------------------------------------------------------------- tags */

CREATE PROCEDURE [{owner}].[selvavex_GetTagsByBlogger]
    @blogId int
AS
SET NOCOUNT ON
SELECT t.[Id], t.[BlogId], t.[Title], t.[Description], t.[Count]
FROM [{owner}].[selvavex_TagsView] t
WHERE t.[BlogId] = @blogId
ORDER BY t.[Title]
GO

CREATE PROCEDURE [{owner}].[selvavex_gettagsbypost]
    @PostId int
AS
SET NOCOUNT ON
SELECT t.[Id], t.[BlogId], t.[Title], t.[Description], t.[Count]
FROM [{owner}].[selvavex_TagsView] t
JOIN [{owner}].[selvavex_PostTags] pt ON pt.[TagId] = t.[Id]
WHERE pt.[PostId] = @PostId
ORDER BY t.[Title]
GO

/* @Id = the tag's id; a title the blog already has returns the existing tag. */
CREATE PROCEDURE [{owner}].[selvavex_CreateTag]
    @blogId int,
    @TagTitle nvarchar(256),
    @Description nvarchar(512) = NULL,
    @Id int = NULL OUTPUT
AS
SET NOCOUNT ON
SET @Id = NULL
SET @TagTitle = LTRIM(RTRIM(ISNULL(@TagTitle, N'')))
SELECT @Id = [Id] FROM [{owner}].[selvavex_Tags] WITH (UPDLOCK, HOLDLOCK)
WHERE [BlogId] = @blogId AND [Title] = @TagTitle
IF @Id IS NULL
BEGIN
    INSERT INTO [{owner}].[selvavex_Tags] ([BlogId], [Title], [Description])
    VALUES (@blogId, @TagTitle, @Description)
    SET @Id = SCOPE_IDENTITY()
END
GO

/* Rows affected 1 when the tag existed; its post links go with it. */
CREATE PROCEDURE [{owner}].[selvavex_DeleteTag]
    @TagId int
AS
SET XACT_ABORT ON
BEGIN TRANSACTION
SET NOCOUNT ON
DELETE FROM [{owner}].[selvavex_PostTags] WHERE [TagId] = @TagId
SET NOCOUNT OFF
DELETE FROM [{owner}].[selvavex_Tags] WHERE [Id] = @TagId
COMMIT TRANSACTION
GO

/* Replaces the post's tags with the listed tag ids of the blog; rows affected = links made. */
CREATE PROCEDURE [{owner}].[selvavex_BuildTagsForPost]
    @BlogId int,
    @Postid int,
    @taglist nvarchar(max) = NULL
AS
SET XACT_ABORT ON
BEGIN TRANSACTION
SET NOCOUNT ON
DELETE FROM [{owner}].[selvavex_PostTags] WHERE [PostId] = @Postid
SET NOCOUNT OFF
INSERT INTO [{owner}].[selvavex_PostTags] ([PostId], [TagId])
SELECT DISTINCT @Postid, t.[Id]
FROM [{owner}].[selvavex_SplitList](@taglist) s
JOIN [{owner}].[selvavex_Tags] t ON CAST(t.[Id] AS nvarchar(20)) = s.[Item]
WHERE t.[BlogId] = @BlogId
COMMIT TRANSACTION
GO
