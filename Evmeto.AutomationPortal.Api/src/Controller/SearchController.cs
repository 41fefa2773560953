using System.Threading.Tasks;
using Asp.Versioning;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Controller
{
    /// <summary>
    /// Controls actions relating to searching.
    /// </summary>
    [Authorize(Roles = "operator, administrator, developer")]
    [ApiVersion("2.0")]
    [ControllerName("Search")]
    [ApiExplorerSettings(GroupName = "Search")]
    [Route("/v{version:apiVersion}/search")]
    public class SearchController : PortalApiControllerBase
    {
        /// <summary>
        /// Search is open to operators as well as administrators and developers through the
        /// class-level roles.
        /// </summary>
        private readonly ISearchSvc _searchSvc;

        /// <summary>
        /// Constructor for <see cref="SearchController"/>.
        /// </summary>
        public SearchController(ISearchSvc searchSvc)
        {
            // Construction fails here when the search service is not registered.
            EnsureArg.IsNotNull(searchSvc, nameof(searchSvc));

            _searchSvc = searchSvc;
        }

        /// <summary>
        /// Performs an indexed search.
        /// </summary>
        /// <remarks>
        /// Required role: <see cref="AccessRoles.AnyPortalUser"/>
        /// </remarks>
        /// <param name="queryResource">The <see cref="SearchQueryResource"/> representing the search.</param>
        /// <returns>The corresponding <see cref="SearchResultResource"/>.</returns>
        [HttpGet]
        [ProducesResponseType(typeof(SearchResultResource), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> SearchAsync([FromQuery] SearchQueryResource queryResource)
        {
            // The query binds from the query string, so an absent or empty query still reaches the
            // service, which decides whether that is a 400.
            var result = await _searchSvc.SearchAsync(queryResource);
            return CheckError(result) ?? Ok(result);
        }
    }
}
