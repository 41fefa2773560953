/*
 * Base for the portal's API controllers that sets JSON output and API-controller conventions. It
 * turns a service response's failure flag and HTTP error code into the matching MVC error result,
 * with an ErrorResource body.
 */
using Evmeto.AutomationPortal.Api.Resource;

using Microsoft.AspNetCore.Mvc;

using System.Net;

namespace Evmeto.AutomationPortal.Api.Controller;

[Produces("application/json")]
[ApiController]
public abstract class PortalApiControllerBase : ControllerBase
{
    /// <summary>
    /// Returns null when the response succeeded, so callers can chain their success result with ??.
    /// </summary>
    protected ObjectResult? CheckError(BaseResponse response)
    {
        if (response.Success)
        {
            return null;
        }

        switch (response.HttpErrorCode)
        {
            case HttpStatusCode.NotFound:
                return NotFound(new ErrorResource(response));
            case HttpStatusCode.Forbidden:
                return StatusCode((int)HttpStatusCode.Forbidden, new ErrorResource(response));
            case HttpStatusCode.Unauthorized:

                // For an expired token the WWW-Authenticate header is set to invalid_token, which
                // marks the 401 as caused by token expiry.
                if (response.TokenExpired)
                {
                    Response.Headers.WWWAuthenticate = "invalid_token";
                }

                return StatusCode((int)HttpStatusCode.Unauthorized, new ErrorResource(response));
            case HttpStatusCode.Conflict:
                return Conflict(new ErrorResource(response));
        }

        // Any error code not matched above falls back to 400 Bad Request.
        return BadRequest(new ErrorResource(response));
    }
}
