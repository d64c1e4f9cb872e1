/*
 * Serves blog data through the same SelvavexProvider contract as the provider it wraps, placing a
 * cache in front of a few frequent reads. Every call goes to the provider from
 * SelvavexProvider.Instance(). The exceptions are active-only post pages, single active posts,
 * month archives and blog tags: these are first looked up in a ContentCache by a formatted key,
 * and a non-null provider result is stored there. A private indexer pairs each cached value with a
 * read counter and lengthens its cache duration as reads grow. Writes go straight to the provider;
 * only CreateTag, UpdateTag, DeleteTag, UpdatePost and DeletePost also remove cached entries.
 */
using System;
using Selvavex.Framework.Models;
using Selvavex.Framework.Memberships;
using System.Collections.Generic;
using System.Web.Security;
using Selvavex.Framework.Tasks;
using Linq = System.Linq.Expressions;
using Selvavex.Framework.Controllers;
using Selvavex.Framework.Models.Helper;
using Selvavex.Framework.Tasks.Helper;
using Selvavex.Framework.SkinManager;

namespace Selvavex.Framework.CacheManger
{
	internal class Cacher:SelvavexProvider
	{
		private const string bloggersKey = "Bloggers;";
		private const string postsKey = "Posts;Type{0};pageIndex{1};pageSize{2}";
		private const string commentsKey = "Comments";
		private const string BloggerHomePostsKey = "BlogId:{0};PageIndex:{1};PageSize{2};";
		private const string BloggerMonthArchiversKey = "MonthArchivers;BlogId:{0}";
		private const string BloggerTagsKey = "Tags;Blogger:{0}";

		protected string CacherKey = "Type:{0};Collection{1};";
		/// <summary>
		/// Static, and assigned each time the constructor runs; every override delegates to it.
		/// </summary>
		private static SelvavexProvider dbprovider;

		/// <summary>
		/// Pairs a cached object with its read count, which the indexer uses to choose the cache
		/// duration.
		/// </summary>
		private class CacheItem
		{
			public object Item { get; set; }
			public int Reads { get; set; }

			public CacheItem(object item)
			{
				Item = item;
				Reads = 0;
			}
		}

		private static Cacher me;
		private static readonly object sync = new object();
		/// <summary>
		/// Created on the first read and reused afterwards. The constructor is private, so all
		/// access goes through this property.
		/// </summary>
		public static Cacher Current
		{
			get
			{
				lock (sync)
				{
					if (me == null)
					{
						me = new Cacher();
					}
				}
				return me;
			}
		}

		private ContentCache cacherInternal;

		/// <summary>
		/// Resolves the backing provider and the cache before any member can use them, then
		/// subscribes to Blogger.Saved and Comment.Saved.
		/// </summary>
		private Cacher()
    	{
			dbprovider = SelvavexProvider.Instance();
			cacherInternal = ContentCache.Instantiate();
			Blogger.Saved += Blogger_Saved;
			Comment.Saved += Comment_Saved;
    	}

		void Comment_Saved(object sender, SavedEventArgs e)
		{
		}

		void Blogger_Saved(object sender, SavedEventArgs e)
		{
		}

    	/// <summary>
    	/// Removes a single key so that the next read of it goes to the provider.
    	/// </summary>
    	private void ClearCacher(string key)
		{
			cacherInternal.Remove(key);
		}

		/// <summary>
		/// A hit raises the entry's read count, and the read that moves it to a longer duration
		/// reinserts the entry with that duration. Reads 1 to 10 keep Short, reads 11 to 20 get
		/// Medium, and from the 21st read on the entry gets Long. For example, the 11th read sets
		/// Reads to 11 and reinserts the entry with Medium; the reads between leave its expiry as it
		/// is, so a busy entry still expires. A miss, or a key whose entry is not a CacheItem,
		/// returns null so the caller falls back to the provider.
		/// </summary>
		private object this[string key]
		{
			get
			{
				CacheItem i = cacherInternal.Get(key) as CacheItem;
				if (i != null)
				{
					i.Reads = i.Reads + 1;
					CacheDuration duration = CacheDuration.Short;
					if (i.Reads > 20)
					{
						duration = CacheDuration.Long;
					}
					else if(i.Reads > 10)
					{
						duration = CacheDuration.Medium;
					}

					if (i.Reads == 11 || i.Reads == 21)
						cacherInternal.Insert(key, i, duration);
					return i.Item;
				}
				return null;
			}
			// Storing always creates a new CacheItem with count zero and Short duration, so
			// storing a key again resets its promotion.
			set
			{
				cacherInternal.Insert(key, new CacheItem(value), CacheDuration.Short);
			}
		}

		public override string CreateBlogger(HostInfo host, string Subfolder, string user)
		{
			return dbprovider.CreateBlogger(host, Subfolder, user);
		}

		public override IList<Blogger> GetBloggers()
		{
			return dbprovider.GetBloggers();
		}

		public override bool UpdateBlogger(Blogger blogger)
		{
			return dbprovider.UpdateBlogger(blogger);
		}

