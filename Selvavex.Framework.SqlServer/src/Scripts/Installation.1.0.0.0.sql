/*
 * Selvavex schema 1.0.0.0: tables, keys and indexes (SQL Server 2008 or later).
 * The schema owner is the template parameter "owner", written in braces in every object name and
 * filled (e.g. with dbo) before execution.
 * Batches are separated by lines that hold only GO.
 * Names are compared case-insensitively through the Lowered* columns, whatever the collation.
 */

CREATE TABLE [{owner}].[selvavex_Version] (
    [Id]          int IDENTITY(1,1) NOT NULL,
    [Major]       int NOT NULL,
    [Minor]       int NOT NULL,
    [Build]       int NOT NULL,
    [DateCreated] datetime NOT NULL CONSTRAINT [DF_selvavex_Version_DateCreated] DEFAULT (GETUTCDATE()),
    CONSTRAINT [PK_selvavex_Version] PRIMARY KEY CLUSTERED ([Id])
)
GO

/* Application names scope roles: "/" for the host, "host/subfolder" for a blog. */
CREATE TABLE [{owner}].[selvavex_Applications] (
    [ApplicationId]          uniqueidentifier NOT NULL CONSTRAINT [DF_selvavex_Applications_ApplicationId] DEFAULT (NEWID()),
    [ApplicationName]        nvarchar(256) NOT NULL,
    [LoweredApplicationName] nvarchar(256) NOT NULL,
    [Description]            nvarchar(256) NULL,
    CONSTRAINT [PK_selvavex_Applications] PRIMARY KEY NONCLUSTERED ([ApplicationId])
)
CREATE UNIQUE CLUSTERED INDEX [IX_selvavex_Applications_Name] ON [{owner}].[selvavex_Applications] ([LoweredApplicationName])
GO

/* Users are one set for the whole site: membership data lives on the user row. */
CREATE TABLE [{owner}].[selvavex_Users] (
    [UserId]                                 uniqueidentifier NOT NULL,
    [UserName]                               nvarchar(256) NOT NULL,
    [LoweredUserName]                        nvarchar(256) NOT NULL,
    [Email]                                  nvarchar(256) NULL,
    [LoweredEmail]                           nvarchar(256) NULL,
    [Password]                               nvarchar(128) NOT NULL,
    [PasswordFormat]                         int NOT NULL CONSTRAINT [DF_selvavex_Users_PasswordFormat] DEFAULT (0),
    [PasswordSalt]                           nvarchar(128) NULL,
    [PasswordQuestion]                       nvarchar(256) NULL,
    [PasswordAnswer]                         nvarchar(128) NULL,
    [IsApproved]                             bit NOT NULL CONSTRAINT [DF_selvavex_Users_IsApproved] DEFAULT (1),
    [IsLockedOut]                            bit NOT NULL CONSTRAINT [DF_selvavex_Users_IsLockedOut] DEFAULT (0),
    [CreateDate]                             datetime NOT NULL,
    [LastLoginDate]                          datetime NOT NULL,
    [LastActivityDate]                       datetime NOT NULL,
    [LastPasswordChangedDate]                datetime NOT NULL,
    [LastLockoutDate]                        datetime NULL,
    [FailedPasswordAttemptCount]             int NOT NULL CONSTRAINT [DF_selvavex_Users_FailedCount] DEFAULT (0),
    [FailedPasswordAttemptWindowStart]       datetime NULL,
    [FailedPasswordAnswerAttemptCount]       int NOT NULL CONSTRAINT [DF_selvavex_Users_FailedAnswerCount] DEFAULT (0),
    [FailedPasswordAnswerAttemptWindowStart] datetime NULL,
    [Comment]                                nvarchar(max) NULL,
    [LiveId]                                 nvarchar(256) NULL,
    CONSTRAINT [PK_selvavex_Users] PRIMARY KEY NONCLUSTERED ([UserId])
)
CREATE UNIQUE CLUSTERED INDEX [IX_selvavex_Users_Name] ON [{owner}].[selvavex_Users] ([LoweredUserName])
CREATE NONCLUSTERED INDEX [IX_selvavex_Users_Email] ON [{owner}].[selvavex_Users] ([LoweredEmail])
CREATE UNIQUE NONCLUSTERED INDEX [IX_selvavex_Users_LiveId] ON [{owner}].[selvavex_Users] ([LiveId]) WHERE [LiveId] IS NOT NULL
GO

