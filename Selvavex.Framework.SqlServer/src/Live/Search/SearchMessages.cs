/*
 * The request and response messages of the Live Search SOAP port (MSNSearchPortType). Nothing
 * calls the port; the types only complete its declaration.
 */
namespace Selvavex.Framework.SqlServer.Live.Search
{
    public class SearchRequest
    {
    }

    public class SearchResponse
    {
    }
}
