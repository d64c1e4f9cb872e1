/*
 * View page base whose Render override only calls ViewPage's standard rendering.
 */
using System.Web.Mvc;

namespace Selvavex.Framework.Views
{
    class BaseViewPage : ViewPage
    {
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            base.Render(writer);
        }
    }
}