		public override string DeleteBlogger(Blogger blogger)
		{
			return dbprovider.DeleteBlogger(blogger);
		}
		public override IPageableList<Post> GetHostRecentPosts(int pageIndex, int pageSize, bool activeOnly)
		{
			return dbprovider.GetHostRecentPosts(pageIndex, pageSize, activeOnly);
		}

		public override IPageableList<Post> GetPosts(string blogId, int pageIndex, int pageSize, bool activeOnly)
		{
			// Lists that may include inactive posts always come from the provider; only
			// active-only pages are cached.
			if (activeOnly == false)
			{
				return dbprovider.GetPosts(blogId, pageIndex, pageSize, activeOnly);
			}
			else
			{

				// There is one entry per blog, page index and page size. For example, blog "7",
				// page 2 and size 10 give "BlogId:7;PageIndex:2;PageSize10;".
				string key = string.Format(BloggerHomePostsKey, blogId, pageIndex, pageSize);
				IPageableList<Post> r = this[key] as IPageableList<Post>;
				if (r == null)
				{
					r = dbprovider.GetPosts(blogId, pageIndex, pageSize, activeOnly);
					
					// Null results are not stored, so a missing list is fetched again on the next
					// call.
					if (r != null)
						this[key] = r;
				}
				return r;
			}
		}

		/// <summary>
		/// Cached per blog under the month-archive key; a null result is not stored and is fetched
		/// again on the next call.
		/// </summary>
		public override IList<DateArchiver> GetMonthArchive(string blogId)
		{
			string key = string.Format(BloggerMonthArchiversKey, blogId);
			IList<DateArchiver> r = this[key] as IList<DateArchiver>;
			if (r == null)
			{
				r = dbprovider.GetMonthArchive(blogId);
				if (r != null)
					this[key] = r;
			}
			return r;
		}
		/// <summary>
		/// Cached per blog. CreateTag, UpdateTag and DeleteTag clear this key, so a created, changed or
		/// deleted tag shows on the next call.
		/// </summary>
		public override IList<Tag> GetTagsByBlogger(string blogId)
		{
			string key = string.Format(BloggerTagsKey, blogId);
			IList<Tag> r = this[key] as IList<Tag>;
			if (r == null)
			{
				r = dbprovider.GetTagsByBlogger(blogId);
				if (r != null)
					this[key] = r;
			}
			return r;
		}

		public override IList<RelatedLinks> GetLinks(string blogId)
		{
			return dbprovider.GetLinks(blogId);
		}

		public override Post GetPost(string blogId, string Id, bool activeOnly)
		{
			// As in GetPosts, activeOnly false always reads from the provider.
			if (activeOnly == false)
			{
				return dbprovider.GetPost(blogId, Id, activeOnly);
			}
			else
			{

				// The key is built from the post Id alone; blogId is not part of it.
				string key = string.Format(Models.Post.CacherKeyFormat, Id);
				Post r = this[key] as Post;
				if (r == null)
				{
					r = dbprovider.GetPost(blogId, Id, activeOnly);
					if (r != null)
						this[key] = r;
				}
				return r;
			}
		}

		public override string CreatePost(Post post)
		{
			return dbprovider.CreatePost(post);
		}

		public override bool DeletePost(string PostId)
		{
			bool result = dbprovider.DeletePost(PostId);
			// Only the post's id is known here, so the cached post pages of every blog go.
			ClearCacher(string.Format(Models.Post.CacherKeyFormat, PostId));
			cacherInternal.RemoveStartingWith("BlogId:");
			return result;
		}

		public override bool UpdatePost(Post post)
		{
			bool result = dbprovider.UpdatePost(post);
			ClearCacher(string.Format(Models.Post.CacherKeyFormat, post.Id));
			cacherInternal.RemoveStartingWith(string.Format("BlogId:{0};", post.BlogId));
			return result;
		}

		public override string ClearContent(Blogger blogger)
		{
			return dbprovider.ClearContent(blogger);
		}

		public override string CreateGallery(Blogger blogger)
		{
			return dbprovider.CreateGallery(blogger);
		}

		public override IPageableList<Comment> GetComments(Post post, int pageIndex, int pageSize, bool activeOnly)
		{
			return dbprovider.GetComments(post, pageIndex, pageSize, activeOnly);
		}

		public override INextPrevious GetNextPrevious(string postId)
		{
			return dbprovider.GetNextPrevious(postId);
		}

        public override IList<Post> GetRelatedPosts(Post post)
		{
			return dbprovider.GetRelatedPosts(post);
		}

		public override string CreateComment(Comment comment)
		{
			return dbprovider.CreateComment(comment);
		}

		public override string UpdateComment(Comment comment)
		{
			return dbprovider.UpdateComment(comment);
		}

		public override string DeleteComment(string commentId)
		{
			return dbprovider.DeleteComment(commentId);
		}

		public override bool InsertFile(string filename, byte[] bytes)
		{
			return dbprovider.InsertFile(filename,bytes);
		}

