// A stand-in for Microsoft SQL Server, which cannot run on this machine. This file holds its tables:
// the rows the stored procedures work on, kept in a JSON data file (one object per row, column names
// as field names, so an administrator can edit a row by hand), written after each committed change
// and read again when it changes on disk. One lock serialises all access; a transaction keeps a
// snapshot to roll back to and holds the tables for its connection until it ends.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SqlServerStandIn;

sealed class VersionRow { public int Major, Minor, Build; public DateTime? DateInstalled; }
sealed class ApplicationRow { public Guid ApplicationId; public string ApplicationName = ""; }
sealed class RoleRow { public Guid RoleId, ApplicationId; public string RoleName = ""; }
sealed class UserInRoleRow { public Guid UserId, RoleId; }

sealed class UserRow
{
    public Guid UserId;
    public string UserName = "";
    public string? Email, Password, PasswordSalt, PasswordQuestion, PasswordAnswer, Comment, LiveId;
    public int PasswordFormat;
    public bool IsApproved, IsLockedOut;
    public DateTime CreateDate, LastLoginDate, LastActivityDate, LastPasswordChangedDate, LastLockoutDate;
    public int FailedPasswordAttemptCount, FailedPasswordAnswerAttemptCount;
    public DateTime FailedPasswordAttemptWindowStart, FailedPasswordAnswerAttemptWindowStart;
}

sealed class BlogRow
{
    public int BlogId;
    public string? Title, SubTitle, Subfolder, Host, Owner, SkinID;
    public int TimeZone, ItemCount, Flag, BlogType;
    public string? News, TrackingCode, CustomMetaTags, SourceRssUrl, CustomCssText;
    public DateTime DateCreated;
}

sealed class PostRow
{
    public int ID, BlogId;
    public string? Title, Author, Description, Column, Slug;
    public int PostConfig;
    public DateTime DateAdded, DateUpdated;
    public DateTime? DateSyndicated;
    public int WebCount, AggCount, Score;
    public string? Text;
}

sealed class FeedbackRow
{
    public int ID, BlogId, PostId;
    public string? Title, Author, Email, Url, IpAddress;
    public int FeedbackType, StatusFlag;
    public bool IsBlogAuthor, IsAnonymouse;
    public DateTime DateCreated, DateModified;
    public string? Body;
}

sealed class TagRow { public int Id, BlogId; public string Title = ""; public string? Description; }
sealed class PostTagRow { public int PostId, TagId; }

/// <summary>All tables of the database, and the names of the procedures the scripts created.</summary>
sealed class Db
{
    public List<string> Procedures = new();
    public List<VersionRow> Versions = new();
    public List<ApplicationRow> Applications = new();
    public List<RoleRow> Roles = new();
    public List<UserRow> Users = new();
    public List<UserInRoleRow> UsersInRoles = new();
    public List<BlogRow> Blogs = new();
    public List<PostRow> Posts = new();
    public List<FeedbackRow> Feedback = new();
    public List<TagRow> Tags = new();
    public List<PostTagRow> PostTags = new();
    /// <summary>Next identity value per table; identities are not reused after a delete.</summary>
    public Dictionary<string, int> Identity = new();

    public int NextId(string table, IEnumerable<int> existing)
    {
        int next = Math.Max(Identity.GetValueOrDefault(table, 1), existing.DefaultIfEmpty(0).Max() + 1);
        Identity[table] = next + 1;
        return next;
    }

    /// <summary>A hand-edited file may leave out or null whole tables.</summary>
    public Db Normalize()
    {
        Procedures ??= new(); Versions ??= new(); Applications ??= new(); Roles ??= new(); Users ??= new();
        UsersInRoles ??= new(); Blogs ??= new(); Posts ??= new(); Feedback ??= new(); Tags ??= new();
        PostTags ??= new(); Identity ??= new();
        return this;
    }
}

