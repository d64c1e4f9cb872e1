/*
 * Sets the web application up when it starts: it leaves FensabexViewEngine as the only view
 * engine, registers the routes that map blog, archive, tag, column, search, feed, API and admin
 * addresses to controllers, and starts the background tasks. Application_End stops those tasks
 * again. Routing tries routes in the order they are added and takes the first that matches. More
 * specific patterns therefore sit above the general {SubFolder}/{action}.{format} and
 * {controller}/{action} routes.
 */
using System;
using System.Web;
using System.Web.Hosting;
using System.Web.Compilation;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.Routing;
using System.Web.Mvc;

using Selvavex.Framework;
using Selvavex.Framework.Configurations;
using Selvavex.Framework.Models.Helper;
using Selvavex.Framework.Memberships;
using Selvavex.Framework.BlogServices.MetaWebLog;
using Selvavex.Framework.Models;
using Selvavex.Framework.Controllers;
using Selvavex.Framework.CacheManger;
using Selvavex.Framework.Tasks;
using Selvavex.Framework.Tasks.Helper;
using Selvavex.Framework.SkinManager;

namespace Selvavex.Framework
{
	public class SelvavexApplication : System.Web.HttpApplication
	{
		public SelvavexApplication() 
		{
        }

        /// <summary>
        /// The order of the MapRoute calls is part of the behaviour: moving one can hand a URL to a
        /// different controller, because the first matching route wins.
        /// </summary>
        public static void RegisterRoutes(RouteCollection routes)
        {
            // Ignored patterns are not handled by MVC routing. The .axd resources and the
            // MetaWeblogapi and WllHandler paths are left to other handlers.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.IgnoreRoute("*.ico");
            routes.IgnoreRoute("MetaWeblogapi");
            routes.IgnoreRoute("WllHandler");

            routes.MapRoute(
                "MainFeed",
                "mainfeed{UrlExtensions}",
                new { controller = "Home", action = "MainFeed" }
            );

            // Matches a single segment that contains a dot, e.g. "Home.About" goes to
            // HomeController's About action.
            routes.MapRoute(
                "Selvavex.MVC",
                "{controller}.{action}",
                new { controller = "Home", action = "Home" }
            );

			routes.MapRoute(
				"Selvavex.Errors",
				".error",
				new { controller="Home", action="Index"}
			);

			// Trailing segments fall back to "-1", e.g. "api.Recent/5" gives action Recent, blogId
			// "5" and postId "-1".
			routes.MapRoute(
				"Apis",
				"api.{action}/{blogId}/{postId}",
				new { controller="API", action="API", blogId="-1", postId="-1"}
			);

            routes.MapRoute(
                "AggBugImageHandler",
                "aggbug",
                new { controller="Home", action="AggBug"}
            );

			// Admin
			routes.MapRoute(
				"BloggerAdmin",
				"{SubFolder}/admin/{action}",
				new { controller = "BloggerAdmin" , action="Posts"}
			);

			// The four archive routes differ in segment count, so each URL fits only one. For
			// example, "myblog/archive/2009/05.html" has four segments and reaches ArchiveMonth
			// with year 2009, month 05 and extention html.
			routes.MapRoute(
                "BloggerArchiveYear",
                "{SubFolder}/archive/{year}.{extention}",
                new { controller = "Blogger", action = "ArchiveYear" }
            );
            routes.MapRoute(
                "BloggerArchiveMonth",
                "{SubFolder}/archive/{year}/{month}.{extention}",
                new { controller = "Blogger", action = "ArchiveMonth" }
            );

            routes.MapRoute(
                "BloggerArchiveDay",
                "{SubFolder}/archive/{year}/{month}/{day}.{extention}",
                new { controller = "Blogger", action = "ArchiveDay" }
            );

            routes.MapRoute(
                "BloggerViewPost",
                "{SubFolder}/archive/{year}/{month}/{day}/{id}.{extention}",
                new { controller = "Blogger", action = "ViewPost" }
            );

            //tags/sometag.html
            routes.MapRoute(
                "BloggerTags",
                "{SubFolder}/tags/{tagId}.{extention}",
                new { controller = "Blogger", action = "Tags" }
            );
            //columns/General.html
            routes.MapRoute(
                "BloggerColumns",
                "{SubFolder}/columns/{url}.{extension}",
                new { controller = "Blogger", action = "Columns" }
            );


            //search/css.searchtag.html
            routes.MapRoute(
                "BloggerSearch",
                "{SubFolder}/search/{url}.{extention}",
                new { controller = "Blogger", action = "Search" }
            );
			
			// Takes two-segment URLs with a dot that the earlier routes did not take, e.g.
			// "myblog/about.html" gives action "about" and format "html".
			routes.MapRoute(
				"BloggerOtherPagesWithExtension",
				"{SubFolder}/{action}.{format}",
				new {controller="Blogger",action="Home"}
			);
			
			routes.MapRoute(
                "BloggerHome",
                "{SubFolder}/",
                new { controller = "Blogger", action = "Home" }
            );
       
			// Registered last, so it only receives URLs that no earlier route matched.
			routes.MapRoute(
                "Default",
                "{controller}/{action}",
                new { controller = "Home", action = "Index" }
            );
        }

		protected void Application_Start()
    	{

          // Clearing first makes FensabexViewEngine the only engine, so every view lookup goes
          // through it.
          ViewEngines.Engines.Clear();
          ViewEngines.Engines.Add(new FensabexViewEngine());

          RegisterRoutes(RouteTable.Routes);

		  // Runs after the routes are in place. TaskManager.Stop in Application_End is its
		  // counterpart.
		  // The tasks run on timer threads, where HttpContext.Current is null; the settings they read
		  // through HostInfo and SkinManager are loaded here, inside the first request.
		  var host = HostInfo.Current;
		  var skins = SkinManager.SkinManager.Templates;
		  TaskManager.Start();
    	}
    
		private void HostInfo_SessionStatusChanged(object sender, SessionStatusChangedEventArgs e)
		{

		}
    
		protected void Session_Start()
		{
			
    	}
    
		protected void Session_End()
		{
			
		}
		
		protected void Application_End()
		{
			TaskManager.Stop();
		}
	}
}