        public override IPageableList<Post> GetPostsByMonth(string blogId, int year, int month, int pageIndex, int pageSize, bool activeOnly)
		{
			return dbprovider.GetPostsByMonth(blogId, year, month, pageIndex, pageSize, activeOnly);
		}

		public override IPageableList<Post> GetPostsByTag(string blogId, string tag, int PageIndex, int pageSize, bool activeOnly)
		{
			return dbprovider.GetPostsByTag(blogId, tag, PageIndex, pageSize, activeOnly);
		}

		public override IPageableList<Post> GetPostsByKeyword(string blogId, string keyword, int pageIndex, int pageSize)
		{
			return dbprovider.GetPostsByKeyword(blogId, keyword, pageIndex, pageSize);
		}

		public override IList<Post> GetImagesByGallery(string blogId, string gallery, int PageIndex, bool activeOnly)
		{
			return dbprovider.GetImagesByGallery(blogId, gallery, PageIndex, activeOnly);
		}

        public override IPageableList<Post> GetPostsByDay(string blogId, int year, int month, int day, int pageIndex, int pageSize, bool activeOnly)
		{
			return dbprovider.GetPostsByDay(blogId, year, month, day, pageIndex, pageSize, activeOnly);	
		}

		public override IPageableList<Post> GetPostsByYear(string blogId, int year, int pageIndex, int pageSize, bool activeOnly)
		{
			return dbprovider.GetPostsByYear(blogId, year, pageIndex, pageSize, activeOnly);
		}

		public override string InsertViewCounts(ViewCounts view)
		{
			return dbprovider.InsertViewCounts(view);
		}

		/// <summary>
		/// Sends each view to the provider in array order, ignores each result and returns "true".
		/// A null array throws as soon as foreach starts.
		/// </summary>
		public string InsertViewCounts(ViewCounts[] views)
		{
			foreach (ViewCounts view in views)
			{
				dbprovider.InsertViewCounts(view);
			}
			return "true";
		}

		public override IList<Post> GetFeeds(string blogId, int TotalCount)
		{
			return dbprovider.GetFeeds(blogId, TotalCount);
		}

		public override IList<Post> GetMainFeeds(int totalCount)
		{
			return dbprovider.GetMainFeeds(totalCount);
		}

		public override IList<Tag> GetTagsByPost(string postId)
		{
			return dbprovider.GetTagsByPost(postId);
		}

		public override string CreateTag(Tag tag)
		{
			string result = dbprovider.CreateTag(tag);
			// Runs after the insert, so the next GetTagsByBlogger call for this BlogId reloads the
			// list from the provider.
			ClearCacher(string.Format(BloggerTagsKey, tag.BlogId));
			return result;
		}

		public override bool UpdateTag(Tag tag)
		{
			bool result = dbprovider.UpdateTag(tag);
			ClearCacher(string.Format(BloggerTagsKey, tag.BlogId));
			return result;
		}

		public override bool DeleteTag(string TagId)
		{
			bool result = dbprovider.DeleteTag(TagId);
			// Only the tag's id is known here, so the cached tag lists of every blog go.
			cacherInternal.RemoveStartingWith("Tags;Blogger:");
			return result;
		}

		public bool DeleteTag(string blogId, string TagId)
		{
			bool result = dbprovider.DeleteTag(TagId);
			ClearCacher(string.Format(BloggerTagsKey, blogId));
			return result;
		}

		public override string CreateColumn(string blogId, string ColumnName)
		{
			return dbprovider.CreateColumn(blogId, ColumnName);
		}

		public override bool DeleteColumn(string ColumnId)
		{
			return dbprovider.DeleteColumn(ColumnId);
		}

        public override bool UpdateColumn(string TagId, string ColumnName)
		{
			return dbprovider.UpdateColumn(TagId, ColumnName);
		}

        public override bool BuildTagsForPost(string BlogId, string PostId, string[] TagId)
		{
			return dbprovider.BuildTagsForPost(BlogId, PostId, TagId);
		}

        public override IPageableList<Comment> GetCommentsByBlogId(string blogId, int pageindex, int pageSize, bool activeOnly)
		{
			return dbprovider.GetCommentsByBlogId(blogId, pageindex, pageSize, activeOnly);
		}

		public override void AssociationWithLiveID(string username, string guid)
		{
			dbprovider.AssociationWithLiveID(username, guid);
		}

		public override MembershipUser GetUserByLiveID(string guid)
		{
			return dbprovider.GetUserByLiveID(guid);
		}

		public override IPageableList<Comment> GetCommentsByAuthor(string username, int pageIndex, int pageSize, bool activeOnly)
		{
			return dbprovider.GetCommentsByAuthor(username, pageIndex, pageSize, activeOnly);
		}


		public override SystemStatus GetSystemStatus()
		{
			return dbprovider.GetSystemStatus();
		}

		public override void Install()
		{
			dbprovider.Install();
		}

		public override void Upgrade()
		{
			dbprovider.Upgrade();
		}
	}
}
