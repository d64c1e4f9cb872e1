/*
 * Resolves Web Forms views, master pages and partial views. For the Blogger controller it looks
 * first in the current blogger's skin folder and falls back to the ordinary search when that
 * lookup finds no view. GetMasterName picks the skin from the request's browser and from the
 * Blogger model that the controller put in ViewData.
 */
using System;
using System.Web.Mvc;
using System.Web.UI.HtmlControls;
using Selvavex.Framework.Models;

namespace Selvavex.Framework 
{
    [HandleError]
    public class FensabexViewEngine : WebFormViewEngine
    {

        public FensabexViewEngine()
        {

            // template is ~/Views/{1}/{0}.aspx
            // {1} is Controller Name {0} is View Name

            ViewLocationFormats = new[]
                                      {
                                          "~/Views/{1}/{0}.aspx",
                                          "~/Views/Shared/{0}.aspx"
                                      };
            // The first format takes a skin folder name as {0}, so a master name from
            // GetMasterName such as Mobile resolves to ~/Content/Blogger.Skins/Mobile/skin.master.
            MasterLocationFormats = new[]
                                        {
                                            "~/Content/Blogger.Skins/{0}/skin.master",
                                       
                                            "~/Views/{1}/{0}.master",
                                            "~/Views/Shared/{0}.master"
                                        };

            PartialViewLocationFormats = new[]
                                             {
                                                 "~/Views/Blogger/DefaultControls/{0}.ascx",
                                                 "~/Views/Blogger/Gadgets/{0}.ascx",
                                                 "~/Views/{1}/{0}.ascx",
                                                 "~/Views/Shared/{0}.ascx"

                                             };
        }

        #region View Engine overrides
        public override ViewEngineResult FindPartialView(ControllerContext controllerContext, string partialViewName, bool useCache)
        {
            ViewEngineResult result = null;
            string controller = controllerContext.RouteData.GetRequiredString("controller");
            if (controller.Equals("Blogger"))
            {
                string masterName = GetMasterName(controllerContext);
                // An app-relative path is passed as the view name, so the base engine loads it
                // directly instead of filling the location formats; skin Dark and partial Sidebar
                // give ~/Content/Blogger.Skins/Dark/controls/Sidebar.ascx.
                string partialViewPath = string.Format("~/Content/Blogger.Skins/{1}/controls/{0}.ascx", partialViewName, masterName);
                result = base.FindPartialView(controllerContext, partialViewPath, useCache);
                if (result != null && result.View != null)
                    return result;
            }
            return base.FindPartialView(controllerContext, partialViewName, useCache);
        }

        public override ViewEngineResult FindView(ControllerContext controllerContext, string viewName, string masterName, bool useCache)
        {
            ViewEngineResult result = null;
            string controller = controllerContext.RouteData.GetRequiredString("controller");
            // The Error view is left out here so that it keeps the master the caller asked for
            // rather than a skin master.
            if (controller.Equals("Blogger") && !viewName.Equals("Error"))
            {
                string skinMasterName = GetMasterName(controllerContext);
                result = base.FindView(controllerContext, viewName, skinMasterName, useCache);
                if (result != null && result.View != null)
                    return result;
            }
            return base.FindView(controllerContext, viewName, masterName, useCache);
        }

        #endregion

        /// <summary>
        /// Mobile browsers get the Mobile skin. Any other request needs ViewData.Model to be a
        /// Blogger with a Skin, because the model is cast and dereferenced here.
        /// </summary>
        private string GetMasterName(ControllerContext context)
        {
            string masterName = "Mobile";
            if (!context.HttpContext.Request.Browser.IsMobileDevice)
                masterName = ((Blogger)context.Controller.ViewData.Model).Skin.TemplateFolder;
            return masterName;
        }
    }
} 
