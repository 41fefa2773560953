/*
 * Declares one search call; a wikiEnabled flag accompanies the query.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public interface ISearchRepository
{
    Task<SearchResult> SearchAsync(SearchQuery query, bool wikiEnabled);
}