CREATE TABLE [{owner}].[selvavex_Roles] (
    [RoleId]          uniqueidentifier NOT NULL CONSTRAINT [DF_selvavex_Roles_RoleId] DEFAULT (NEWID()),
    [ApplicationId]   uniqueidentifier NOT NULL,
    [RoleName]        nvarchar(256) NOT NULL,
    [LoweredRoleName] nvarchar(256) NOT NULL,
    CONSTRAINT [PK_selvavex_Roles] PRIMARY KEY NONCLUSTERED ([RoleId]),
    CONSTRAINT [FK_selvavex_Roles_Applications] FOREIGN KEY ([ApplicationId]) REFERENCES [{owner}].[selvavex_Applications] ([ApplicationId])
)
CREATE UNIQUE CLUSTERED INDEX [IX_selvavex_Roles_Name] ON [{owner}].[selvavex_Roles] ([ApplicationId], [LoweredRoleName])
GO

CREATE TABLE [{owner}].[selvavex_UsersInRoles] (
    [UserId] uniqueidentifier NOT NULL,
    [RoleId] uniqueidentifier NOT NULL,
    CONSTRAINT [PK_selvavex_UsersInRoles] PRIMARY KEY CLUSTERED ([UserId], [RoleId]),
    CONSTRAINT [FK_selvavex_UsersInRoles_Users] FOREIGN KEY ([UserId]) REFERENCES [{owner}].[selvavex_Users] ([UserId]),
    CONSTRAINT [FK_selvavex_UsersInRoles_Roles] FOREIGN KEY ([RoleId]) REFERENCES [{owner}].[selvavex_Roles] ([RoleId])
)
CREATE NONCLUSTERED INDEX [IX_selvavex_UsersInRoles_RoleId] ON [{owner}].[selvavex_UsersInRoles] ([RoleId])
GO

/* Blogs: the counts (posts, comments, last update) are computed from the posts and feedback. */
CREATE TABLE [{owner}].[selvavex_Blogs] (
    [BlogId]         int IDENTITY(1,1) NOT NULL,
    [Title]          nvarchar(256) NOT NULL,
    [SubTitle]       nvarchar(512) NULL,
    [Subfolder]      nvarchar(64) NOT NULL,
    [Host]           nvarchar(256) NOT NULL,
    [Owner]          nvarchar(256) NOT NULL,
    [SkinID]         nvarchar(64) NOT NULL CONSTRAINT [DF_selvavex_Blogs_SkinID] DEFAULT (N'Default'),
    [TimeZone]       int NOT NULL CONSTRAINT [DF_selvavex_Blogs_TimeZone] DEFAULT (0),
    [ItemCount]      int NOT NULL CONSTRAINT [DF_selvavex_Blogs_ItemCount] DEFAULT (10),
    [Flag]           int NOT NULL CONSTRAINT [DF_selvavex_Blogs_Flag] DEFAULT (0),
    [BlogType]       int NOT NULL CONSTRAINT [DF_selvavex_Blogs_BlogType] DEFAULT (0),
    [News]           nvarchar(max) NULL,
    [TrackingCode]   nvarchar(max) NULL,
    [CustomMetaTags] nvarchar(max) NULL,
    [SourceRssUrl]   nvarchar(512) NULL,
    [CustomCssText]  nvarchar(max) NULL,
    [DateCreated]    datetime NOT NULL,
    CONSTRAINT [PK_selvavex_Blogs] PRIMARY KEY CLUSTERED ([BlogId])
)
CREATE UNIQUE NONCLUSTERED INDEX [IX_selvavex_Blogs_Subfolder] ON [{owner}].[selvavex_Blogs] ([Subfolder])
GO

/* Posts: PostConfig holds PostConfigFlags (1 = IsActive); WebCount/AggCount count views. */
CREATE TABLE [{owner}].[selvavex_Posts] (
    [ID]             int IDENTITY(1,1) NOT NULL,
    [BlogId]         int NOT NULL,
    [Title]          nvarchar(256) NOT NULL,
    [Author]         nvarchar(256) NULL,
    [Text]           nvarchar(max) NULL,
    [Column]         nvarchar(256) NULL,
    [Description]    nvarchar(max) NULL,
    [Slug]           nvarchar(256) NULL,
    [DateAdded]      datetime NOT NULL,
    [DateUpdated]    datetime NOT NULL,
    [DateSyndicated] datetime NULL,
    [PostConfig]     int NOT NULL CONSTRAINT [DF_selvavex_Posts_PostConfig] DEFAULT (0),
    [Score]          int NOT NULL CONSTRAINT [DF_selvavex_Posts_Score] DEFAULT (0),
    [WebCount]       int NOT NULL CONSTRAINT [DF_selvavex_Posts_WebCount] DEFAULT (0),
    [AggCount]       int NOT NULL CONSTRAINT [DF_selvavex_Posts_AggCount] DEFAULT (0),
    CONSTRAINT [PK_selvavex_Posts] PRIMARY KEY CLUSTERED ([ID]),
    CONSTRAINT [FK_selvavex_Posts_Blogs] FOREIGN KEY ([BlogId]) REFERENCES [{owner}].[selvavex_Blogs] ([BlogId])
)
CREATE NONCLUSTERED INDEX [IX_selvavex_Posts_BlogId_DateAdded] ON [{owner}].[selvavex_Posts] ([BlogId], [DateAdded] DESC)
CREATE NONCLUSTERED INDEX [IX_selvavex_Posts_DateAdded] ON [{owner}].[selvavex_Posts] ([DateAdded] DESC)
GO

