/*
 * Exposes the portal license over versioned HTTP with two actions. A GET reads it through the
 * license service, and a PUT writes it through the configuration-settings service, so reads and
 * writes go to two different services. Both actions first pass the service result to the inherited
 * CheckError and answer 200 with the result only when CheckError returns null.
 */
using Asp.Versioning;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Controller;

/// <summary>
/// Controller used to interact with Automation Portal licenses.
/// </summary>
[Authorize(Roles = "operator, administrator, developer")]
[ApiVersion("2.0")]
[ControllerName("License")]
[ApiExplorerSettings(GroupName = "License")]
[Route("/v{version:apiVersion}/license")]
public class LicenseController : PortalApiControllerBase
{
    private readonly ILicenseSvc _licenseSvc;
    /// <summary>
    /// Used only by the license update, not by the read.
    /// </summary>
    private readonly IConfigSettingsSvc _configSettingSvc;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="licenseSvc"></param>
    /// <param name="configSettingSvc"></param>
    public LicenseController(
        ILicenseSvc licenseSvc,
        IConfigSettingsSvc configSettingSvc)
    {
        // EnsureThat throws ArgumentNullException here, so the controller is never built with a
        // missing service.
        EnsureArg.IsNotNull(licenseSvc, nameof(licenseSvc));
        EnsureArg.IsNotNull(configSettingSvc, nameof(configSettingSvc));

        _licenseSvc = licenseSvc;
        _configSettingSvc = configSettingSvc;
    }

    /// <summary>
    /// Retrieves a license
    /// </summary>
    /// <returns></returns>
    [HttpGet]
    [ProducesResponseType(typeof(ResultResource<LicenseResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    public async Task<IActionResult> GetLicense([FromQuery] LicenseQueryResource queryResource)
    {
        // The query object is bound from the URL query string and handed to the service unchanged.
        var result = await _licenseSvc.GetLicenseAsync(queryResource);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Updates a license
    /// </summary>
    /// <returns></returns>
    [Authorize(Roles = "administrator")]
    [HttpPut]
    [ProducesResponseType(typeof(ResultResource<UpdateLicenseResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdateLicense([FromBody] UpdateLicenseResource updateLicenseResource)
    {
        // The method-level administrator role adds to the class-level roles. ASP.NET Core requires
        // every Authorize attribute to pass, so operators and developers are refused on this
        // action.
        var result = await _configSettingSvc.UpdateLicenseAsync(updateLicenseResource);
        return CheckError(result) ?? Ok(result);
    }
}
