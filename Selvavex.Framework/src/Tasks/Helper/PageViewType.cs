/*
 * Page view kind, stored in a byte; AggView is 0.
 */
namespace Selvavex.Framework.Tasks.Helper
{
	public enum PageViewType:byte
	{
		AggView,
		WebView
	}
}