/* Feedback (comments, ping/trackbacks): StatusFlag holds CommentStatusFlags (1 = Approved). */
CREATE TABLE [{owner}].[selvavex_Feedback] (
    [ID]           int IDENTITY(1,1) NOT NULL,
    [BlogId]       int NOT NULL,
    [PostId]       int NOT NULL,
    [Title]        nvarchar(256) NULL,
    [Body]         nvarchar(max) NULL,
    [Author]       nvarchar(256) NULL,
    [Email]        nvarchar(256) NULL,
    [Url]          nvarchar(512) NULL,
    [IpAddress]    nvarchar(64) NULL,
    [FeedbackType] int NOT NULL CONSTRAINT [DF_selvavex_Feedback_FeedbackType] DEFAULT (1),
    [StatusFlag]   int NOT NULL CONSTRAINT [DF_selvavex_Feedback_StatusFlag] DEFAULT (0),
    [IsBlogAuthor] bit NOT NULL CONSTRAINT [DF_selvavex_Feedback_IsBlogAuthor] DEFAULT (0),
    [IsAnonymouse] bit NOT NULL CONSTRAINT [DF_selvavex_Feedback_IsAnonymouse] DEFAULT (0),
    [DateCreated]  datetime NOT NULL,
    [DateModified] datetime NOT NULL,
    CONSTRAINT [PK_selvavex_Feedback] PRIMARY KEY CLUSTERED ([ID]),
    CONSTRAINT [FK_selvavex_Feedback_Blogs] FOREIGN KEY ([BlogId]) REFERENCES [{owner}].[selvavex_Blogs] ([BlogId]),
    CONSTRAINT [FK_selvavex_Feedback_Posts] FOREIGN KEY ([PostId]) REFERENCES [{owner}].[selvavex_Posts] ([ID])
)
CREATE NONCLUSTERED INDEX [IX_selvavex_Feedback_PostId] ON [{owner}].[selvavex_Feedback] ([PostId], [DateCreated] DESC)
CREATE NONCLUSTERED INDEX [IX_selvavex_Feedback_BlogId] ON [{owner}].[selvavex_Feedback] ([BlogId], [DateCreated] DESC)
GO

CREATE TABLE [{owner}].[selvavex_Tags] (
    [Id]          int IDENTITY(1,1) NOT NULL,
    [BlogId]      int NOT NULL,
    [Title]       nvarchar(256) NOT NULL,
    [Description] nvarchar(512) NULL,
    CONSTRAINT [PK_selvavex_Tags] PRIMARY KEY CLUSTERED ([Id]),
    CONSTRAINT [FK_selvavex_Tags_Blogs] FOREIGN KEY ([BlogId]) REFERENCES [{owner}].[selvavex_Blogs] ([BlogId])
)
CREATE UNIQUE NONCLUSTERED INDEX [IX_selvavex_Tags_BlogId_Title] ON [{owner}].[selvavex_Tags] ([BlogId], [Title])
GO

CREATE TABLE [{owner}].[selvavex_PostTags] (
    [PostId] int NOT NULL,
    [TagId]  int NOT NULL,
    CONSTRAINT [PK_selvavex_PostTags] PRIMARY KEY CLUSTERED ([PostId], [TagId]),
    CONSTRAINT [FK_selvavex_PostTags_Posts] FOREIGN KEY ([PostId]) REFERENCES [{owner}].[selvavex_Posts] ([ID]),
    CONSTRAINT [FK_selvavex_PostTags_Tags] FOREIGN KEY ([TagId]) REFERENCES [{owner}].[selvavex_Tags] ([Id])
)
CREATE NONCLUSTERED INDEX [IX_selvavex_PostTags_TagId] ON [{owner}].[selvavex_PostTags] ([TagId])
GO
