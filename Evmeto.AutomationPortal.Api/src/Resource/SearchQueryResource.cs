/*
 * Holds only the search text, with no binding attribute of its own.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class SearchQueryResource
    {
        public string Search { get; set; }
    }
}