sealed class Store(string path)
{
    static readonly TimeSpan LockTimeout = TimeSpan.FromSeconds(30);
    static readonly JsonSerializerOptions Json = new()
    {
        IncludeFields = true,
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        AllowTrailingCommas = true,
        ReadCommentHandling = JsonCommentHandling.Skip,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
    };

    readonly object gate = new();
    Db db = new();
    (DateTime, long)? seen;                 // the data file as last read or written by us
    (DateTime, long)? unreadable;           // a version of the file that failed to load, reported once
    Session? owner;                         // connection with an open transaction
    Db? snapshot;                           // the tables as they were at its BEGIN
    bool ownerChanged;
    long lastTransaction;

    public string Path { get; } = System.IO.Path.GetFullPath(path);

    public void Load() { lock (gate) ReloadIfChanged(); }

    /// <summary>Runs work on the tables; work returns true when it changed them.</summary>
    public void Run(Session session, Func<Db, bool> work)
    {
        lock (gate)
        {
            WaitTurn(session);
            bool inTransaction = owner == session;
            if (!inTransaction) ReloadIfChanged();
            bool changed;
            try
            {
                changed = work(db);
            }
            catch (Exception e) when (e is not SqlError && !inTransaction)
            {
                // Procedures check before they change anything; after an unexpected failure, go back
                // to the last committed state.
                try { db = File.Exists(Path) ? Read() : new Db(); } catch (Exception) { }
                throw;
            }
            if (inTransaction) ownerChanged |= changed;
            else if (changed) Save();
        }
    }

    public long Begin(Session session)
    {
        lock (gate)
        {
            WaitTurn(session);
            if (owner == session) throw new SqlError(50000, "A transaction is already open on this connection.");
            ReloadIfChanged();
            snapshot = Clone(db);
            owner = session;
            ownerChanged = false;
            return ++lastTransaction;
        }
    }

    public void Commit(Session session)
    {
        lock (gate)
        {
            if (owner != session) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (ownerChanged) Save();
            End();
        }
    }

    public void Rollback(Session session)
    {
        lock (gate)
        {
            if (owner != session) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            db = snapshot!;
            End();
        }
    }

    /// <summary>A closed or reset connection rolls back what it left open.</summary>
    public void Abandon(Session session)
    {
        lock (gate)
            if (owner == session) { db = snapshot!; End(); }
    }

    void End()
    {
        owner = null;
        snapshot = null;
        Monitor.PulseAll(gate);
    }

    /// <summary>Another connection's transaction holds the tables until it commits or rolls back.</summary>
    void WaitTurn(Session session)
    {
        var deadline = DateTime.UtcNow + LockTimeout;
        while (owner != null && owner != session)
        {
            var left = deadline - DateTime.UtcNow;
            if (left <= TimeSpan.Zero || !Monitor.Wait(gate, left) && owner != null)
                throw new SqlError(1222, "Lock request time out period exceeded.", 56);
        }
    }

    (DateTime, long)? Stamp()
    {
        var file = new FileInfo(Path);
        return file.Exists ? (file.LastWriteTimeUtc, file.Length) : null;
    }

    /// <summary>Picks up edits made to the data file by hand since we last read or wrote it.</summary>
    void ReloadIfChanged()
    {
        var stamp = Stamp();
        if (stamp == null || stamp == seen || stamp == unreadable) return;
        try
        {
            db = Read();
            seen = stamp;
            Console.WriteLine($"loaded {Path}");
        }
        catch (Exception e) when (e is JsonException or IOException or NotSupportedException)
        {
            unreadable = stamp;
            Console.Error.WriteLine($"cannot read {Path} ({e.Message}); keeping the tables in memory");
        }
    }

    Db Read() => (JsonSerializer.Deserialize<Db>(File.ReadAllText(Path), Json) ?? new Db()).Normalize();

    void Save()
    {
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path)!);
        string temp = Path + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(db, Json));
        File.Move(temp, Path, overwrite: true);
        seen = Stamp();
    }

    static Db Clone(Db source) => JsonSerializer.Deserialize<Db>(JsonSerializer.Serialize(source, Json), Json)!.Normalize();
}
