/*
 * Declares one asynchronous call that turns a search query resource into a search result.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface ISearchSvc
{
    Task<SearchResultResource> SearchAsync(SearchQueryResource queryResource);
}
