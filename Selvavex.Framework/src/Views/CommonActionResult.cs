/*
 * ViewResult that skips view rendering and writes a preset string straight to the response,
 * optionally setting the content type and encoding.
 */
using System;
using System.Security.Permissions;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace Selvavex.Framework.Views
{
    /// <summary>
    /// Callers linking to this type, and subclasses, need at least minimal ASP.NET hosting
    /// permission.
    /// </summary>
    [AspNetHostingPermission(SecurityAction.LinkDemand, Level = AspNetHostingPermissionLevel.Minimal)]
    [AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal)]
    public class CommonActionResult : ViewResult
    {
        /// <summary>
        /// 内容类型.
        /// </summary>
        public String ContentType { get; set; }
        /// <summary>
        /// 写入响应流的字符串.
        /// </summary>
        public String Data { get; set; }
        /// <summary>
        /// 编码格式。
        /// </summary>
        public Encoding ContentEncoding { get; set; }
        /// <summary>
        /// Each setting applies only when given. An empty ContentType and a null encoding leave the
        /// response defaults, and null Data writes nothing. Encoding is set before Write so the
        /// text is encoded with it.
        /// </summary>
        public override void ExecuteResult(ControllerContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            var response = context.HttpContext.Response;
            if (!String.IsNullOrEmpty(this.ContentType))
            {
                response.ContentType = this.ContentType;
            }
            if (this.ContentEncoding != null)
            {
                response.ContentEncoding = this.ContentEncoding;
            }
            if (this.Data != null)
            {
                response.Write(this.Data);
            }
        }
    }

}
