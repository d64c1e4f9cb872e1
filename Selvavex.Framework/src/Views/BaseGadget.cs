/*
 * An internal ViewUserControl subclass that adds no members of its own.
 */
using System.Web;
using System.Web.UI;
using System.Web.Mvc;
using Selvavex.Framework.Models;


namespace Selvavex.Framework.Views
{
    internal class BaseGadget:ViewUserControl
    {
        public BaseGadget():base()
        {

        }
    }
}
