/*
 * Exposes one GET endpoint, /v{version}/auth/me for API version 2.0, open to any authenticated
 * caller because the class-level Authorize names no roles. The action passes nothing from the
 * request to the auth service and turns the service result into a response through the base
 * class's CheckError.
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
[Authorize]
[ApiExplorerSettings(GroupName = "Auth")]
[ControllerName("Auth")]
[Route("/v{version:apiVersion}/auth")]
public class AuthController : PortalApiControllerBase
{
    private readonly IAuthSvc _authSvc;

    public AuthController(IAuthSvc authSvc)
    {
        _authSvc = EnsureArg.IsNotNull(authSvc, nameof(authSvc));
    }

    [HttpGet("me")]
    [ProducesResponseType(typeof(ResultResource<AuthMeResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status401Unauthorized)]
    public async Task<IActionResult> GetMe()
    {
        var result = await _authSvc.GetMeAsync();
        // A non-null CheckError result is returned as is; only a null lets the service result go
        // out as 200 OK.
        return CheckError(result) ?? Ok(result);
    }
}
