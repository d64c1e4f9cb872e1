/*
 * Counts one aggregated view and returns a tracking image. When executed, it hands a ViewCounts
 * item for the blog and post to BaseTask<ViewCounts>.AddAction. It then writes a small GIF with
 * public caching. If either id is null or empty, nothing is queued and the response gets no body
 * or image headers.
 */
using System;
using System.Globalization;
using System.Web;
using System.Web.Mvc;

using Selvavex.Framework.Tasks;
using Selvavex.Framework.Tasks.Helper;

namespace Selvavex.Framework.Views
{
    public class AggBugActionResult : ActionResult
    {
        public string PostId
        {
            get;
            set;
        }
        public string BlogId
        {
            get;
            set;
        }


        public override void ExecuteResult(ControllerContext context)
        {
            //1x1.gif
            const string X1GIF_BASE64 = "R0lGODlhAQABAIAAANvf7wAAACH5BAEAAAAALAAAAAABAAEAAAICRAEAOw==";

            // Only checked here; the ids are checked later, after the image bytes are decoded.
            if (context == null)
                throw new ArgumentNullException("context");

            //将当前点击计数记录下来
            byte[] pixelBytes = Convert.FromBase64String(X1GIF_BASE64);

            HttpResponseBase httpResponse = context.HttpContext.Response;
            if ((!string.IsNullOrEmpty(this.PostId)) && (!string.IsNullOrEmpty(BlogId)))
            {
                var vc=new ViewCounts()
                {
                    BlogId=this.BlogId,
                    PostId=this.PostId,
                    ViewType=PageViewType.AggView
                };

                // Queued before any bytes are written, so the view is handed off even if the write
                // later fails.
                BaseTask<ViewCounts>.AddAction(vc);

                httpResponse.ContentType = "image/gif";
                // Content-Length comes from the decoded byte count, not the length of the base64
                // text.
                httpResponse.AppendHeader("Content-Length",
                    pixelBytes.Length.ToString(CultureInfo.InvariantCulture));
                
                // Last-Modified uses the server's local time at the moment of the request.
                httpResponse.Cache.SetLastModified(DateTime.Now);
                httpResponse.Cache.SetCacheability(HttpCacheability.Public);
                httpResponse.BinaryWrite(pixelBytes);
            }
        }
    }
}
