using Asp.Versioning;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

#pragma warning disable CS1591
namespace Evmeto.AutomationPortal.Api.Controller
{
	/// <summary>
	/// Every action needs one of these three roles; actions that carry their own Authorize
	/// attribute add a second role check on top, so the caller must satisfy both lists.
	/// </summary>
	[Authorize(Roles = "operator, administrator, developer")]
	[ApiVersion("2.0")]
	[ControllerName("Wiki Items")]
	[ApiExplorerSettings(GroupName = "Wiki Items")]
	[Route("/v{version:apiVersion}/wikiItems")]
	public class WikiItemController : PortalApiControllerBase
	{
		/// <summary>
		/// All work, including per-item permission checks and error results, is delegated to this
		/// service; the controller only maps results to HTTP responses.
		/// </summary>
		private readonly IWikiItemSvc _wikiItemSvc;

		public WikiItemController(IWikiItemSvc wikiItemSvc)
		{
			// Fails at construction rather than on the first request if dependency injection
			// supplies no service.
			EnsureArg.IsNotNull(wikiItemSvc, nameof(wikiItemSvc));
			_wikiItemSvc = wikiItemSvc;
		}

		/// <summary>
		/// Gets a Wiki Item's details
		/// </summary>
		/// <response code="200">The specified wiki item details were successfully retrieved</response>
		/// <response code="400">There was a problem with the query</response>
		/// <response code="403">The user is not authorized to read this wiki item's details</response>
		/// <response code="404">The wiki item is not found</response>
		[HttpGet("{wikiItemId}")]
		[ProducesResponseType(typeof(ResultResource<WikiItemDetailsResource>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
		public async Task<IActionResult> GetWikiItemAsync(int wikiItemId)
		{
			var result = await _wikiItemSvc.GetWikiItemAsync(wikiItemId);
			// CheckError returns an error response when the result carries one, and null
			// otherwise, so the coalesce falls through to 200 only on success.
			return CheckError(result) ?? Ok(result);
		}

		/// <summary>
		/// Gets a list of Wiki Items that match the filters
		/// </summary>
		/// <response code="200">The list of wiki items was successfully retrieved</response>
		/// <response code="400">There was a problem with the query</response>
		[HttpGet]
		[ProducesResponseType(typeof(QueryResultResource<WikiItemResource>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
		public async Task<IActionResult> GetWikiItemsAsync([FromQuery] WikiItemQueryResource queryResource)
		{
			var result = await _wikiItemSvc.GetWikiItemsAsync(queryResource);
			return CheckError(result) ?? Ok(result);
		}

		/// <summary>
		/// Adds a Wiki Item to the collection of existing wiki items on the portal
		/// </summary>
		/// <response code="201">The wiki item was successfully added</response>
		/// <response code="400">There was a problem with the payload</response>
		/// <response code="403">The user is not authorized to add a wiki item</response>
		/// <response code="404">The wiki item is not found</response>
		[Authorize(Roles = "administrator, developer")]
		[HttpPost]
		[ProducesResponseType(typeof(ResultResource<WikiItemResource>), StatusCodes.Status201Created)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
		public async Task<IActionResult> CreateWikiItemAsync([FromBody] NewWikiItemResource wikiItemResource)
		{
			var result = await _wikiItemSvc.CreateWikiItemAsync(wikiItemResource);
			// Uses the private Created overload below so the 201 response carries a location built
			// from the new item's id.
			return CheckError(result) ?? Created(result);
		}

		/// <summary>
		/// Updates the details of a wiki item.
		/// </summary>
		/// <response code="200">The wiki item was successfully updated</response>
		/// <response code="400">There was a problem with the payload</response>
		/// <response code="403">The user is not authorized to update this wiki item</response>
		/// <response code="404">The wiki item is not found</response>
		[Authorize(Roles = "administrator, developer")]
		[HttpPatch("{wikiItemId}")]
		[ProducesResponseType(typeof(ResultResource<WikiItemResource>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
		public async Task<IActionResult> UpdateWikiItemAsync(int wikiItemId, [FromBody] UpdateWikiItemResource wikiItemResource)
		{
			var result = await _wikiItemSvc.UpdateWikiItemAsync(wikiItemId, wikiItemResource);
			return CheckError(result) ?? Ok(result);
		}


		/// <summary>
		/// Deletes a wiki item from the the portal
		/// </summary>
		/// <response code="200">The wiki item was successfully deleted</response>
		/// <response code="400">There was a problem with the payload</response>
		/// <response code="403">The user is not authorized to delete this wiki item</response>
		/// <response code="404">The wiki item is not found</response>
		[Authorize(Roles = "administrator, developer")]
		[HttpDelete("{wikiItemId}")]
		[ProducesResponseType(typeof(DeleteResultResource), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
		public async Task<IActionResult> DeleteWikiItemAsync(int wikiItemId, [FromBody] DeleteResource deleteResource)
		{
			// Delete takes a request body as well as the route id, so clients must send a JSON
			// body even on DELETE.
			var result = await _wikiItemSvc.DeleteWikiItemAsync(wikiItemId, deleteResource);
			return CheckError(result) ?? Ok(result);
		}

		/// <summary>
		/// Export a wiki item as a string of Portal Content
		/// </summary>
		/// <response code="200">The Wiki Item was successfully exported</response>
		/// <response code="400">There was a problem with the query</response>
		/// <response code="403">The user is not authorized to export this wiki item</response>
		/// <response code="404">The wiki item is not found</response>
		[HttpGet]
		[Authorize(Roles = "administrator, developer")]
		[Route("/v{version:apiVersion}/wikiItems/{wikiItemId}/export")]
		[ProducesResponseType(typeof(ResultResource<ExportResource>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
		public async Task<IActionResult> ExportAsync(int wikiItemId)
		{
			// Export is limited to administrator and developer, as every other export.
			var result = await _wikiItemSvc.ExportAsync(wikiItemId);
			return CheckError(result) ?? Ok(result);
		}

		/// <summary>
		/// Export one or more Wiki Items as a string of Portal Content
		/// </summary>
		/// <response code="200">The Wiki Item export was successfully completed</response>
		/// <response code="400">There was a problem with the query</response>
		/// <response code="403">The user is not authorized to export any wiki item's</response>
		[HttpGet]
		[Authorize(Roles = "administrator, developer")]
		[Route("/v{version:apiVersion}/wikiItems/export")]
		[ProducesResponseType(typeof(ResultResource<ExportResource>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
		public async Task<IActionResult> ExportAsync([FromQuery] ExportWikiItemQueryResource queryResource)
		{
			// Shares the HTTP GET and the "export" segment with the single-item route;
			// "/wikiItems/export" has no id segment, so it binds here rather than to the route
			// with an id.
			var result = await _wikiItemSvc.ExportAsync(queryResource);
			return CheckError(result) ?? Ok(result);
		}

		/// <summary>
		/// Imports Portal Content containing a Wiki Item
		/// </summary>
		/// <response code="200">The designer export content was successfully imported</response>
		/// <response code="400">There was a problem with the payload</response>
		/// <response code="403">The user is not authorized to import wiki item's</response>
		[HttpPost]
		[Authorize(Roles = "administrator, developer")]
		[Route("/v{version:apiVersion}/wikiItems/import")]
		[ProducesResponseType(typeof(ImportResultResource), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
		public async Task<IActionResult> ImportAsync([FromBody] WikiItemImportResource importResource)
		{
			// Import uses the same administrator and developer role set as export, so content a
			// user can export they can also import.
			var result = await _wikiItemSvc.ImportAsync(importResource);
			return CheckError(result) ?? Ok(result);
		}

		/// <summary>
		/// Updates Wiki Item permissions
		/// </summary>
		/// <response code="200">Permissions were successfully updated</response>
		/// <response code="400">There was a problem with the payload</response>
		/// <response code="403">The user is not authorized to update permissions</response>
		/// <response code="404">The wiki item could not be found</response>
		[HttpPost]
		[Authorize(Roles = "administrator, developer")]
		[Route("/v{version:apiVersion}/wikiItems/permissions")]
		[ProducesResponseType(typeof(OfferingPermissionsResultResource), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
		[ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
		public async Task<IActionResult> UpdatePermissionsAsync([FromBody] WikiItemPermissionsResource permissionsResource)
		{
			// The item id comes from the payload rather than the route, so a missing or unknown
			// item surfaces as a service error result.
			var result = await _wikiItemSvc.UpdatePermissionsAsync(permissionsResource);
			return CheckError(result) ?? Ok(result);
		}

		/// <summary>
		/// If the service returned no resource, the id interpolates as empty and the location ends
		/// in a trailing slash, for example "/v2/wikiItems/".
		/// </summary>
		private CreatedResult Created(ResultResource<WikiItemResource> result)
		{
			// Request.Path already holds the collection route, so appending the id yields for
			// example "/v2/wikiItems/42".
			var createdUri = $"{Request.Path}/{result.Resource?.Id}";
			return Created(createdUri, result);
		}
	}
}
