/*
 * Exposes one administrator-only DELETE endpoint under the version 2.0 maintenance route. It asks
 * the injected maintenance service to purge the database and turns the service's result into an
 * HTTP response.
 */
using Asp.Versioning;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Controller;

[Authorize(Roles = "administrator")]
[ApiVersion("2.0")]
[ControllerName("Logs")]
[ApiExplorerSettings(GroupName = "Maintenance")]
[Route("/v{version:apiVersion}/maintenance")]
public class MaintenanceController : PortalApiControllerBase
{
    private readonly IMaintenanceSvc _maintenanceSvc;

    public MaintenanceController(IMaintenanceSvc maintenanceSvc)
    {
        EnsureThat.EnsureArg.IsNotNull(maintenanceSvc, nameof(maintenanceSvc));

        _maintenanceSvc = maintenanceSvc;
    }

    [HttpDelete]
    [Route("database/purge")]
    [ProducesResponseType(typeof(PurgeResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> PurgeAsync()
    {
        var result = await _maintenanceSvc.PurgeAsync();

        // A non-null response from CheckError is returned as is; only when it yields null does the
        // purge result go back as 200 OK.
        return CheckError(result) ?? Ok(result);
    }
}
