/*
 * Serves the portal's configuration settings under /v{version}/settings for API version 2.0: one
 * GET reads them, and two PUTs replace the settings and the custom themes. Each action passes its
 * bound body straight to the settings service and maps the outcome through CheckError, falling
 * back to 200 OK. Access is checked twice, once by the class-level roles and again by each
 * action's own Authorize attribute, and ASP.NET Core requires both to pass.
 */
using Asp.Versioning;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Controller;

[ApiVersion("2.0")]
[Authorize(Roles = "operator, administrator, developer")]
[ApiExplorerSettings(GroupName = "Config Settings")]
[ControllerName("ConfigSettings")]
[Route("/v{version:apiVersion}/settings")]
public class ConfigSettingsController : PortalApiControllerBase
{
    private readonly IConfigSettingsSvc _configSettingsSvc;

    public ConfigSettingsController(IConfigSettingsSvc configSettingsSvc)
    {
        _configSettingsSvc = EnsureArg.IsNotNull(configSettingsSvc, nameof(configSettingsSvc));
    }

    [HttpGet]
    [Authorize(Roles = "administrator, developer, operator")]
    [ProducesResponseType(typeof(ResultResource<ConfigSettingsResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetConfigSettings()
    {
        var result = await _configSettingsSvc.GetConfigSettingsAsync();

        return CheckError(result) ?? Ok(result);
    }

    [HttpPut]
    [Authorize(Roles = "administrator")]
    [ProducesResponseType(typeof(ResultResource<ConfigSettingsResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdateConfigSettingsAsync(
        [FromBody] UpdateConfigSettingsResource updateConfigSettingsResource
    )
    {
        var result = await _configSettingsSvc.UpdateConfigSettingsAsync(updateConfigSettingsResource);

        return CheckError(result) ?? Ok(result);
    }

    [HttpPut]
    [Authorize(Roles = "administrator")]
    [ProducesResponseType(typeof(ResultResource<UpdateCustomThemesResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    [Route("/v{version:apiVersion}/settings/customThemes")]
    public async Task<IActionResult> UpdateCustomThemes(
        [FromBody] UpdateCustomThemesResource updateCustomThemes
    )
    {
        var result = await _configSettingsSvc.UpdateCustomThemesAsync(updateCustomThemes);

        return CheckError(result) ?? Ok(result);
    }
}
