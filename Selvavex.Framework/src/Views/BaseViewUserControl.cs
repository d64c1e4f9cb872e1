/*
 * Declares an internal class, BaseViewUserControl, that has no members.
 */
using System.Web;
using System.Web.Mvc;

namespace Selvavex.Framework.Views
{
    class BaseViewUserControl
    {
    }
}
